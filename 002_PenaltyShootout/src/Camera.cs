/*
 * Maintains the 3D view and projection matrices, built from a position plus yaw, pitch and roll
 * angles that ease toward destination values. Callers either use MoveCamera, which restarts a
 * shared step value that blends position and angles with SmoothStep over about two seconds, or
 * register an IFollowCamera. The follow target's position and look-at point set the destinations,
 * and when its speed is nonzero the camera moves toward them at a fixed rate instead. Every Update
 * rebuilds the view. Holding the right trigger or Ctrl switches to manual free look driven by
 * gamepad or keyboard.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Lutas;
namespace PenaltyShootout
{
    public class Camera : DrawableGameComponent, ICamera2D
    {
        #region Camera Follow Interface

        /// <summary>
        /// A CameraSpeed of zero makes the camera fall back to the step-based ease used by
        /// MoveCamera.
        /// </summary>
        public interface IFollowCamera
        {
            /// <summary>
            /// Gets a Vector3 that represents the position the camera should look at.
            /// </summary>
            Vector3 LookAtPosition { get; }

            /// <summary>
            /// Gets a Vector3 that represents the position the camera should move to.
            /// </summary>
            Vector3 CameraPosition { get; }

            /// <summary>
            /// Gets a value that represents the speed the camera will move at.
            /// </summary>
            float CameraSpeed { get; }

            /// <summary>
            /// When true, yaw is derived from the camera-to-look-at offset. When false, the yaw
            /// destination keeps whatever was set elsewhere.
            /// </summary>
            bool MatchLeftRightRotation { get; }

            bool MatchUpDownRotation { get; }

            TweenType TweenRotation { get; }
        }

        public enum TweenType
        {
            None,
            TenPercentEase
        }
        #endregion

        #region Fields
      
        /// <summary>
        /// rotationSpeed is in radians per second in free look. moveSpeed scales both free-look
        /// travel and the rate at which step advances.
        /// </summary>
        private const float rotationSpeed = 1.5f;
        private const float moveSpeed = 50.0f;
        private const float nearClip = 1.0f;
        private const float farClip = 5000.0f;

        //Camera Variables
        Matrix viewMatrix;
        Matrix projectionMatrix;
        Matrix cameraRotation;

        float leftrightRot;
        float updownRot = 0.125f;
        float rollRot;

        /// <summary>
        /// The first view keeps this pose, because step starts at 0.
        /// </summary>
        protected Vector3 cameraPosition = new Vector3(
            0.6f, 
            3.8f, 
            -31.13f); 
        Vector3 cameraFinalTarget;
        Vector3 cameraRotatedUpVector;

        
        /// <summary>
        /// Destinations remain the zero vector and zero angles until MoveCamera, the rotate setters
        /// or a follow target set them.
        /// </summary>
        Vector3 cameraDestPosition;
        float leftrightRotDest;
        float updownRotDest;
        float rollRotDest;

        private IFollowCamera follow;
        private MouseState originalMouseState;
        #endregion

        #region Properties

        public IFollowCamera CurrentFollowTarget
        {
            get { return this.follow; }
        }

        public Vector3 CameraUp
        {
            get { return this.cameraRotatedUpVector; }
        }

        public Matrix View
        {
            get { return viewMatrix; }
            set { viewMatrix = value; }
        }

        public Matrix Projection
        {
            get { return projectionMatrix; }
            set { projectionMatrix = value; }
        }

        public Vector3 Position 
        {
            get { return cameraPosition; }
        }

        public Vector3 Target
        {
            get { return cameraFinalTarget; }
        }

        public Matrix Rotation
        {
            get { return cameraRotation; }
        }

        #endregion
        #region Constructors

        public Camera(Game game)
            : base(game)
        {
        }

        #endregion

        #region Public Methods

        public override void Initialize()
        {
            // step is still 0 here, so SmoothStep leaves the initial pose in place. The projection
            // uses a 45 degree field of view and clips from 1 to 5000.
            UpdateViewMatrix();

            Viewport viewport = Game.GraphicsDevice.Viewport;
            float aspectRatio = viewport.Width / (float)viewport.Height;

            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), aspectRatio,
                nearClip, farClip);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            Viewport viewport = GraphicsDevice.Viewport;
            // Centres the mouse and records its state at that point.
            Mouse.SetPosition(viewport.Width / 2, GraphicsDevice.Viewport.Height / 2);
            originalMouseState = Mouse.GetState();

            base.LoadContent();
        }

        public void SetFollowCamera(IFollowCamera entityToFollow)
        {
            follow = entityToFollow;
            // Destinations are computed from the new target at once, so the ease aims at it before
            // the next Update.
            UpdateFollowPosition();
        }

        public void SetUpDownRotate(float upDownRotation)
        {
            // Only the pitch destination changes; step is not restarted. If an ease has already
            // finished, the new pitch applies at once.
            updownRotDest = upDownRotation;
        }

        public void MoveCamera(Vector3 pos, float leftRightRotation, float upDownRotation)
        {
            updownRotDest = upDownRotation;
            leftrightRotDest = leftRightRotation;
            cameraDestPosition = pos;

            // Resetting step to 0 restarts the ease from the current pose toward the new
            // destination.
            step = 0;
        }
       

        public void RollCamera(float rollTarget)
        {
            // In every mode, roll closes 5% of the remaining gap per update and ignores step.
            rollRotDest = rollTarget;
        }
        #endregion

        #region Private Methods

        private void AddToCameraPosition(Vector3 vectorToAdd)
        {
            // Offsets are in camera space: rotating by cameraRotation makes forward follow the
            // view, and moveSpeed then scales the result. For example, an input of (0,0,-1) over
            // 0.016 s moves 0.8 units forward.
            Vector3 rotatedVector = Vector3.Transform(vectorToAdd, cameraRotation);
            cameraPosition += moveSpeed * rotatedVector;
            UpdateViewMatrix();
        }

        private void UpdateViewMatrix()
        {
            //Construct the view matrix from three vectors: cameraPosition, cameraTarget and cameraUpVector.
            if (follow == null || follow.CameraSpeed == 0)
            {
                // SmoothStep is reapplied each update from the current value, so as step rises the
                // pose converges faster than a single curve would. At step 0 nothing moves, which
                // keeps free-look changes in place.
                cameraPosition = Vector3.SmoothStep(cameraPosition, cameraDestPosition, step);

                updownRot = MathHelper.SmoothStep(updownRot, updownRotDest, step);
                leftrightRot = MathHelper.SmoothStep(leftrightRot, leftrightRotDest, step);
                rollRot += (rollRotDest - rollRot) * 0.05f;
            }
            else
            {
                // Moves CameraSpeed units per update toward the destination, snapping when within
                // 1 unit and never overshooting.
                var dist = cameraDestPosition - cameraPosition;
                if (dist.LengthSquared() < 1)
                    cameraPosition = cameraDestPosition;
                else
                {
                    Vector3 s = dist;
                    s.Normalize();
                    s *= follow.CameraSpeed; 
         

                    if (s.LengthSquared() > dist.LengthSquared())
                        s = dist;

                    cameraPosition += s;
                }

                // This ease closes 1% of the pitch and yaw gap per update. Otherwise those angles
                // jump straight to their destinations.
                if (follow.TweenRotation == TweenType.TenPercentEase)
                {
                    updownRot += (updownRotDest - updownRot) * 0.01f;
                    leftrightRot += (leftrightRotDest - leftrightRot) * 0.01f;
                    rollRot += (rollRotDest - rollRot) * 0.05f;
                }
                else
                {
                    updownRot = updownRotDest;
                    leftrightRot = leftrightRotDest;
                    rollRot += (rollRotDest - rollRot) * 0.05f;
                }
            }

            // Keeps the destination angles within -π to π.
            updownRotDest = MathHelper.WrapAngle(updownRotDest);
            leftrightRotDest = MathHelper.WrapAngle(leftrightRotDest);
            rollRotDest = MathHelper.WrapAngle(rollRotDest);
            // Roll is applied first, then pitch, then yaw. The forward reference is -Z and the up
            // reference +Y, so zero angles look down -Z.
            cameraRotation = Matrix.CreateRotationZ(rollRot) * Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);              
           
            Vector3 forwardReference = new Vector3(0, 0, -1);
            Vector3 upReference = new Vector3(0, 1, 0);

            //Create a vector pointing the direction the camera is facing.
            Vector3 cameraLookAtVector = Vector3.Transform(forwardReference, cameraRotation);
               
            cameraFinalTarget = cameraPosition + cameraLookAtVector;
               
           
            cameraRotatedUpVector = Vector3.Transform(upReference, cameraRotation);   

            viewMatrix = Matrix.CreateLookAt(cameraPosition, cameraFinalTarget, cameraRotatedUpVector);
          
        }

        private void UpdateFollowPosition()
        {
            if (follow != null)
            {              
                cameraDestPosition = follow.CameraPosition;              
             
                // Example: a camera at (0,0,10) looking at the origin gives deltaX 0 and deltaZ
                // 10, so yaw is 0 and -Z faces the origin. A look-at point 10 below gives a pitch
                // of -π/4, which looks down.
                var deltaX = (double)cameraDestPosition.X - (double)follow.LookAtPosition.X;
                var deltaY = (double)follow.LookAtPosition.Y - (double)cameraDestPosition.Y;
                var deltaZ = (double)cameraDestPosition.Z - (double)follow.LookAtPosition.Z;

                if (follow.MatchLeftRightRotation)
                    leftrightRotDest = (float)Math.Atan2(deltaX, deltaZ);

                if (follow.MatchUpDownRotation)
                    updownRotDest = (float)Math.Atan2(deltaY, 
                        Math.Sqrt(deltaX * deltaX + deltaZ * deltaZ));
            }
        }
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f;

            GamePadState currentState = GamePad.GetState(PlayerIndex.One);
            Vector2 movement = currentState.ThumbSticks.Right;

            // Get Keyboard Key Directions
            KeyboardState kbState = Keyboard.GetState();
            // Arrow keys override the right stick on each axis. Up gives -1, which raises pitch
            // because the angle is decremented.
            if (kbState.IsKeyDown(Keys.Left))
                movement.X = -1;
            else if (kbState.IsKeyDown(Keys.Right))
                movement.X = 1;

            if (kbState.IsKeyDown(Keys.Up))
                movement.Y = -1;
            else if (kbState.IsKeyDown(Keys.Down))
                movement.Y = 1;

            bool mouseMove = false;
            if (kbState.IsKeyDown(Keys.RightControl) || kbState.IsKeyDown(Keys.LeftControl))
                mouseMove = true;

            if (currentState.Triggers.Right > 0.2f || mouseMove)
            {

                // Holding step at 0 keeps manual changes from easing back, and follow destinations
                // are not refreshed while free look is active.
                step = 0;

                    // Pressing A doubles the frame time, speeding up both rotation and movement.
                    if (currentState.Buttons.A == ButtonState.Pressed)
                        timeDelta *= 2;

                    leftrightRot -= rotationSpeed * movement.X * timeDelta;
                    updownRot -= rotationSpeed * movement.Y * timeDelta;

                // Left stick X strafes, and pushing the stick up gives -Z, which is forward. The
                // shoulder buttons move vertically, and WASD/QE override the stick.
                Vector3 moveVector = new Vector3(currentState.ThumbSticks.Left.X, 0, -currentState.ThumbSticks.Left.Y);
                if (currentState.Buttons.RightShoulder == ButtonState.Pressed)
                    moveVector.Y = -0.5f;
                if (currentState.Buttons.LeftShoulder == ButtonState.Pressed)
                    moveVector.Y = 0.5f;

                if (kbState.IsKeyDown(Keys.A))
                    moveVector.X = -1;
                else if (kbState.IsKeyDown(Keys.D))
                    moveVector.X = 1;

                if (kbState.IsKeyDown(Keys.W))
                    moveVector.Z = -1;
                else if (kbState.IsKeyDown(Keys.S))
                    moveVector.Z = 1;

                if (kbState.IsKeyDown(Keys.Q))
                    moveVector.Y = 1;
                else if (kbState.IsKeyDown(Keys.E))
                    moveVector.Y = -1;

                AddToCameraPosition(moveVector * timeDelta);
            }
            else
            {
                UpdateFollowPosition();
            }

            UpdateViewMatrix();

            // Once step passes 1, pitch and yaw are pinned to their destinations. step advances
            // 0.5 per second (moveSpeed 50 × 0.01), so an ease started by MoveCamera lasts about
            // two seconds.
            if (step > 1)
            {
                step = 1;
                cameraFinalTarget = cameraPosition + Vector3.Transform(new Vector3(0, 0, -1), cameraRotation);

                updownRot = updownRotDest;
                leftrightRot = leftrightRotDest;
            }
            else
                step += moveSpeed * timeDelta * 0.01f;

            base.Update(gameTime);
        }

        /// <summary>
        /// Shared ease progress from 0 to 1, read by UpdateViewMatrix and advanced in Update.
        /// </summary>
        float step = 0;

        #endregion

        public int GetX() { return 0; }
        public int GetY() { return 0; }
    }
}
