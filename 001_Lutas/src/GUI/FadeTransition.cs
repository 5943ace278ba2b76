/*
 * Fades the outgoing screen to black, holds it, then lifts the overlay to reveal the next screen.
 * Update runs a state machine (FadeDown, Wait, FadeUp, End) on elapsed milliseconds. PreDraw
 * renders the old screen and a darkening overlay into an offscreen target, and Draw copies that
 * target to the screen. DrawNextScreen turns true once FadeDown ends, so the next screen appears
 * under the fading overlay, and Completed reports End. Start must be called first, because a new
 * instance sits in Begin, where Update does nothing and Draw shows nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Lutas.GUI
{
    public class FadeTransition : ScreenTransition
    {
        /// <summary>
        /// Offscreen target the size of the back buffer. PreDraw fills it and Draw blits it at the
        /// origin, so it covers the whole screen.
        /// </summary>
        RenderTarget2D rt;
        /// <summary>
        /// Solid black texture stretched over the whole target. Its drawn opacity follows
        /// fadeColour.W.
        /// </summary>
        Texture2D overlay;
        Game game;
        SpriteBatch spriteBatch;
        enum Transition
        {
            Begin,
            FadeDown,
            Wait,
            FadeUp,
            End
        }
        public string[] Tips;
        public string AdditionalText;
        Transition state;
        /// <summary>
        /// Only W changes after construction. It is the overlay alpha and stays within 0 to 1.
        /// </summary>
        Vector4 fadeColour;
        Random rnd = new Random();
        public FadeTransition(Game game, Color colour)
        {
            this.game = game;
            this.fadeColour = colour.ToVector4();
            this.rt = new RenderTarget2D(game.GraphicsDevice, game.GraphicsDevice.PresentationParameters.BackBufferWidth, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            this.spriteBatch = new SpriteBatch(game.GraphicsDevice);
            Texture2D overlay = new Texture2D(game.GraphicsDevice, 8, 8);
            // 64 entries are needed for the 8 by 8 pixels, because SetData needs one colour per
            // pixel.
            Color[] colours = new Color[64];
            for (int i = 0; i < 64; i++)
                colours[i] = Color.Black;
            overlay.SetData<Color>(colours);
            this.overlay = overlay;
            // In Begin, Update is a no-op and Draw skips the target, so nothing shows until Start.
            this.state = Transition.Begin;
        }
        public override void Start(bool reverse)
        {
            // Alpha is reset to 0 so that a restarted fade begins transparent. The reverse flag
            // only goes to the base, and this fade runs the same in both directions.
            this.state = Transition.FadeDown;
            this.fadeColour.W = 0.0f;
            base.Start(reverse);
        }
        float timeToWait;
        public override void Update(GameTime gameTime)
        {
            switch (this.state)
            {
                case Transition.FadeDown:
                    // At 0.002 per millisecond, alpha reaches 1 in about 500 ms. For example, 16.7
                    // ms frames add about 0.033 each, which takes roughly 30 frames.
                    this.fadeColour.W += 0.002f * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (this.fadeColour.W > 1.0f)
                    {
                        // Clamps the overshoot from the last step, so the overlay holds at exactly
                        // full opacity.
                        this.fadeColour.W = 1.0f;
                        this.state = Transition.Wait;
                        // Holds fully dark for 500 ms before fading back.
                        this.timeToWait = 500;
                    }
                    break;
                case Transition.Wait:
                    this.timeToWait -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (timeToWait < 0)
                        this.state = Transition.FadeUp;
                    break;
                case Transition.FadeUp:
                    // Same rate in reverse, so the fade-up also takes about 500 ms.
                    this.fadeColour.W -= 0.002f * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (this.fadeColour.W < 0.0f)
                    {
                        this.fadeColour.W = 0.0f;
                        this.state = Transition.End;
                    }
                    break;
                case Transition.End:
                    break;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// False only during FadeDown. From Wait onward, the next screen is drawn beneath the
        /// overlay.
        /// </summary>
        public override bool DrawNextScreen
        {
            get
            {
                return this.state != Transition.FadeDown;
            }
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

        /// <summary>
        /// Switches render targets, so it must run outside any SpriteBatch pass on the back buffer.
        /// It leaves rt untouched when PreviousScreen is null.
        /// </summary>
        public override void PreDraw()
        {
            if (this.PreviousScreen != null)
            {
                game.GraphicsDevice.SetRenderTarget(this.rt);
                // Clearing to transparent lets the next screen show through wherever the overlay
                // is thin.
                game.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                // The old screen is drawn only while darkening. After that, the overlay alone
                // covers the next screen.
                if (this.state == Transition.FadeDown)
                {
                    PreviousScreen.Draw(spriteBatch);
                }
                if (this.state != Transition.End)
                {
                    spriteBatch.Draw(this.overlay, new Rectangle(0, 0, this.rt.Width, this.rt.Height), new Color(this.fadeColour.X, this.fadeColour.Y, this.fadeColour.Z, this.fadeColour.W));
                }
                spriteBatch.End();
                // Restores the back buffer so later drawing reaches the screen.
                game.GraphicsDevice.SetRenderTarget(null);
            }
            base.PreDraw();
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Begin and End draw nothing here, so the next screen is left uncovered.
            if (this.state != Transition.Begin && this.state != Transition.End)
                spriteBatch.Draw(this.rt, Vector2.Zero, Color.White);
            base.Draw(spriteBatch);
        }
    }
}
