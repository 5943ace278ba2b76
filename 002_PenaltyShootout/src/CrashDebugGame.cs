/*
 * A minimal stand-alone game that shows an exception's message and stack trace on a black screen
 * and exits when player one presses Back. It keeps the exception from construction, loads only a
 * sprite font, and redraws the text every frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace PenaltyShootout
{
    public class CrashDebugGame : Game
    {
        SpriteBatch spriteBatch;
        SpriteFont font;

        readonly Exception exception;

        public CrashDebugGame(Exception exception)
        {
            this.exception = exception;

            // The GraphicsDeviceManager registers itself with the game when constructed, so no
            // field is needed to keep it.
            new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

        }

        protected override void LoadContent()
        {
            // Needs a SpriteFont asset named title under Content; every line is drawn with it at
            // 0.7 scale.
            font = Content.Load<SpriteFont>("title");

            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        protected override void Update(GameTime gameTime)
        {
            // Only the Back button on player one's controller ends the game.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                Exit();
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);


            spriteBatch.Begin();

            // Lines sit 20 pixels apart from (100, 100); the stack trace text starts with a
            // newline, so the trace begins under its label.
            spriteBatch.DrawString(font, "**** CRASH LOG ****", new Vector2(100, 100), Color.White, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 1f);
            spriteBatch.DrawString(font, "Press Back to Exit", new Vector2(100, 120), Color.White, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 1f);
            spriteBatch.DrawString(font, String.Format("Exception: {0}", exception.Message), new Vector2(100, 140), Color.White, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 1f);
            spriteBatch.DrawString(font, String.Format("Stack Trace:\n{0}", exception.StackTrace), new Vector2(100, 160),  Color.White, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 1f);                     

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }

}
