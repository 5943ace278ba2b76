/*
 * Shows a controller-button texture that grows and shrinks following a script of Actions. Each
 * action has a fixed duration from GetWaitTime. Update applies the current action's scaling every
 * frame and moves to the next action once its deadline in total game time passes. Loop jumps back
 * to the first action. Stepping past the last action removes the component from Game.Components
 * and disposes it. The button draws itself as a DrawableGameComponent, or into a caller's
 * SpriteBatch through Draw(SpriteBatch).
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Lutas.GUI
{
    public class PulseButton : DrawableGameComponent
    {
        /// <summary>
        /// Steps a pulsing button goes through.
        /// </summary>
        public enum Actions
        {
            PulseUp,
            PulseDown,
            WaitShort,
            WaitLong,
            /// <summary>
            /// Returns to the first action at no time cost. A script without Loop ends after its
            /// last step, and the button then removes itself.
            /// </summary>
            Loop
        }
        /// <summary>
        /// Valid Buttons which can be pulsed on the screen.
        /// </summary>
        public enum Button
        {
            A,
            B,
            X,
            Y,
            Start,
            LB,
            RB,
            SmallA,
            SmallB,
            SmallX,
            SmallY,
            Reset,
            Random,
            Main_Menu,
            Restart_Button,
            Purchase,
            /// <summary>
            /// These aliases share values with the names above, so Start_Button loads the Start
            /// texture, Continue loads A, Cancel and Menu load B, and the screen aliases load the
            /// shoulder buttons.
            /// </summary>
            Start_Button = Start,
            Continue = A,
            Cancel = B,
            Menu = B,
            NextScreen = RB,
            BackScreen = LB
        }
        /// <summary>
        /// Static and shared by every instance. The first Initialize creates it and later instances
        /// reuse it.
        /// </summary>
        static ContentManager content;
        SpriteBatch spriteBatch;
        Texture2D texButton;
        int curAction;
        /// <summary>
        /// Absolute TotalGameTime, in milliseconds, at which the current action ends. Zero means no
        /// deadline has been set yet.
        /// </summary>
        double nextWaitTime;
        Button button;
        Actions[] actions;
        Vector2 position;
        /// <summary>
        /// The three durations are in milliseconds.
        /// </summary>
        const double WaitShort = 200;
        const double WaitLong = 2000;
        const double WaitPulse = 300;
        /// <summary>
        /// Two quick pulses, a 200 ms pause, two more pulses and a 2000 ms pause, then repeat. Each
        /// pulse is 300 ms up plus 300 ms down, so one cycle lasts 3400 ms.
        /// </summary>
        public static Actions[] StandardActions = new Actions[] { Actions.PulseUp, Actions.PulseDown, Actions.WaitShort, Actions.PulseUp, Actions.PulseDown, Actions.WaitLong, Actions.Loop };

        public float Scale
        {
            get { return scale; }
        }

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        Vector2 centreOrigin;
        float scale = 1.0f;
        /// <summary>
        /// Scale change per millisecond. A 300 ms PulseUp adds 0.24, so a pulse peaks near 1.24.
        /// </summary>
        float scaleFactor = 0.0008f;

        public PulseButton(Game game, Button buttonToShow, Actions[] actionsToPerform,Vector2 pos)
            : base(game)
        {
            button = buttonToShow;
            actions = actionsToPerform;
            position = pos;
            DrawOrder = ZOrder.PulseButton;
        }

        public override void Initialize()
        {
            if (content == null)
            {
                content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
            }
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            // Every Button value has a case, since aliases resolve to the same numbers. The
            // texture must load here, because the origin is computed from it next.
            switch (button)
            {
                case PulseButton.Button.A: texButton = content.Load<Texture2D>(@"XboxController\ButtonA"); break;
                case PulseButton.Button.B: texButton = content.Load<Texture2D>(@"XboxController\ButtonB"); break;
                case PulseButton.Button.X: texButton = content.Load<Texture2D>(@"XboxController\ButtonX"); break;
                case PulseButton.Button.SmallA: texButton = content.Load<Texture2D>(@"XboxController\SmallButtonA"); break;
                case PulseButton.Button.SmallB: texButton = content.Load<Texture2D>(@"XboxController\SmallButtonB"); break;
                case PulseButton.Button.SmallX: texButton = content.Load<Texture2D>(@"XboxController\SmallButtonX"); break;
                case PulseButton.Button.SmallY: texButton = content.Load<Texture2D>(@"XboxController\SmallButtonY"); break;
                case PulseButton.Button.Start: texButton = content.Load<Texture2D>(@"XboxController\ButtonStart"); break;
                case PulseButton.Button.LB: texButton = content.Load<Texture2D>(@"XboxController\LeftShoulder"); break;
                case PulseButton.Button.RB: texButton = content.Load<Texture2D>(@"XboxController\RightShoulder"); break;
                case PulseButton.Button.Y: texButton = content.Load<Texture2D>(@"XboxController\ButtonY"); break;
                case PulseButton.Button.Reset: texButton = content.Load<Texture2D>(@"XboxController\ButtonReset"); break;
                case PulseButton.Button.Random: texButton = content.Load<Texture2D>(@"XboxController\ButtonRandom"); break;
                case PulseButton.Button.Main_Menu: texButton = content.Load<Texture2D>(@"XboxController\ButtonMainMenu"); break;
                case PulseButton.Button.Restart_Button: texButton = content.Load<Texture2D>(@"XboxController\ButtonRestart"); break;
                case PulseButton.Button.Purchase: texButton = content.Load<Texture2D>(@"XboxController\ButtonPurchase"); break;
            }
            // Integer division rounds odd sizes down. Centring the origin makes the pulse grow
            // about the middle, and Position marks the button's centre.
            centreOrigin = new Vector2(texButton.Width / 2, texButton.Height / 2);
            base.Initialize();
        }

        /// <summary>
        /// Loop and any unlisted action get 0, so they end on the next check.
        /// </summary>
        double GetWaitTime(Actions action)
        {
            switch (action)
            {
                case Actions.PulseUp: return WaitPulse;
                case Actions.PulseDown: return WaitPulse;
                case Actions.WaitShort: return WaitShort;
                case Actions.WaitLong: return WaitLong;
            }
            return 0;
        }

        public override void Update(GameTime gameTime)
        {
            // The first Update reads index 0, so actions must hold at least one entry.
            switch (actions[curAction])
            {
                case Actions.PulseUp: this.scale += (float)gameTime.ElapsedGameTime.TotalMilliseconds * this.scaleFactor; break;
                case Actions.PulseDown: this.scale -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * this.scaleFactor; break;
                // The first action is rescheduled at once, so the loop adds no pause of its own.
                case Actions.Loop: curAction = 0;
                    nextWaitTime = gameTime.TotalGameTime.TotalMilliseconds + GetWaitTime(actions[curAction]);
                    break;
            }
            // Keeps scale between 1 and 3. A PulseDown that runs longer than its PulseUp simply
            // rests at 1.
            scale = MathHelper.Clamp(scale, 1.0f, 3.0f);
            // Uses the zero sentinel to schedule the first action on the first Update.
            if (nextWaitTime == 0) nextWaitTime = gameTime.TotalGameTime.TotalMilliseconds + GetWaitTime(actions[curAction]);
            // Advances at most one action per frame, so a long frame still steps only once.
            if (nextWaitTime < gameTime.TotalGameTime.TotalMilliseconds)
            {
                this.curAction++;
                if (curAction >= actions.Length)
                {
                    // The component leaves the game and frees its batch. The return skips
                    // base.Update on the disposed instance.
                    this.Game.Components.Remove(this);
                    this.Dispose();
                    return;
                }
                nextWaitTime = gameTime.TotalGameTime.TotalMilliseconds + GetWaitTime(actions[curAction]);
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// The caller must already have begun sp. Disabled buttons draw dimmed at a fixed scale of
        /// 1. While the button is in Game.Components, Game also stops updating it, so its script
        /// pauses.
        /// </summary>
        public void Draw(SpriteBatch sp)
        {
            if (!Visible) return;
            if (this.Enabled)
                sp.Draw(texButton, position, null, Color.White, 0, centreOrigin, scale, SpriteEffects.None, 0.0f);
            else
                sp.Draw(texButton, position, null, new Color(0.2f, .2f, .2f, .8f), 0, centreOrigin, 1.0f, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Wraps the shared Draw in this component's own batch pass.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            Draw(spriteBatch);
            spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Frees only this instance's batch. The static content manager stays loaded for other
        /// buttons.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (spriteBatch != null)
                spriteBatch.Dispose();
            base.Dispose(disposing);
        }
    }
}
