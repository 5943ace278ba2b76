/*
 * Shows a current-shot banner with the shot number and the total number of shots. After a
 * two-second countdown it sets Completed and moves the manager to the Blank screen. SetShot
 * prepares the screen for each shot. The countdown only begins once the screen's transition has
 * completed, so the full two seconds are visible.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Lutas;
using Lutas.GUI;


namespace PenaltyShootout
{
    public class CurrentShotScreen : Lutas.GUI.Screen
    {
        Texture2D texBG, texShot;
        Rectangle bgRect, shotRect;
        Rectangle currentShotRect, numShotsRect;

        ScoreText scoreText;

        public bool Completed { get; private set; }

        readonly int numShots;
        int currentShot;
        bool countdownActive;
        public override bool AcceptDefaultBackButton
        {
            get
            {
                return false;
            }
        }

        public CurrentShotScreen(ScoreText scoreText, int numberOfShots)
            : base("CurrentShotScreen")
        {
            this.scoreText = scoreText;
            this.numShots = numberOfShots;
        }

        float countdownTime = 2;
        /// <summary>
        /// Restores the countdown and clears Completed, so it must be called before the screen is
        /// shown for each shot.
        /// </summary>
        public void SetShot(int shot)
        {
            currentShot = shot;
            countdownTime = 2;
            countdownActive = false;
            Completed = false;
        }

        public override void LoadContent(ContentManager content)
        {
            texBG = content.Load<Texture2D>("menu\\Scoring\\AFG_CurrentShotBox");
            texShot = content.Load<Texture2D>("Menu\\Text\\CurrentShot");

            shotRect = new Rectangle(340, 220, 512, 96);
            bgRect = new Rectangle(shotRect.Left - 30, 210, 617, 116);
            // The digits sit at the right end of the text strip: the current shot at x 735 and the
            // shot total at x 827, both 96 px square.
            currentShotRect = new Rectangle(shotRect.Left + shotRect.Width - 128 + 11, shotRect.Top + 5, 96, 96);
            numShotsRect = new Rectangle(shotRect.Left + shotRect.Width - 25, shotRect.Top + 5, 96, 96);

            base.LoadContent(content);
        }

        public override void TransitionCompleted()
        {
            // Starts the countdown only after the screen has finished appearing.
            countdownActive = true;
            base.TransitionCompleted();
        }

        public override void Update(GameTime gameTime)
        {
            if (countdownActive)
            {
                // countdownTime is in seconds. At 60 updates a second it goes negative after about
                // 120 frames.
                countdownTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (countdownTime < 0)
                {
                    Completed = true;
                    Manager.MoveTo("Blank");
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texBG, bgRect, Color.White);
            spriteBatch.Draw(texShot, shotRect, Color.White);
            scoreText.Draw(spriteBatch, currentShot, currentShotRect, ScoreText.Alignment.Left, Color.White, 1.35f);
            scoreText.Draw(spriteBatch, numShots, numShotsRect, ScoreText.Alignment.Left, Color.White, 1.35f);
            base.Draw(spriteBatch);
        }    
    }
}
