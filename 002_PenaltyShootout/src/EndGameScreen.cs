/*
 * Shows the results screen after a level, and the same layout as a pause menu when
 * DisplayAsPauseMenu is set. The constructor and OnResume rank the players by active total score,
 * store a new best level score in SaveData and work out which medal that score earns.
 * TransitionCompleted then adds the three buttons and turns on the 3D avatar and medal coin.
 * Update takes one Result from input and raises a black overlay. Draw renders the sprites, ends
 * the batch for the 3D avatar and coin, and begins it again for the medal label and base drawing,
 * while callers read the choice through MenuResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lutas.GUI;
using static Lutas.SimpleInput;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Lutas;
using Lutas.Transition;

namespace PenaltyShootout
{
    public class EndGameScreen : Screen
    {
        /// <summary>
        /// The choice made on this screen; None means no button has been pressed yet.
        /// </summary>
        public enum Result
        {
            None,
            Continue,
            Restart,
            MainMenu
        }
        const int medalStartPosition = 280;
        const int medalYDifference = 40;
        public bool DisplayAsPauseMenu { get; set; }
        public Result MenuResult
        {
            get
            {
                // Reading this property has a side effect. While a fade transition is set, it
                // reports None until the fade reaches black, and every read after that calls
                // StartFadeUp before returning the stored choice. With no transition, the choice
                // is returned at once.
                if (transition != null)
                {
                    if (!transition.IsBlack)
                        return Result.None;
                    transition.StartFadeUp();
                }
                return menuResultInternal;
            }
        }
        private Camera avatarCamera;
        private Texture2D[] texRank = new Texture2D[4];
        private Texture2D[] texCoinRank = new Texture2D[3];
        private Texture2D texBG;
        private Texture2D texLevel;
        private Texture2D texRankBG;
        private Texture2D texCoinBG;
        private Texture2D texButtonBG;
        private Texture2D texContinue;
        private Texture2D texRestartLevel;
        private Texture2D texNextLevel;
        private Texture2D texMainMenu;
        private Texture2D texPause;
        private Texture2D texOverlay;
        private Rectangle overlayRect;
        private SpriteFont titleFont;
        private SpriteFont font;
        private ScoreText scoreText;
        private Color scoreColour = Color.White;
        /// <summary>
        /// A fresh GameTime, passed to the coins' Draw calls in place of a frame time.
        /// </summary>
        private GameTime gameTime = new GameTime();
        private SpinCoin spinCoinBronze;
        private SpinCoin spinCoinSilver;
        private SpinCoin spinCoinGold;
        private LevelData level;
        private List<Player> players;
        private Dictionary<int, ScoreManager> scoreManagers;
        private Vector3 avatarPos = new Vector3(-361, -15, -28);
        private PulseButton buttonContinue;
        private SpinCoin.CoinType unlockedCoin;
        private Result menuResultInternal;
        private string title;
        private string description;
        /// <summary>
        /// Stays false until TransitionCompleted, so the avatar and medal coin are not drawn while
        /// the screen is entering.
        /// </summary>
        private bool displayCoins = false;
        /// <summary>
        /// Holds Player.Index values, best score first. Draw and OnResume use them as positions in
        /// players, so each Index must equal that player's place in the list.
        /// </summary>
        private List<int> scoreOrder;
        /// <summary>
        /// Opacity of the black overlay; Update raises it by alphaIncrease per second and caps it
        /// at 0.65.
        /// </summary>
        private float alpha = 0.0f;
        private float alphaIncrease = 0.01f;
        private FadeInOut transition;

        public EndGameScreen(LevelData level, List<Player> players, Dictionary<int, ScoreManager> scoreManagers)
            : base("EndGameScreen")
        {
            this.level = level;
            this.players = players;
            this.scoreManagers = scoreManagers;
            SortPlayersByScore();
        }

        /// <summary>
        /// Ranks the players and updates the saved best score for this level. LINQ orderby is
        /// stable, so tied players keep their list order, and players must not be empty because
        /// scoreOrder[0] is read. Example: with a saved 500 and a best of 700, 700 is stored and
        /// saved at once. If 500 gave bronze and 700 gives silver, the success sound plays. A
        /// second run from OnResume finds 700 not above 700, so nothing is saved again.
        /// </summary>
        private void SortPlayersByScore()
        {
            this.scoreOrder = new List<int>();
            var query = from item in players
                        orderby scoreManagers[item.PlayerNo].GetActiveTotalScore() descending
                        select item;
            foreach (var player in query)
            {
                scoreOrder.Add(player.Index);
            }
            int bestScore = scoreManagers[players[scoreOrder[0]].PlayerNo].GetActiveTotalScore();
            // The medal for the old record is read before the record may be overwritten below, so
            // a change of medal can be detected.
            SpinCoin.CoinType previousMedal = level.UnlockedMedal((int)SaveData.data.levelScores[level.Index]);
            bool scoreRecord = false;
            if (bestScore > SaveData.data.levelScores[level.Index])
            {
                SaveData.data.levelScores[level.Index] = (uint)bestScore;
                scoreRecord = true;
                SaveData.Save();
            }
            unlockedCoin = level.UnlockedMedal(bestScore);
            if (scoreRecord && unlockedCoin != previousMedal)
            {
                SoundManager.instance.PlaySound("success");
            }
        }

        public override bool AcceptDefaultBackButton { get { return false; } }

        public override void LoadContent(ContentManager content)
        {
            this.texBG = content.Load<Texture2D>(@"Menu\Scoring\AFG_ScoreScreenWinnerBox");
            this.texRankBG = content.Load<Texture2D>(@"menu\Scoring\AFG_ScoreScreenSmallBox");
            this.texCoinBG = content.Load<Texture2D>(@"menu\Scoring\AFG_ScoreScreenNewRankBox");
            this.texLevel = content.Load<Texture2D>(@"Logos\TeamLogo_" + this.level.Image.Replace(" ", ""));

            this.texRank[0] = content.Load<Texture2D>(@"menu\text\1st");
            this.texRank[1] = content.Load<Texture2D>(@"menu\text\2nd");
            this.texRank[2] = content.Load<Texture2D>(@"menu\text\3rd");
            this.texRank[3] = content.Load<Texture2D>(@"menu\text\4th");

            this.texCoinRank[0] = content.Load<Texture2D>(@"menu\text\bronzerank");
            this.texCoinRank[1] = content.Load<Texture2D>(@"menu\text\silverrank");
            this.texCoinRank[2] = content.Load<Texture2D>(@"menu\text\goldrank");

            this.texPause = content.Load<Texture2D>(@"menu\text\paused");

            this.texButtonBG = content.Load<Texture2D>(@"menu\topscorebox");
            this.texContinue = content.Load<Texture2D>(@"menu\text\continue2");
            this.texRestartLevel = content.Load<Texture2D>(@"menu\text\restartlevel");
            this.texNextLevel = content.Load<Texture2D>(@"menu\text\nextlevel");
            this.texMainMenu = content.Load<Texture2D>(@"menu\text\mainmenu");

            // A 4x4 all-black texture is built here and stretched over the whole back buffer as
            // the fading overlay. It is created directly rather than loaded, so Dispose must
            // release it.
            Color[] texData = new Color[4 * 4];
            this.texOverlay = new Texture2D(Manager.Game.GraphicsDevice, 4, 4);
            for (int i = 0; i < 16; i++)
            {
                texData[i] = Color.Black;
            }
            this.texOverlay.SetData(texData);
            this.overlayRect = new Rectangle(0, 0,
                Manager.Game.GraphicsDevice.PresentationParameters.BackBufferWidth,
                Manager.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);

            // An orthographic camera the size of the viewport, with an identity view, used to draw
            // the winner's avatar.
            this.avatarCamera = new Camera(Manager.Game);
            avatarCamera.Projection = Matrix.CreateOrthographic(
                Manager.Game.GraphicsDevice.Viewport.Width,
                Manager.Game.GraphicsDevice.Viewport.Height,
                0.1f, 500f);
            avatarCamera.View = Matrix.Identity;

            this.titleFont = content.Load<SpriteFont>("title");
            this.font = content.Load<SpriteFont>("mainFont");
            // One coin per medal, all at the same spot and all set invisible; Draw calls Draw on
            // just the coin that matches unlockedCoin.
            this.spinCoinBronze = new SpinCoin(Manager.Game, SpinCoin.CoinType.Bronze);
            this.spinCoinSilver = new SpinCoin(Manager.Game, SpinCoin.CoinType.Silver);
            this.spinCoinGold = new SpinCoin(Manager.Game, SpinCoin.CoinType.Gold);
            spinCoinBronze.Initialize();
            spinCoinSilver.Initialize();
            spinCoinGold.Initialize();
            spinCoinBronze.LoadAllContent();
            spinCoinSilver.LoadAllContent();
            spinCoinGold.LoadAllContent();
            spinCoinBronze.Scale = 250;
            spinCoinSilver.Scale = 250;
            spinCoinGold.Scale = 250;
            spinCoinBronze.Position = new Vector2(1030, 175);
            spinCoinSilver.Position = new Vector2(1030, 175);
            spinCoinGold.Position = new Vector2(1030, 175);
            spinCoinBronze.Rotate = true;
            spinCoinSilver.Rotate = true;
            spinCoinGold.Rotate = true;
            spinCoinBronze.Visible = false;
            spinCoinSilver.Visible = false;
            spinCoinGold.Visible = false;
            this.scoreText = new ScoreText(Manager.Game, true);
            this.scoreText.CharacterSpacing = 24;
            this.scoreText.LoadAllContent();
            this.title = TextDrawer.ChopWords(titleFont, new Rectangle(0, 0, 200, 60), level.Name);
            this.description = TextDrawer.ChopWords(font, new Rectangle(0, 0, 250, 100), level.Description);
            // base class
            base.LoadContent(content);
        }
        public override void Dispose()
        {
            if (texOverlay != null)
                texOverlay.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Runs each time the screen becomes active. It clears any earlier choice and transition
        /// and ranks the players again. It then puts the winner's avatar into the celebrate
        /// animation at avatarPos, turned half a turn about Y.
        /// </summary>
        public override void OnResume()
        {
            this.menuResultInternal = Result.None;
            transition = null;
            SortPlayersByScore();
            int topPlayerIndex = scoreOrder[0];
            // Skips the avatar setup if the top Index lies outside the players list.
            if (topPlayerIndex < players.Count)
            {
                players[topPlayerIndex].Avatar.Visible = true;
                players[topPlayerIndex].Avatar.SetPresetAnimation(AvatarAnimationPreset.Celebrate);
                players[topPlayerIndex].Avatar.MoveAvatar(avatarPos, Matrix.CreateRotationY(MathHelper.Pi));
            }
            base.OnResume();
        }
        public override void Update(GameTime gameTime)
        {
            spinCoinBronze.Update(gameTime);
            spinCoinSilver.Update(gameTime);
            spinCoinGold.Update(gameTime);
            if (DisplayAsPauseMenu && transition != null)
            {
                transition.Update(gameTime);
            }
            // Input is taken only until the first choice; later presses leave that choice
            // unchanged. If several are pressed in one frame, Continue or Select wins over
            // MainMenu, and MainMenu wins over Restart.
            if (menuResultInternal == Result.None)
            {
                if (DefaultInput.ButtonPressed(KeyAction.Continue) ||
                    DefaultInput.ButtonPressed(KeyAction.Select))
                {
                    SoundManager.instance.PlaySound("MenuConfirm");
                    this.menuResultInternal = Result.Continue;
                }
                else if (DefaultInput.ButtonPressed(KeyAction.MainMenu))
                {
                    SoundManager.instance.PlaySound("MenuConfirm");
                    this.menuResultInternal = Result.MainMenu;
                }
                else if (DefaultInput.ButtonPressed(KeyAction.Restart))
                {
                    SoundManager.instance.PlaySound("MenuConfirm");
                    this.menuResultInternal = Result.Restart;
                }
            }
            // Before TransitionCompleted, alpha climbs at 0.01 per second. After it sets 0.7 per
            // second from zero, alpha reaches the 0.65 cap after about 0.93 s.
            alpha += (alphaIncrease * (float)gameTime.ElapsedGameTime.TotalSeconds);
            if (alpha > 0.65f) alpha = 0.65f;
            if (DisplayAsPauseMenu)
            {
                players[scoreOrder[0]].Avatar.Update(gameTime);
            }
            base.Update(gameTime);
        }
        /// <summary>
        /// Called when the screen's entry transition ends. It adds the buttons, enables the avatar
        /// and coin, and restarts the overlay fade from zero at the faster rate.
        /// </summary>
        public override void TransitionCompleted()
        {
            AddPulseButton(PulseButton.Button.Main_Menu, new Vector2(1080, 410));
            AddPulseButton(PulseButton.Button.Restart_Button, new Vector2(1080, 510));
            buttonContinue = AddPulseButton(PulseButton.Button.Continue, new Vector2(1080, 610));
            displayCoins = true;
            alphaIncrease = 0.7f;
            alpha = 0.0f;
        }

        /// <summary>
        /// Undoes TransitionCompleted, so the buttons and 3D parts stay absent until the next
        /// transition completes.
        /// </summary>
        public override void OnLeave()
        {
            RemovePulseButtons();
            displayCoins = false;
            base.OnLeave();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {

            spriteBatch.Draw(texOverlay, overlayRect,
                new Color(0, 0, 0, alpha));

            if (DisplayAsPauseMenu)
            {
                spriteBatch.Draw(texPause,
                    new Vector2((1280 / 2) - texPause.Width / 2, 40),
                Color.White);
            }
            spriteBatch.Draw(texBG,
            new Vector2(0, 72),
            Color.White);
            TextDrawer.DrawText(spriteBatch, titleFont,
                players[scoreOrder[0]].Name,
                new Rectangle(165, 72, 225, 65),
                Lutas.GUI.TextHorizontalAlignment.Right, Lutas.GUI.TextVerticalAlignment.Center,
                Color.Black);
            scoreText.Draw(spriteBatch, scoreManagers[players[scoreOrder[0]].PlayerNo].GetActiveTotalScore(),
                new Rectangle(190, 485, 175, 55),
                ScoreText.Alignment.Right,
                Color.White
                );


            // Runner-up boxes are stacked so that the last one always lands at y 565. Example:
            // with 3 players startY is 365, so places 2 and 3 sit at 465 and 565. With 4 players
            // startY is 265, giving rows at 365, 465 and 565.
            float startY = 365 + (3 - scoreOrder.Count) * medalYDifference * 2.5f;
            // The loop starts at 1 because the winner is drawn above. texRank[i] is the label for
            // place i+1, so there can be at most four players.
            for (int i = 1; i < scoreOrder.Count; i++)
            {
                float posX = 425;
                float posY = startY + (i * medalYDifference * 2.5f);
                spriteBatch.Draw(texRankBG,
                    new Vector2(posX, posY),
                    Color.White);
                spriteBatch.Draw(texRank[i],
                    new Vector2(posX + 20, posY - 20),
                    Color.White);
                TextDrawer.DrawText(spriteBatch, font, players[scoreOrder[i]].Name,
                    new Rectangle((int)posX, (int)posY + 30, 180, 24),
                    TextHorizontalAlignment.Center, TextVerticalAlignment.Center,
                    Color.Black);
                scoreText.Draw(spriteBatch, scoreManagers[players[scoreOrder[i]].PlayerNo].GetActiveTotalScore(),
                    new Rectangle((int)posX, (int)posY + 50, 180, 24),
                    ScoreText.Alignment.Right,
                    Color.White, 0.5f
                    );
            }

            int ButtonX = 815;
            // Draw the buttons
            spriteBatch.Draw(texButtonBG,
                new Vector2(ButtonX, 363),
                Color.White);
            spriteBatch.Draw(texMainMenu,
                new Vector2(ButtonX + 15, 383),
                Color.White);

            spriteBatch.Draw(texButtonBG,
                new Vector2(ButtonX, 463),
                Color.White);
            spriteBatch.Draw(texRestartLevel,
                new Vector2(ButtonX + 18, 483),
                Color.White);

            spriteBatch.Draw(texButtonBG,
                new Vector2(ButtonX, 563),
                Color.White);
            // The bottom button reads Continue in pause mode and Next Level otherwise.
            spriteBatch.Draw(DisplayAsPauseMenu ? texContinue : texNextLevel,
                new Vector2(ButtonX + 15, 583),
                Color.White);

            // The sprite batch is ended so that the 3D avatar and coin draw with the device states
            // set below rather than with those SpriteBatch set.
            spriteBatch.End();

            // Draw a 3d avatar here:
            Manager.Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            Manager.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            Manager.Game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            if (displayCoins)
            {
                players[scoreOrder[0]].Avatar.DrawAvatar(avatarCamera, 120);
            }
            // The unlocked medal coin appears only on the results view, not on the pause menu.
            if (displayCoins && !DisplayAsPauseMenu)
            {
                switch (unlockedCoin)
                {
                    case SpinCoin.CoinType.None:
                        break;
                    case SpinCoin.CoinType.Bronze:
                        spinCoinBronze.Draw(gameTime);
                        break;
                    case SpinCoin.CoinType.Silver:
                        spinCoinSilver.Draw(gameTime);
                        break;
                    case SpinCoin.CoinType.Gold:
                        spinCoinGold.Draw(gameTime);
                        break;
                }
            }

            // The batch is begun again so the medal label and base.Draw can draw through it.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            if (displayCoins && !DisplayAsPauseMenu)
            {
                switch (unlockedCoin)
                {
                    case SpinCoin.CoinType.Bronze:
                        spriteBatch.Draw(texCoinRank[0],
                            new Vector2(940, 155),
                            Color.White);
                        break;
                    case SpinCoin.CoinType.Silver:
                        spriteBatch.Draw(texCoinRank[1],
                            new Vector2(940, 155),
                            Color.White);
                        break;
                    case SpinCoin.CoinType.Gold:
                        spriteBatch.Draw(texCoinRank[2],
                            new Vector2(950, 155),
                            Color.White);
                        break;
                }
            }
            base.Draw(spriteBatch);
        }
    }
}
