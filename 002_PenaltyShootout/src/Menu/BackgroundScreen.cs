/*
 * Draws a title-screen background image that slides in from the left, while keeping a sun angle
 * and a cube animation frame counter that advance with elapsed time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lutas.GUI;
using Microsoft.Xna.Framework.Content;

namespace PenaltyShootout.Menu
{
    public class BackgroundScreen : Screen
    {
        private Texture2D background;
        private const double FramesPerSecond = 26;
        /// <summary>
        /// Both frame-time constants equal 1000/26, about 38.5 ms per frame.
        /// </summary>
        private const double AnimTimeMillis = 1.0 / FramesPerSecond * 1000;
        private float sunRotation = 0;
        Vector2 position = new Vector2(-1280, 0);
        private const int NumCubeAnims = 26;
        private const double MillisPerFrame = 1.0 / FramesPerSecond * 1000;
        double timeToNextAnim = MillisPerFrame;
        private Texture2D[] cubesAnim = new Texture2D[NumCubeAnims];
        private int curAnim = 0;

        public BackgroundScreen()
            : base("Background")
        {
            
        }

        public override void LoadContent(ContentManager content)
        {
            background = content.Load<Texture2D>("Menu\\AFGFrontScreen");
            for (int i = 0; i < NumCubeAnims; i++)
            {
            }
        }

        public override void Update(GameTime gameTime)
        {
            float time =  (float) gameTime.ElapsedGameTime.TotalMilliseconds;
            sunRotation += 0.0001f * time;
            // At 3 px per ms, the image moves from -1280 to 0 in about 427 ms and is then held at
            // 0.
            position.X += 3.0f * time;
            if (position.X > 0)
                position.X = 0;
            timeToNextAnim -= gameTime.ElapsedGameTime.TotalMilliseconds;
            if (timeToNextAnim <= 0)
            {
                curAnim++;
                if (curAnim > (NumCubeAnims - 1))
                    curAnim = 0;
                // Adds the negative leftover to the next wait so the frame rate does not drift;
                // for example, 2 ms of overshoot leaves about 36.5 ms.
                timeToNextAnim = MillisPerFrame + timeToNextAnim;
            }
            // Keeps the angle between -π and π so it does not grow without bound.
            sunRotation = MathHelper.WrapAngle(sunRotation);
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, position, Color.White);
            base.Draw(spriteBatch);
        }
    }
}
