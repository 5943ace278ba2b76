/*
 * Drives an idle flyover by sweeping the camera between fixed start and end points, then picking
 * another sweep at random when the current one's time runs out. Update must be called every frame:
 * it advances a millisecond timer, eases the position with SmoothStep, and keeps the look target
 * at a fixed offset from that position.
 */
using System;
using Microsoft.Xna.Framework;

namespace PenaltyShootout
{
    public class IdleCameraFollow : Camera.IFollowCamera
    {
        private struct CamFollow
        {
            public Vector3 Start;
            public Vector3 End;
            public Vector3 LookAtOffset;
            public float Time;
        }

        private CamFollow[] cameras;

        private int currentCamera;

        private float currentTime = 0f;

        System.Random rnd = new System.Random();

        public IdleCameraFollow()
        {
            // The first sweep's offset is its negated start, so it looks at the origin at its
            // start and at (10, 0, 0) at its end.
            cameras = new CamFollow[] {
                new CamFollow() { Start = new Vector3(-30, 60, 50), End = new Vector3(-20, 60, 50), LookAtOffset = -new Vector3(-30,60,50), Time = 7500 },
                new CamFollow() { Start = new Vector3(0, 60, -20), End = new Vector3(0, 25, -20), LookAtOffset = new Vector3(0, -10, 0), Time = 7500 },
                new CamFollow() { Start = new Vector3(0, 20, 70), End = new Vector3(0, 1, -40), LookAtOffset = new Vector3(0, 0, -10), Time = 15000 },
                new CamFollow() { Start = new Vector3(-30, 3, -50), End = new Vector3(30, 3, -50), LookAtOffset = new Vector3(0, 0, -10), Time = 15000 },
            };

            SelectCamera();
        }

        public void SelectCamera()
        {
            // A repeat of the current index is moved to the next one with wrap-around, so the same
            // sweep never plays twice in a row; the following index gets double odds, so from
            // camera 1 of four the chances are 0 at 1/4, 2 at 2/4 and 3 at 1/4. Because
            // currentCamera starts at 0, the first sweep is never index 0.
            int newcam = rnd.Next(0, cameras.Length);
            if (newcam == currentCamera)
            {
                newcam++;
                if (newcam >= cameras.Length) newcam = 0;
            }
            currentCamera = newcam;
            
            currentTime = 0f;
        }

        public void Update(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            currentTime += deltaTime;
            if (currentTime > cameras[currentCamera].Time)
            {
                SelectCamera();
            }

            // currentTime / Time runs from 0 to 1; for example, 3750 ms of a 7500 ms sweep gives
            // 0.5, halfway along the eased path.
            CameraPosition = Vector3.SmoothStep(cameras[currentCamera].Start, cameras[currentCamera].End, currentTime / cameras[currentCamera].Time);
            LookAtPosition = CameraPosition + cameras[currentCamera].LookAtOffset;
        }

        public Vector3 LookAtPosition { get; private set; }
        public Vector3 CameraPosition { get; private set; }
        public bool MatchLeftRightRotation { get { return true; } }
        public bool MatchUpDownRotation { get { return true; } }
        public float CameraSpeed { get { return 1f; } }
        public Camera.TweenType TweenRotation { get { return Camera.TweenType.TenPercentEase; } }        
    }
}
