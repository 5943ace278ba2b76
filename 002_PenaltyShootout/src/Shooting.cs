/*
 * Runs a shot power meter. After Reset the power rises from 0 to 125, speeding up as it grows,
 * then falls back to 0 at a steady rate and repeats, until a Fire, HitBall or Enter press locks
 * it. Update moves the meter and reads CurrentInput, which must be set before the input delay runs
 * out. Draw shows the bar over a background, and CalculateForce turns the locked power into a shot
 * vector.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using Lutas;

namespace PenaltyShootout
{
    public class Shooting : DrawableGameComponent
    {
        /// <summary>
        /// Multiplies elapsed time, so the meter and the input delay run 1.5 times faster than real
        /// time.
        /// </summary>
        const Single Difficulty = 1.5f;

        Texture2D texPowerBG;
        Texture2D texCurrentPower;
        Texture2D texLine;

        SpriteBatch spriteBatch;

        enum PowerBarState
        {
            NotMoving,
            MovingUp,
            MovingDown,
            Finish,
        }

        PowerBarState powerbarState;

        Double shotPower;

        int graphicOffset;
        int graphicWidth;

        public SimpleInput CurrentInput;

        public Boolean Finished
        {
            get
            {
                return powerbarState == PowerBarState.Finish;
            }
        }

        public Single ShotForce
        {
            get;
            private set;
        }

        /// <summary>
        /// Scales the normalised direction by shotPower / 33.3, then replaces Y with a fixed 1.4.
        /// Any Y in direction still counts in the normalisation and so shortens X and Z. Example:
        /// shotPower 125 gives a horizontal scale of about 3.75, and the minimum of 20 gives about
        /// 0.6.
        /// </summary>
        public Vector3 CalculateForce(Vector3 direction)
        {
            Vector3 vec = direction;
            vec.Normalize();

            // highest height is, as it says, 33.3...
            Single power = (Single)(shotPower / 33.29999923706055); // get the proportional part of the total possible val.
            
            vec = vec * power;
            vec.Y = 1.4f;
            return vec;
        }
        
        Random rnd = new Random();

        /// <summary>
        /// Scaled seconds during which presses are ignored after Reset: 0.2 / 1.5, about 0.13 real
        /// seconds.
        /// </summary>
        Single buttonWaitTime = 0.2f;

        
        public Shooting(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            Reset();

            base.Initialize();
        }

        public void Reset()
        {
            powerbarState = PowerBarState.MovingUp;
            buttonWaitTime = 0.2f;
            shotPower = 0;
            CalcGraphicOffset();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            texPowerBG = Game.Content.Load<Texture2D>(@"Power\PowerBarBackground");
            texCurrentPower = Game.Content.Load<Texture2D>(@"Power\PowerBar");
            // A 44 by 2 texture filled with white, so Draw can tint it to any colour.
            texLine = new Texture2D(Game.GraphicsDevice, 36+8, 2);
            Color[] c = new Color[(texLine.Width * texLine.Height)];
            for (int i = 0; i < (texLine.Width * texLine.Height); i++)
            {
                c[i] = Color.White;
            }

            texLine.SetData<Color>(c);
            base.LoadContent();
        }

        private void CalcGraphicOffset()
        {
            // Bar height in pixels, 0 to 256 as shotPower goes from 0 to 125; e.g. 62.5 gives 128.
            graphicOffset = (int)((shotPower / 125) * 256);
            graphicWidth = 34;
        }

        private Boolean ButtonPressed()
        {
            if (buttonWaitTime > 0)
            {
                return false;
            }
            return CurrentInput.ButtonPressed(SimpleInput.KeyAction.Fire) ||
                CurrentInput.ButtonPressed(SimpleInput.KeyAction.HitBall) ||
                CurrentInput.ButtonPressed(SimpleInput.KeyAction.Enter);
        }

        public override void Update(GameTime gameTime)
        {
 
            Double elapsedTime = (gameTime.ElapsedGameTime.TotalSeconds) * Difficulty;
            
            buttonWaitTime -= (float)elapsedTime;
            if (buttonWaitTime < 0)
            {
                buttonWaitTime = 0;
            }

            switch (powerbarState)
            {
                case PowerBarState.NotMoving:
                    // Waits for a press before the meter starts rising.
                    if (ButtonPressed())
                    {
                        powerbarState = PowerBarState.MovingUp;
                    }
                    break;

                case PowerBarState.MovingUp:
                    if (ButtonPressed())
                    {
                        powerbarState = PowerBarState.Finish;
                    }
                    else
                    {
                        // The rise per update is 2 plus the truncated shotPower * scaled elapsed
                        // time. At 60 updates per second (scaled elapsed 0.025) it is 2 while
                        // shotPower is below 40 and 4 at 100. The fixed 2 per update makes the
                        // rise depend on frame rate.
                        shotPower += (2 + (int)(shotPower * elapsedTime));
                        if (shotPower >= 125)
                        {
                            shotPower = 125;
                            powerbarState = PowerBarState.MovingDown;
                        }
                        CalcGraphicOffset();
                    }
                    break;

                case PowerBarState.MovingDown:
                    if (ButtonPressed())
                    {
                        powerbarState = PowerBarState.Finish;
                    }
                    else
                    {
                        // The fall is time-based: 200 per scaled second, about 5 per update at 60
                        // updates per second.
                        shotPower -= (200 * elapsedTime);
                        if (shotPower <= 0)
                        {
                            shotPower = 0;
                            powerbarState = PowerBarState.MovingUp;
                        }
                        CalcGraphicOffset();
                    }
                    break;

                case PowerBarState.Finish:
                    // A locked power below 20 is raised to 20, but only on an Update after
                    // locking; CalculateForce called before that sees the raw value.
                    if(shotPower < 20) { shotPower = 20; }
                    break;
            }

            base.Update(gameTime);
        }

        public void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteBatch.Draw(texPowerBG, new Vector2(137, 313), Color.White);

            if (powerbarState != PowerBarState.MovingDown)
            {
                // The destination grows upward from y 594, and the source takes the bottom
                // graphicOffset rows of the 256-row texture, so the texture is revealed from the
                // bottom.
                spriteBatch.Draw(texCurrentPower,
                    new Rectangle(229 - (graphicWidth / 2), 594 - graphicOffset, graphicWidth, graphicOffset),
                    new Rectangle(0, (256 - graphicOffset), 16, graphicOffset),
                    Color.White);
            }
            else
            {
                // While falling, the same bar is tinted dark blue.
                spriteBatch.Draw(texCurrentPower,
                    new Rectangle(229 - (graphicWidth / 2), 594 - graphicOffset, graphicWidth, graphicOffset),
                    new Rectangle(0, (256 - graphicOffset), 16, graphicOffset),
                    Color.DarkBlue);
            }
            spriteBatch.Draw(texLine, new Vector2(207, 402), Color.Black);
            
            spriteBatch.End();

            // SpriteBatch changes the device's depth and blend states, so they are reset here for
            // the 3D drawing that follows.
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.BlendState = BlendState.Opaque;
            
            base.Draw(gameTime);

        }
    }
}
