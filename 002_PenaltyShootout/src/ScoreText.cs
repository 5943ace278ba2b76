/*
 * Draws a non-negative integer as a row of digit sprites, one texture per digit 0 to 9, laid out
 * right to left from an anchor chosen by the alignment. The tintable flag picks between two digit
 * texture sets at load time, and LoadAllContent exposes the protected LoadContent so a caller can
 * load them directly.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace PenaltyShootout
{
    public class ScoreText : DrawableGameComponent
    {
        Texture2D[] texDigits;

        public enum Alignment
        {
            Left, Right, Centre
        }

        Random rnd = new Random();

        public float CharacterSpacing = 32;

        bool tintable;

        public ScoreText(Game game, bool tintable)
            : base(game)
        {
            this.tintable = tintable;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void LoadAllContent()
        {
            LoadContent();
        }
        
        protected override void LoadContent()
        {
            //Load Textures
            texDigits = new Texture2D[10];
            for (int i = 0; i < 10; i++)
            {
                if(tintable)
                    texDigits[i] = Game.Content.Load<Texture2D>("Menu\\Scoring\\DigitsC_" + i);
                else
                    texDigits[i] = Game.Content.Load<Texture2D>("Menu\\Scoring\\Digit_" + i);
            }

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Integer power by squaring: for IntPow(3, 5) the bits 101 give ret 3, x goes 9 then 81,
        /// and ret becomes 3 × 81 = 243; results past int range wrap.
        /// </summary>
        private int IntPow(int x, uint pow)
        {
            int ret = 1;
            while (pow != 0)
            {
                if ((pow & 1) == 1) ret *= x;
                x *= x;
                pow >>= 1;
            }
            return ret;
        }

        public void Draw(SpriteBatch spriteBatch, int score, Rectangle rect, Alignment align, Color colour, float scale, bool animate = false)
        {
            // Negative scores draw as their magnitude; Math.Abs throws OverflowException for
            // int.MinValue.
            score = Math.Abs(score);

            int digitCount = score.ToString().Length;

            float spacing = CharacterSpacing * scale;

            Vector2 drawVector = new Vector2(rect.Left, rect.Top);

            // drawVector.X ends at the right edge of the last digit slot, since the loop subtracts
            // spacing before each draw. Example: Left with rect.Left 100, score 305 and spacing 32
            // starts at 196 and draws 5 at 164, 0 at 132 and 3 at 100.
            switch (align)
            {
                case Alignment.Left:
                    drawVector.X = drawVector.X + digitCount * spacing; break;
                case Alignment.Right:
                    drawVector.X = rect.Right; break;
                case Alignment.Centre:
                    // Example: rect from 100 to 300, three digits and spacing 32 start X at 232,
                    // so the digits land at 200, 168 and 136; the midpoint uses integer division.
                    drawVector.X = (rect.Right + rect.Left) / 2 + (digitCount - 1) * spacing / 2f; break;
            }


            int placeValue = 1;
            for (int i = digitCount - 1; i >= 0; i--)
            {
                // placeValue grows 1, 10, 100, so the units digit is drawn first, in the rightmost
                // slot.
                int digit = (score / placeValue) % 10;

                drawVector.X -= spacing;

                int wiggle = 0;
                // With animate on, each digit has a 1 in 100 chance per draw of being lifted 2 px.
                if (animate && rnd.Next(100) == 0)
                    wiggle = -2;
                // Destination size scales each texture's own size, while the step between slots
                // scales CharacterSpacing.
                spriteBatch.Draw(texDigits[digit], new Rectangle((int)(drawVector.X), (int)(drawVector.Y) + wiggle,
                    (int)(texDigits[digit].Width * scale), (int)(texDigits[digit].Height * scale)), colour);

                placeValue *= 10;
            }
        }

        public void Draw(SpriteBatch spriteBatch, int score, Rectangle rect, Alignment align, Color colour)
        {
            Draw(spriteBatch, score, rect, align, colour, 1, false);
        }
    }   

}
