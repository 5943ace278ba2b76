/*
 * Shows a credits screen: a scrolling background, randomly launched fireworks blended additively
 * over it, and two columns of fixed title and name text. Initialize builds all of this from a
 * private ContentManager, so UnloadContent releases only these assets. The background and
 * fireworks are owned here and driven by hand from Update and Draw, while the menu PulseButton is
 * added to Game.Components. Pressing B or Back on any connected pad starts a fade, flips
 * CurrentState to Finished and removes the button, and CurrentState exposes that change to
 * callers.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Lutas.GUI;
using Microsoft.Xna.Framework.GamerServices;
using static Lutas.InputManager;
using Lutas.Transition;
using Fireworks;
#endregion

namespace PenaltyShootout
{
    public class Credits : DrawableGameComponent
    {
        ContentManager content;
        SpriteBatch spriteBatch;
        SpriteFont spriteFontTitles;
        SpriteFont spriteFontCredits;
        /// <summary>
        /// Vertical step in pixels between successive rows; both columns use the same step, so each
        /// credit keeps a fixed offset from its title.
        /// </summary>
        const int titleSpacing = 70;
        const int creditSpacing = 70;
        Effect fadeEffect;
        Fireworks.Fireworks fireworks;
        Random rnd = new Random();
        ScrollingBackground background;
        string[] titles;
        string[] credits;
        Rectangle[] titleRects;
        Rectangle[] creditRects;

        PulseButton button;

        State state;
        public State CurrentState { get { return state; } }

        public Credits(Game game)
            : base(game)
        {
            DrawOrder = Lutas.ZOrder.Credits;
        }

        public override void Initialize()
        {
            content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFontTitles = content.Load<SpriteFont>("Score");
            spriteFontCredits = content.Load<SpriteFont>("Navigation");
            fadeEffect = content.Load<Effect>("fade");
            
            // Titles and credits pair up by index on screen, and each array gets its own rect
            // array sized from its own length.
            titles = new string[] {
                "Programming .....",
                "Level Design .....",
                "Music .....",
                "Sound Fx .....",
                "Additional Support",
                "Thanks to ....."
            };

            credits = new string[] {
                "aLEX rIVERS",
                "aLEX rIVERS",
                "tUNEWORKS (WWW.TUNEWORKS.EXAMPLE)",
                "sOUNDSNAP.COM",
                "sAM bAKER",
                "kIM pARKER\njAMIE, lEE AND cHRIS"
            };

            titleRects = new Rectangle[titles.Length];
            // Each title rect copies the previous one 70 px lower, so Y runs 50, 120, 190, 260,
            // 330, 400 for the six titles.
            titleRects[0] = new Rectangle(200, 50, 680, 600);
            for (int i = 1; i < titles.Length; i++)
                titleRects[i] = new Rectangle(titleRects[i - 1].X, titleRects[i - 1].Y + titleSpacing, titleRects[i - 1].Width, titleRects[i - 1].Height);

            background = new ScrollingBackground(Game, content.Load<Texture2D>("background2"));
            background.Initialize();

            creditRects = new Rectangle[credits.Length];
            // Credit rects start 30 px below the first title and step by the same 70 px (80, 150,
            // 220, ...), so each name sits a little lower than its title row.
            creditRects[0] = new Rectangle(600, 80, 500, 600);
            for (int i = 1; i < credits.Length; i++)
                creditRects[i] = new Rectangle(creditRects[i - 1].X, creditRects[i - 1].Y + creditSpacing, creditRects[i - 1].Width, creditRects[i - 1].Height);

            fireworks = new Fireworks.Fireworks(Game, fadeEffect);
            fireworks.Initialize();

            // The button is its own game component, so it stays on screen until Update removes it.
            Game.Components.Add(button = new PulseButton(Game, PulseButton.Button.Menu, PulseButton.StandardActions, new Vector2(1050, 600)));

            state = State.Showing;

            base.Initialize();
        }

        protected override void UnloadContent()
        {
            content.Unload();
            spriteBatch.Dispose();
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            if (background != null)
                background.Update(gameTime);

            // Next(100) returns 0 to 99, so roughly one update in a hundred launches a new
            // firework.
            if (rnd.Next(100) == 1)
                fireworks.AddFirework();

            // Checks all four gamepad slots; the state test makes the exit happen once, because
            // later presses see Finished.
            for (int i = 0; i < 4; i++)
            {
                if (state == State.Showing && Input.GP[i].IsConnected)
                    if (Input.GP[i].Buttons.B == ButtonState.Pressed ||
                        Input.GP[i].Buttons.Back == ButtonState.Pressed)
                    {
                        // The fade is added as an independent component, so it keeps running after
                        // this screen reports Finished.
                        Game.Components.Add(new FadeInOut(Game, true));
                        state = State.Finished;
                        Game.Components.Remove(button);
                    }
            }
            
            base.Update(gameTime);
        }

        public enum State
        {
            Showing, Finished
        }

        public override void Draw(GameTime gameTime)
        {
            // Once Finished, DrawPreProcess is skipped while the rest of the frame is still drawn.
            if (state != State.Finished)
                fireworks.DrawPreProcess();

            GraphicsDevice.Clear(Color.Black);
            background.Draw(gameTime);

            //Fireworks
            fireworks.Draw(gameTime);
            // Additive blending lets the firework texture, stretched over the whole viewport, only
            // brighten the background beneath it.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            spriteBatch.Draw(fireworks.GetTexture(), GraphicsDevice.Viewport.Bounds, Color.White);
            spriteBatch.End();

            //Texts
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            
            // Titles are left-aligned within their rects, while the credits below are centred in
            // theirs.
            for (int i = 0; i < titles.Length; i++)
                TextDrawer.DrawText(spriteBatch, spriteFontTitles, titles[i], titleRects[i], TextHorizontalAlignment.Left, TextVerticalAlignment.Top, Color.LightBlue);

            for (int i = 0; i < credits.Length; i++)
                TextDrawer.DrawText(spriteBatch, spriteFontTitles, credits[i], creditRects[i], TextHorizontalAlignment.Centre, TextVerticalAlignment.Top, Color.WhiteSmoke);

            // A fixed back prompt placed to the left of the button created at (1050, 600).
            spriteBatch.DrawString(spriteFontCredits, "[ BACK ]", new Vector2(850, 580), Color.WhiteSmoke);

            spriteBatch.End();

            base.Draw(gameTime);
        }

    }

}
