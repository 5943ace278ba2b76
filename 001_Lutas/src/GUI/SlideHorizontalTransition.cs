/*
 * Slides the outgoing screen horizontally across the display and back, as a ScreenTransition.
 * Start picks a direction and a starting offset. Update moves the offset x by speed times elapsed
 * milliseconds and steps a small state machine. ScreenTransform turns x into a horizontal
 * translation, and Draw renders the previous screen only during the outward move. DrawNextScreen
 * tells the manager when the incoming screen may draw, and Completed reports true once the state
 * reaches End.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lutas.GUI
{
    public class SlideHorizontalTransition : ScreenTransition, System.IDisposable
    {
        RenderTarget2D rt;
        Game game;
        SpriteBatch spriteBatch;
        Matrix transform = Matrix.Identity;

        enum Transition
        { 
            Begin,
            MoveLeft,
            MoveRight,
            End
        }
        Transition state = Transition.Begin;
        float x = 0.0f;
        float speed;

        /// <summary>
        /// Constructs a moving transition effect
        /// </summary>
        /// <param name="game">The game instance</param>
        /// <param name="speed">Number of pixels to move per ms</param>
        public SlideHorizontalTransition(Game game, float speed)
        {
            this.game = game;
            // The render target and sprite batch are created on the graphics device at
            // construction, so the device must exist by then; Dispose releases both.
            this.rt = new RenderTarget2D(game.GraphicsDevice, game.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                                              game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            this.spriteBatch = new SpriteBatch(game.GraphicsDevice);
            this.speed = speed;
        }

        /// <summary>
        /// Overridden with a backing field so that Start and Update can switch it; the base always
        /// returns false.
        /// </summary>
        public override bool DrawNextScreen { get; protected set; }

        /// <summary>
        /// Prepare to begin the transition
        /// </summary>
        /// <param name="reverse">Starts with the next screen sliding back in from the right</param>
        public override void Start(bool reverse)
        {
            if (!reverse)
            {
                // Slide to the right, then reveal the next screen
                DrawNextScreen = false;
                // Forward: x starts at 0 and grows, and the next screen stays hidden until x
                // reaches the display width.
                state = Transition.MoveRight;
                x = 0;
            }
            else
            {
                // Next screen to the left, then reveal the current
                DrawNextScreen = true;
                state = Transition.MoveLeft;
                // Reverse: starts fully offset at the display width and only moves back toward 0,
                // with the next screen drawing from the start.
                x = game.GraphicsDevice.DisplayMode.Width;
            }
            base.Start(reverse);
        }

        /// <summary>
        /// Processes the transition for the screen
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Built from x before this frame's move, so it trails the motion by one step; it is
            // kept in a private field and is not what ScreenTransform returns.
            transform = Matrix.CreateTranslation(new Vector3(0, 50 + x, 0)) * Matrix.CreateRotationZ(x / 100.0f);

            switch (state)
            {
                case Transition.MoveRight:
                    // Continuing
                    x += speed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Example: at a speed of 2 px/ms, a 16 ms frame adds 32 px, so on a display
                    // 1280 wide about 40 such frames reach the edge. There x is clamped so the
                    // return leg starts exactly at the edge.
                    if (x >= game.GraphicsDevice.DisplayMode.Width)
                    {
                        // Reverse the motion
                        x = game.GraphicsDevice.DisplayMode.Width;
                        state = Transition.MoveLeft;

                        // Allow the next screen to draw
                        DrawNextScreen = true;
                    }
                    break;

                case Transition.MoveLeft:
                    // Left
                    x -= speed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Clamped to 0 so the final frame leaves the screen unshifted.
                    if (x <= 0.0f)
                    {
                        x = 0.0f;
                        state = Transition.End;
                    }
                    break;
            }
            // Ends the transition if x has passed beyond the display width.
            if (x > game.GraphicsDevice.DisplayMode.Width)
            { 
                // The end
                state = Transition.End;
            }

            base.Update(gameTime);
        }

        public override bool Completed
        {
            get { return (state == Transition.End); }
            protected set { base.Completed = value; }
        }

        public override void PreDraw()
        { 
            base.PreDraw();
        }

        public override Matrix ScreenTransform
        {
            get
            {
                // Applies the default scale, which flips Z, and then shifts x pixels to the right,
                // so an x of 0 leaves the screen in place.
                return base.ScreenTransform * Matrix.CreateTranslation(x, 0.0f, 0.0f);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The previous screen is drawn only on the outward leg; on the return leg this method
            // draws nothing.
            if (state == Transition.MoveRight)
            {
                if (PreviousScreen != null)
                    PreviousScreen.Draw(spriteBatch);
            }

            base.Draw(spriteBatch);
        }

        public void Dispose()
        {
            rt.Dispose();
            spriteBatch.Dispose();
        }
    }
}
