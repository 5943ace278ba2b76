/*
 * Slides screens vertically by adding a Y offset to ScreenTransform. Start picks the route. Going
 * forward, y starts at 0 in MoveDown and the previous screen is drawn while y grows to the display
 * height. At that point the state flips to MoveUp and DrawNextScreen is set, so the next screen
 * slides back up to 0. In reverse, the slide starts straight in MoveUp from the bottom. Each
 * frame, speed moves 6% of the way toward startSpeed, and Completed reports End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Lutas.GUI
{
    public class SlideVerticalTransition : ScreenTransition, System.IDisposable
    {
        RenderTarget2D rt;
        Game game;
        SpriteBatch spriteBatch;
        enum Transition
        {
            Begin,
            MoveUp,
            MoveDown,
            End
        }
        Transition state;
        float y;
        /// <summary>
        /// Target speed in pixels per millisecond that speed eases toward.
        /// </summary>
        readonly float startSpeed;
        float speed;
        Matrix transform=Matrix.Identity;
        public SlideVerticalTransition(Game game, float speed, bool bounce)
        {
            this.game = game;
            this.rt = new RenderTarget2D(game.GraphicsDevice, game.GraphicsDevice.PresentationParameters.BackBufferWidth, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            this.spriteBatch = new SpriteBatch(game.GraphicsDevice);
            this.startSpeed = speed;
        }
        public override bool DrawNextScreen
        {
            get;
            protected set;
        }
        public override void Start(bool reverse)
        {
            if (reverse)
            {
                this.DrawNextScreen = true;
                this.speed = -this.startSpeed;
                this.state = Transition.MoveUp;
                // DisplayMode.Height is the display resolution, which can differ from the back
                // buffer size.
                this.y = game.GraphicsDevice.DisplayMode.Height;
            }
            else
            {

                this.DrawNextScreen = false;
                this.state = Transition.MoveDown;
                // Forward also starts at negative speed. With startSpeed 1, speed goes -1, then
                // -0.88, and so on, so y first dips below 0 before the drop gains speed.
                this.speed = -this.startSpeed;
                this.y = 0;
            }
            base.Start(reverse);
        }
        public override void Update(GameTime gameTime)
        {
            this.transform = Matrix.CreateTranslation((50 + this.y) * Vector3.Up) * Matrix.CreateRotationZ(this.y / 100);
            switch (this.state)
            {
                case Transition.MoveDown:
                    // Easing is applied per frame, not per millisecond, so its pace depends on
                    // frame rate. Example with startSpeed 1 and speed 0.5: 0.5 + 0.5 * 0.06 =
                    // 0.53.
                    this.speed += ((this.startSpeed-this.speed) * 0.06f);
                    this.y += this.speed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (this.y >= game.GraphicsDevice.DisplayMode.Height)
                    {
                        // Snaps to the bottom, then hands over to the next screen by setting
                        // DrawNextScreen.
                        this.y = game.GraphicsDevice.DisplayMode.Height;
                        this.DrawNextScreen = true;
                        // Because MoveUp subtracts speed, this negative start moves y further down
                        // for a few frames, which gives a small bounce before the climb.
                        this.speed = -this.startSpeed/2;
                        this.state = Transition.MoveUp;
                    }
                    break;
                case Transition.MoveUp:
                    this.speed += ((this.startSpeed-this.speed) * 0.06f);
                    this.y -= this.speed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    // The clamp and End apply once the screen is back at rest at the top.
                    if (this.y <= 0)
                    {
                        this.y = 0;
                        this.state = Transition.End;
                    }
                    break;
                case Transition.Begin:break;
                case Transition.End:
                    break;
            }
            base.Update(gameTime);
        }
        public override bool Completed
        {
            get
            {
                return this.state == Transition.End;
            }
            protected set
            {
                base.Completed = value;
            }
        }
        public override void PreDraw()
        {
            base.PreDraw();
        }
        public override Matrix ScreenTransform
        {
            get
            {
                // Screens drawn with this matrix shift down by y pixels on top of the base
                // transform.
                return base.ScreenTransform * Matrix.CreateTranslation(0,this.y,0);
            }
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            // The old screen is drawn only during MoveDown, through the caller's batch and its
            // transform.
            if (this.state== Transition.MoveDown&&this.PreviousScreen!=null)
                PreviousScreen.Draw(spriteBatch);
            base.Draw(spriteBatch);
        }
        /// <summary>
        /// Frees the GPU objects created in the constructor.
        /// </summary>
        public void Dispose()
        {
            this.rt.Dispose();
            this.spriteBatch.Dispose();
        }
    }
}
