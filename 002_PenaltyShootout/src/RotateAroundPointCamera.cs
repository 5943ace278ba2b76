/*
 * Orbits a camera around CameraPoint at a fixed distance in the horizontal plane and points it at
 * that point. Held left or right gestures pause the orbit. The larger of the two thumbsticks
 * shifts the look-at target. Update must run each frame before CameraPosition and LookAtPosition
 * are read, and both are default vectors until the first Update.
 */
using System;
using Microsoft.Xna.Framework;
using Lutas;

namespace PenaltyShootout
{
    public class RotateAroundPointCamera : Camera.IFollowCamera
    {
        public Vector3 CameraPoint { get; set; }
        public float CameraDistance { get; set; }
        public float Speed { get; set; }
        public SimpleInput ActiveInput;
        float rotation;

        public RotateAroundPointCamera(Vector3 point, float distance)
        {
            CameraPoint = point;
            CameraDistance = distance;
            // Radians per millisecond: 0.25 rad per second, so a full orbit takes about 25
            // seconds.
            Speed = 0.00025f;
        }

        public void Update(GameTime gameTime)
        {
            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // With no input assigned, the camera always orbits.
            if (ActiveInput == null || 
                (!ActiveInput.ButtonHeld(SimpleInput.KeyAction.GestureLeft) && 
                !ActiveInput.ButtonHeld(SimpleInput.KeyAction.GestureRight)))
            {
                rotation += Speed * time;
                // Wrapping keeps the angle within about -π to π so it does not grow without bound.
                if (rotation > MathHelper.Pi)
                    rotation -= MathHelper.Pi * 2;
            }
            // At rotation 0 the offset points along +Z, giving CameraPoint + (0, 0,
            // CameraDistance).
            Vector3 offset = new Vector3((float)Math.Sin(rotation), 0.0f, (float)Math.Cos(rotation));
            offset.Normalize();
            offset *= CameraDistance;
            CameraPosition = CameraPoint + offset;

            Vector2 moveHeadVector = Vector2.Zero;
            if (ActiveInput != null)
            {
                // Uses whichever stick is pushed further; on a tie the right stick wins.
                if (ActiveInput.LeftThumbstick.LengthSquared() > ActiveInput.RightThumbstick.LengthSquared())
                    moveHeadVector = ActiveInput.LeftThumbstick;
                else
                    moveHeadVector = ActiveInput.RightThumbstick;
            }

            // The stick only moves the target. For example a full left push (-1, 0) shifts the
            // look-at 10 units along +X, and full up shifts it 5 units up.
            LookAtPosition = CameraPoint + new Vector3(moveHeadVector.X * -10.0f, moveHeadVector.Y * 5.0f, 0.0f);
        }

        public Vector3 LookAtPosition { get; private set; }
        public Vector3 CameraPosition { get; private set; }

        /// <summary>
        /// Fixed settings reported through the follow-camera interface.
        /// </summary>
        public bool MatchLeftRightRotation
        {
            get { return true; }
        }

        public bool MatchUpDownRotation
        {
            get { return true; }
        }

        public float CameraSpeed
        {
            get { return 2.0f; }
        }

        public Camera.TweenType TweenRotation
        {
            get { return Camera.TweenType.None; }
        }
    }
}
