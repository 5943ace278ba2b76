/*
 * Briefly shows which player is up: a background box, with that player's label drawn over it and
 * scaled by a pulse animation. SetPlayer arms the screen, TransitionCompleted starts a two-second
 * countdown, and when it runs out Update sets Completed and moves the screen manager to the
 * "Blank" screen.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Lutas.GUI;
#endregion

namespace PenaltyShootout
{
    public class CurrentPlayerScreen : Screen
    {
        Texture2D texBG;
        Texture2D[] texPlayers;

        Vector2 playerPos;

        int currentPlayer;

        float countdownTime = 2.0f;
        bool countdownActive;

        Pulse pulse;

        public bool Completed { get; private set; }

        public override bool AcceptDefaultBackButton { get { return false; } }

        public CurrentPlayerScreen()
            : base("CurrentPlayerScreen")
        {
        }

        /// <summary>
        /// Resets the countdown and flags so the same instance can be reused for each turn;
        /// playerNum is zero-based, 0 to 3, and indexes the four labels loaded in LoadContent.
        /// </summary>
        public void SetPlayer(int playerNum)
        {
            currentPlayer = playerNum;
            countdownTime = 2.0f;
            countdownActive = false;
            Completed = false;
        }
        
        public override void LoadContent(ContentManager content)
        {
            //Load Textures
            texBG = content.Load<Texture2D>("Menu/Scoring/AFG_ScoreScreenTinyBox");

            texPlayers = new Texture2D[4];
            // Label textures load with one-based names, so index 0 holds TextP1.
            for (int i = 0; i < 4; i++)
                texPlayers[i] = content.Load<Texture2D>("Menu/Text/TextP" + (i + 1));

            playerPos = new Vector2(640, 360);

            pulse = new Pulse(2f);
            pulse.AddAction(Pulse.ActionType.Sine, 400, 2f);
            pulse.AddAction(Pulse.ActionType.Sine, 500, 2.3f);
            pulse.AddAction(Pulse.ActionType.Set, 1, 2f);

            base.LoadContent(content);
        }

        public override void TransitionCompleted()
        {
            // The countdown waits for the incoming transition to finish, so the full two seconds
            // pass with the screen fully shown.
            countdownActive = true;   
            base.TransitionCompleted();
        }
        
        public override void Update(GameTime gameTime)
        {
            if (countdownActive)
            {
                // Example: at 60 updates per second each frame subtracts about 0.0167, so the
                // countdown expires after roughly 120 frames.
                countdownTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (countdownTime < 0)
                {
                    Completed = true;
                    Manager.MoveTo("Blank");
                }
            }

            pulse.Update(gameTime);

            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texBG, playerPos, null, Color.White, 0f, new Vector2(45, 45), 1f, SpriteEffects.None, 0);
            // Both sprites share playerPos with their own origins, and the label's scale comes
            // from pulse.Value, so it throbs in place.
            spriteBatch.Draw(texPlayers[currentPlayer], playerPos, null, Color.White, 0f, new Vector2(16, 16), pulse.Value, SpriteEffects.None, 0);
            
            base.Draw(spriteBatch);
        }

    }
}
