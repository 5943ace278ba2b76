/*
 * Shows a preview before a level starts: the team logo, the level name and description, the
 * bronze, silver and gold target scores with a spinning coin beside each, the saved top score, and
 * a Continue button. LoadContent loads textures and fonts, prepares three SpinCoin components and
 * wraps the title and description to fit. Update reads the saved score for level.Index and lights
 * up and spins each coin whose threshold is met. Draw paints the 2D layout through the caller's
 * SpriteBatch, ends it to render the coins, then begins it again. The coins and button appear only
 * after TransitionCompleted and are cleared by OnLeave.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Lutas.GUI;

namespace PenaltyShootout
{
    /// <summary>
    /// Show the player a preview of the level they are on
    /// </summary>
    public class LevelStartScreen : Screen
    {
        private Texture2D texBG;
        private Texture2D texLevel;
        private Texture2D texRank, texRankBG;
        private Texture2D texTopScore, texTopScoreBG;
        private LevelData level;

        private Texture2D texContinueBG;
        private Texture2D texContinue;

        private SpriteFont titleFont, font;
        private ScoreText scoreText;

        private SpinCoin spinCoinBronze, spinCoinSilver, spinCoinGold;
        
        // -- Medal display properties --
        private const int medalStartPosition = 280;
        private const int medalYDifference = 40;

        /// <summary>
        /// Draw takes no GameTime, so this default instance is what the coins' Draw calls receive.
        /// </summary>
        private GameTime gameTime = new GameTime();
        private Color scoreColour = Color.White;

        private PulseButton buttonContinue;
        private string title, description;
        private bool displayCoins;


        public LevelStartScreen(LevelData level)
            : base("LevelStartScreen")
        {
            this.level = level;
        }

        public override bool AcceptDefaultBackButton { get { return false; } }

        public override void LoadContent(ContentManager content)
        {
            texBG = content.Load<Texture2D>("Menu\\levelstart");
            // Spaces are stripped from level.Image to form the asset name. For example, "Red
            // Lions" becomes "Logos\\TeamLogo_RedLions".
            texLevel = content.Load<Texture2D>("Logos\\TeamLogo_" + level.Image.Replace(" ", ""));
            texRank = content.Load<Texture2D>("menu\\text\\ranks");
            texRankBG = content.Load<Texture2D>("menu\\rankbox");
            texTopScore = content.Load<Texture2D>("menu\\text\\topscore");
            texTopScoreBG = content.Load<Texture2D>("menu\\topscorebox");
            texContinueBG = content.Load<Texture2D>("menu\\controlLeft");
            texContinue = content.Load<Texture2D>("menu\\text\\continue");

            titleFont = content.Load<SpriteFont>("title");
            font = content.Load<SpriteFont>("mainFont");

            spinCoinBronze = new SpinCoin(Manager.Game, SpinCoin.CoinType.Bronze);
            spinCoinSilver = new SpinCoin(Manager.Game, SpinCoin.CoinType.Silver);
            spinCoinGold = new SpinCoin(Manager.Game, SpinCoin.CoinType.Gold);
            // The coins are initialised and loaded here by hand, and the screen drives their
            // Update and Draw itself.
            spinCoinBronze.Initialize();
            spinCoinSilver.Initialize();
            spinCoinGold.Initialize();

            spinCoinBronze.LoadAllContent();
            spinCoinSilver.LoadAllContent();
            spinCoinGold.LoadAllContent();

            spinCoinBronze.Rotation = 0;
            // Staggered starting angles of 0, π+1 and π+2 rad keep the three coins out of phase.
            spinCoinSilver.Rotation = (float)Math.PI + 1f;
            spinCoinGold.Rotation = (float)Math.PI + 2f;

            spinCoinBronze.Scale = 40;
            spinCoinSilver.Scale = 40;
            spinCoinGold.Scale = 40;
            // The coins sit 40 pixels apart at x=215, gold at the top, lining up with the
            // target-score rows that Draw places at y 280, 320 and 360.
            spinCoinBronze.Position = new Vector2(215, 380);
            spinCoinSilver.Position = new Vector2(215, 340);
            spinCoinGold.Position = new Vector2(215, 300);
            spinCoinBronze.Visible = false;
            spinCoinSilver.Visible = false;
            spinCoinGold.Visible = false;

            scoreText = new ScoreText(Manager.Game, true);
            scoreText.CharacterSpacing = 24;
            scoreText.LoadAllContent();

            // Wraps the text once to the same widths (280 and 250) as the rectangles Draw uses, so
            // no re-wrapping is needed each frame.
            title = TextDrawer.ChopWords(titleFont, new Rectangle(0, 0, 280, 70), level.Name);
            description = TextDrawer.ChopWords(font, new Rectangle(0, 0, 250, 100), level.Description);

            base.LoadContent(content);
        }

        public override void Update(GameTime gameTime)
        {
            spinCoinBronze.Update(gameTime);
            spinCoinSilver.Update(gameTime);
            spinCoinGold.Update(gameTime);

            // The score is re-read every frame and checked against each threshold with >=. For
            // example, with Bronze 1000, Silver 2000, Gold 3000 and a score of 2500, bronze and
            // silver are fully opaque and spinning, while gold stays at half alpha and still.
            float levelScore = (float)SaveData.data.levelScores[level.Index];
            bool awarded = (levelScore >= level.BronzeValue);
            spinCoinBronze.Alpha = awarded ? 1 : 0.5f;
            spinCoinBronze.Rotate = awarded;

            awarded = (levelScore >= level.SilverValue);
            spinCoinSilver.Alpha = awarded ? 1 : 0.5f;
            spinCoinSilver.Rotate = awarded;

            awarded = (levelScore >= level.GoldValue);
            spinCoinGold.Alpha = awarded ? 1 : 0.5f;
            spinCoinGold.Rotate = awarded;

            base.Update(gameTime);
        }
        public override void TransitionCompleted()
        {
            // The button is created only once the entry transition ends. OnLeave removes it, so
            // each visit adds a fresh one.
            buttonContinue = AddPulseButton(PulseButton.Button.Continue, new Vector2(440, 580));
            displayCoins = true;
        }
        public override void OnLeave()
        {
            RemovePulseButtons();
            displayCoins = false;

            base.OnLeave();
        }


        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            // Left edge shared by the whole left-hand column; every text and box offset is
            // measured from it.
            int startX = 173;

            spriteBatch.Draw(texBG, new Vector2(0, 72), Color.White);

            // Draw text
            spriteBatch.Draw(texLevel, new Rectangle(415, 30, 150, 150), Color.White);
            TextDrawer.DrawText(spriteBatch, titleFont, title, new Rectangle(startX+10, 100, 280, 70), TextHorizontalAlignment.Left, TextVerticalAlignment.Top, Color.Black);
            TextDrawer.DrawText(spriteBatch, font, description, new Rectangle(startX+10, 170, 250, 100), TextHorizontalAlignment.Left, TextVerticalAlignment.Top, Color.Black);

            // Rank texture
            spriteBatch.Draw(texRankBG, new Vector2(startX + 5, 260), Color.White);
            spriteBatch.Draw(texRank, new Vector2(startX + 15, 240), Color.White);

            // Awards Values
            scoreText.Draw(spriteBatch, level.GoldValue, new Rectangle(startX, 280, 300, 80), ScoreText.Alignment.Right, scoreColour, 0.75f, false);
            scoreText.Draw(spriteBatch, level.SilverValue, new Rectangle(startX, 320, 300, 80), ScoreText.Alignment.Right, scoreColour, 0.75f, false);
            scoreText.Draw(spriteBatch, level.BronzeValue, new Rectangle(startX, 360, 300, 80), ScoreText.Alignment.Right, scoreColour, 0.75f, false);

            // On screen top score
            spriteBatch.Draw(texTopScoreBG, new Vector2(startX + 5, 430), Color.White);
            spriteBatch.Draw(texTopScore, new Vector2(startX + 15, 410), Color.White);
            // The stored score is cast to int for ScoreText, dropping any fractional part.
            scoreText.Draw(spriteBatch, (int)SaveData.data.levelScores[level.Index], new Rectangle(startX+6, 455, 295, 80), ScoreText.Alignment.Right, scoreColour, 1f, false);

            // Continue
            spriteBatch.Draw(texTopScoreBG, new Vector2(startX + 5, 534), Color.White);
            spriteBatch.Draw(texContinue, new Vector2(startX + 15, 540), Color.White);

            // The caller's batch is ended so the 3D coins can be drawn straight to the device.
            // Blend, depth and cull states are then set for them, because the sprite batch leaves
            // its own states on the device.
            spriteBatch.End();

            // Draw coins
            Manager.Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            Manager.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            Manager.Game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            if (displayCoins)
            {
                spinCoinBronze.Draw(gameTime);
                spinCoinSilver.Draw(gameTime);
                spinCoinGold.Draw(gameTime);
            }

            // The batch is re-opened so base.Draw and the caller continue with an active batch.
            // This relies on the caller having already begun spriteBatch before calling Draw.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            base.Draw(spriteBatch);
        }
    }
}
