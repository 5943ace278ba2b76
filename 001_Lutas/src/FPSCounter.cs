/*
 * Draws a frames-per-second count and, when enabled, the number of game components, as red and
 * white text near the top of the screen. Draw counts its own calls. When the whole-seconds part of
 * the total game time changes, it formats that count into a reused NoAllocString and restarts the
 * count. Update adds nothing to the base behaviour.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lutas
{
    public class FPSCounter : DrawableGameComponent
    {
        int lastTime;
        int fps;

        Helpers.NoAllocString displayFPS = new Helpers.NoAllocString();
        Helpers.NoAllocString componentCount = new Helpers.NoAllocString();

        SpriteBatch spriteBatch;
        SpriteFont spriteFont;

        public Texture2D TitleSafeGraphic;
        public bool DisplayFPS { get; set; }
        public bool DisplayComponentCount { get; set; }

        public FPSCounter(Game game, SpriteFont font)
            :
            base(game)
        {
            this.DrawOrder = ZOrder.FPS; // Set it high so it appears above of all others components
            this.DisplayFPS = true;
            this.DisplayComponentCount = false;

            this.spriteFont = font;
        }

        public override void Initialize()
        {
            this.spriteBatch = new SpriteBatch(this.Game.GraphicsDevice);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            if (this.spriteFont == null)
            {
                // Falls back to the content asset "Title" when the constructor was given no font.
                spriteFont = Game.Content.Load< SpriteFont>("Title");
            }
            
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Counting here measures drawn frames rather than updates. Example: 58 draws between
            // seconds 4 and 5 show "58" until the next second ticks over.
            fps++;
            if (this.lastTime != gameTime.TotalGameTime.Seconds)
            {
                this.displayFPS.FormatScore(fps);
                fps = 0;
                this.lastTime = gameTime.TotalGameTime.Seconds;
            }

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            if (this.DisplayFPS)
            {
                this.spriteBatch.DrawString(this.spriteFont, this.displayFPS.ToString(),
                                            new Vector2(200,20), Color.Red);
            }
            
            if (this.DisplayComponentCount)
            {
                // Formatted every frame, since the component count can change between frames.
                componentCount.FormatScore(this.Game.Components.Count);
                this.spriteBatch.DrawString(this.spriteFont, componentCount.ToString(),
                                            new Vector2(300, 20), Color.White);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }

    }
}
