/*
 * Places the ball for a kick inside a bounding box, and supplies a follow camera that sits 10
 * units behind the ball at height 2, facing either a fixed point near the goal or the ball itself.
 * The aim angle is set in degrees and clamped, and is only used to place the camera when the look
 * target is the ball.
 */
using Microsoft.Xna.Framework;
using Lutas;
using Microsoft.Xna.Framework.Audio;
using System;

namespace PenaltyShootout
{
    public class AimShot : Camera.IFollowCamera
    {
        private Ball ball;
        private float rotation;
        private BoundingBox box;

        public float Rotation
        {
            get
            {
                return rotation;
            }
        }

        public bool LookAtGoal
        {
            get;
            set;
        }

        /// <summary>
        /// Overwritten every time CameraPosition is read.
        /// </summary>
        Vector3 finalCamPosition = new Vector3(0, 5, -50);

        public AimShot(Ball ball, Vector3 min, Vector3 max)
        {
            this.ball = ball;
            box = new BoundingBox(min, max);
            LookAtGoal = true;
        }

        public void Reset()
        {
            // Starts at -π/2, which is midway between the clamp limits in AddRotation.
            MoveTo(Ball.StartPosition);
            SetRotation(-(float)Math.PI / 2.0f);
        }

        /// <summary>
        /// Clamps each axis to the box, then raises Y to at least the ball radius so the ball never
        /// sinks into the ground.
        /// </summary>
        public void MoveTo(Vector3 location)
        {
            if (location.X < box.Min.X)
                location.X = box.Min.X; 
            if (location.Y < box.Min.Y)
                location.Y = box.Min.Y;
            if (location.Z < box.Min.Z)
                location.Z = box.Min.Z;
            if (location.X > box.Max.X)
                location.X = box.Max.X;
            if (location.Y > box.Max.Y)
                location.Y = box.Max.Y;
            if (location.Z > box.Max.Z)
                location.Z = box.Max.Z;
            float ballRadius = Ball.HeightOnGround;
            if (location.Y < ballRadius)
                location.Y = ballRadius;
            ball.Position = location;
        }

        public void MoveBy(Vector3 offset)
        {
            float deltaX = 0, deltaZ = 0;
            // Tilts the ball by π/16 toward the direction of movement, with each axis chosen only
            // by the sign of the step.
            const float maxRotation = MathHelper.PiOver4 / 4.0f;
            if (offset.Z < 0)
            {
                deltaZ = -maxRotation;
            }
            else if (offset.Z > 0)
            {
                deltaZ = maxRotation;
            }
            if (offset.X < 0)
            {
                deltaX = maxRotation;
            }
            else if (offset.X > 0)
            {
                deltaX = -maxRotation;
            }
            ball.Orientation = Matrix.CreateRotationZ(deltaX) * Matrix.CreateRotationX(deltaZ);
            MoveTo(ball.Position + offset);
        }

        public float GetRotation()
        {
            return rotation;
        }

        public void SetRotation(float value)
        {
            rotation = value;
        }

        public void AddRotation(float amount)
        {
            rotation = MathHelper.WrapAngle(rotation + MathHelper.ToRadians(amount));
            // Clamps the wrapped angle to the range from -3π/4 to -π/4, which is 45 degrees either
            // side of the starting angle -π/2.
            const float left = -MathHelper.Pi * 0.75f,
                        right = -MathHelper.PiOver2 / 2.0f;
            if (rotation < left)
                rotation = left;
            if (rotation > right)
                rotation = right;
        }

        /// <summary>
        /// While LookAtGoal is true, looks at a fixed point 5 up and 40 along -Z, and otherwise
        /// looks at the ball.
        /// </summary>
        public Vector3 LookAtPosition
        {
            get
            {
                if (LookAtGoal == false)
                    return ball.Position;
                return new Vector3(0, 5, -40);
            }
        }

        public Vector3 CameraPosition
        {
            get
            {
                float cameraX, cameraZ;
                cameraX = (float)Math.Cos(rotation);
                cameraZ = (float)Math.Sin(rotation);
                // Steps back from the ball away from the look target; the vector is normalized in
                // 3D before Y is dropped, so the flat distance is slightly under 10 when the
                // target is higher.
                Vector3 dif = LookAtPosition - ball.Position;
                // When looking at the ball the difference is zero, so the aim angle gives the
                // direction instead; at -π/2 this is (0,0,-1) and puts the camera 10 units along
                // +Z from the ball.
                if (dif == Vector3.Zero)
                    dif = new Vector3(cameraX, 0, cameraZ);
                dif.Normalize();
                dif *= 10;
                finalCamPosition = ball.Position - new Vector3(dif.X, 0, dif.Z);
                finalCamPosition.Y = 2;
                return finalCamPosition;
            }
        }


        public Vector3 Direction
        {
            get
            {
                // Reads CameraPosition again, so the direction always matches the current ball
                // position.
                return LookAtPosition - CameraPosition;
            }
        }

        public bool MatchLeftRightRotation
        {
            get { return true; }
        }

        public bool MatchUpDownRotation
        {
            get { return LookAtGoal; }
        }

        public float CameraSpeed
        {
            // The camera moves at speed 2 while aiming at the goal and is held still while looking
            // at the ball.
            get { return LookAtGoal ? 2f : 0; }
        }

        public Camera.TweenType TweenRotation
        {
            get { return Camera.TweenType.None; }
        }
    }
}
