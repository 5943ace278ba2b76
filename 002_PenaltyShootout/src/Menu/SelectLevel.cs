using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Lutas;
using Lutas.GUI;
using KeyAction = Lutas.SimpleInput.KeyAction;
using NoAllocString = Lutas.Helpers.NoAllocString;

namespace PenaltyShootout.Menu
{
    /// <summary>
    /// This class is used to select the level the player is playing on
    /// </summary>
    public class SelectLevel : Screen
    {
        /// <summary>
        /// Start position for the medals
        /// </summary>
        const int medalStartPosition = 150;

        /// <summary>
        /// Offset for the medals
        /// </summary>
        const int medalYDifference = 40;

        /// <summary>
        /// The total number of levels.
        /// </summary>
        const int NumLevels = 16;

        /// <summary>
        /// The number of levels to display per screen
        /// </summary>
        const int NumLevelsPerScreen = 4;

        /// <summary>
        /// The total number of tiers to display levels in.
        /// </summary>
        const int NumTiers = 4;

        /// <summary>
        /// The number of controllers
        /// </summary>
        const int NumControllers = 4;

        /// <summary>
        /// The number of medals unlocked.
        /// </summary>
        int totalMedals;

        /// <summary>
        /// Determines the medals required to unlock
        /// levels.
        /// </summary>
        readonly int[] medalUnlocks = new int[] { 0, 7, 16, 25 };

        /// <summary>
        /// Determines the tiers unlocked.
        /// </summary>
        bool[] tierUnlocked = new bool[NumTiers];

        /// <summary>
        /// The top of the panel containing the level selection.
        /// </summary>
        const float PanelTop = 160f;

        /// <summary>
        /// The left pixel of the item lists.
        /// </summary>
        const float ItemLeft = 230f;

        /// <summary>
        /// The height of the panel for the white background.
        /// </summary>
        const float PanelHeight = 408f;

        /// <summary>
        /// The left offset for the display of the item information.
        /// </summary>
        const float InformationLeft = 710f;

        /// <summary>
        /// Items in the level selection.
        /// </summary>
        Item[] items = new Item[NumLevels];

        /// <summary>
        /// The offset for the continue button.
        /// </summary>
        readonly Vector2 ButtonContinueOffset = new Vector2(1105f, 625f);

        /// <summary>
        /// The offset for the back button.
        /// </summary>
        readonly Vector2 ButtonBackOffset = new Vector2(215f, 625f);

        /// <summary>
        /// The offset for the purchase button.
        /// </summary>
        readonly Vector2 ButtonPurchaseOffset = new Vector2(530f, 350f);

        /// <summary>
        /// The offset for the start button.
        /// </summary>
        readonly Vector2 ButtonStartOffset = new Vector2(235f, 55f);

        /// <summary>
        /// The offset for the cancel button.
        /// </summary>
        readonly Vector2 ButtonCancelOffset = new Vector2(400f, 70f);

        /// <summary>
        /// Colour of the score text.
        /// </summary>
        Color scoreColour = Color.White;

        /// <summary>
        /// Colour of the item text.
        /// </summary>
        Color textColour = Color.Black;

        /// <summary>
        /// Font used to display team names.
        /// </summary>
        SpriteFont teamNameFont;

        /// <summary>
        /// Font used to display items.
        /// </summary>
        SpriteFont descriptionFont;

        /// <summary>
        /// Game reference for new objects
        /// </summary>
        Game game;

        /// <summary>
        /// Borders and background for this screen.
        /// </summary>
        Texture2D texBG, texTitle, texItem, texTier, texInformation, texItemSelected, texItemLink, texControllerArrows,
            texBall, texRank, texRankBG, texTopScore, texTopScoreBG, texMedalsBox, texUpgrade;

        /// <summary>
        /// Offset for the medals.
        /// </summary>
        Rectangle rectMedalsBox, rectMedalsText;

        /// <summary>
        /// Blurred texture for the logos.
        /// </summary>
        Texture2D blurBG;

        /// <summary>
        /// Pulsing arrow for tiers.
        /// </summary>
        Pulse pulseArrow;

        /// <summary>
        /// Score drawer for levels.
        /// </summary>
        ScoreText scoreText;

        /// <summary>
        /// Numbers for tiers.
        /// </summary>
        ScoreText tierText;

        /// <summary>
        /// Left control image.
        /// </summary>
        Texture2D controlLeft;

        /// <summary>
        /// Right control image.
        /// </summary>
        Texture2D controlRight;

        /// <summary>
        /// Texture displayed thar indicates that level information should proceed to the next screen.
        /// </summary>
        Texture2D texContinue;

        /// <summary>
        /// Texture displayed that indicates that the level information should return to the main menu.
        /// </summary>
        Texture2D texBack;

        /// <summary>
        /// Button to indicate that the level has been selected and the player
        /// is ready to proceed to the next screen.
        /// </summary>
        PulseButton buttonContinue;

        /// <summary>
        /// Button to indicate that the level information should return to the main menu.
        /// </summary>
        PulseButton buttonBack;

        /// <summary>
        /// This button directs the user to purchase the game.
        /// </summary>
        PulseButton buttonPurchase;

        /// <summary>
        /// Indicates if purchase information should be shown.
        /// </summary>
        bool showPurchase;

        #region Medals
        /// <summary>
        /// Animated commemorative bronze coin.
        /// </summary>
        SpinCoin spinCoinBronze;

        /// <summary>
        /// Animated commemorative silver coin.
        /// </summary>
        SpinCoin spinCoinSilver;

        /// <summary>
        /// Animated commemorative gold coin.
        /// </summary>
        SpinCoin spinCoinGold;

        /// <summary>
        /// The number of medals the player has currently.
        /// </summary>
        NoAllocString medalCount;

        /// <summary>
        /// The drawn text of the number of medals until the next tier.
        /// </summary>
        string medalText;

        /// <summary>
        /// The plural text of the number of medals until the next tier.
        /// </summary>
        string medalsText;
        #endregion

        /// <summary>
        /// The currently selected level.
        /// </summary>
        private int SelectedLevel
        {
            get { return tier * NumLevelsPerScreen + selected; }
        }

        /// <summary>
        /// Returns true to allow back to be pressed in screen manager.
        /// </summary>
        public override bool AcceptDefaultBackButton { get { return !game.Components.OfType<GameMessageBox>().Any(); } }

        /// <summary>
        /// Describes a level item in the selection display.
        /// </summary>
        class Item
        {
            /// <summary>
            /// The destination space for the item animation.
            /// </summary>
            public Vector2 Destination;

            /// <summary>
            /// The item's current position.
            /// </summary>
            public Vector2 Position;

            /// <summary>
            /// Creates a new level item.
            /// </summary>
            public Item(Vector2 pos, Vector2 dest)
            {
                Position = pos;
                Destination = dest;
            }

            /// <summary>
            /// Updates the levels position.
            /// </summary>
            public void Update(float elapsedSeconds)
            {
                Position.X += (Destination.X - Position.X) * 4f * elapsedSeconds;
                Position.Y += (Destination.Y - Position.Y) * 4f * elapsedSeconds;
            }
        }

        /// <summary>
        /// Describes a level to be displayed.
        /// </summary>
        struct LevelInfo
        {
            /// <summary>
            /// True if the level can be selected and played.
            /// </summary>
            public bool Enabled;

            /// <summary>
            /// The level definition.
            /// </summary>
            public LevelData Level;

            /// <summary>
            /// The description of the level.
            /// </summary>
            public string Description;

            /// <summary>
            /// The icon used for the team.
            /// </summary>
            public Texture2D Image;
        }

        /// <summary>
        /// Array of levels to display.
        /// </summary>
        private LevelInfo[] levels;

        /// <summary>
        /// Currently highlighted description and icon.
        /// </summary>
        private int selected;

        /// <summary>
        /// The current tier of levels to display.
        /// </summary>
        private int tier;
        private Item infoPanel;

        bool startedAsUnpurchased;

        // GameTime storage. DO NOT ALLOCATE THIS!
        GameTime gameTime = new GameTime();

        public SelectLevel(Game game)
            : base("SelectLevel")
        {
            this.game = game;
        }

        /// <summary>
        /// Loads content for the menu
        /// </summary>
        /// <param name="content">Content manager to use.</param>
        public override void LoadContent(ContentManager content)
        {

            teamNameFont = content.Load<SpriteFont>("Title");
            descriptionFont = content.Load<SpriteFont>("mainFont");
            texBG = content.Load<Texture2D>("menu\\bg");
            texTitle = content.Load<Texture2D>("menu\\text\\selectlevel");

            //Load the menu pieces.
            texItem = content.Load<Texture2D>("menu\\itemselection");
            texTier = content.Load<Texture2D>("menu\\text\\tier");
            controlLeft = content.Load<Texture2D>("menu\\controlLeft");
            controlRight = content.Load<Texture2D>("menu\\controlRight");
            texItemSelected = content.Load<Texture2D>("menu\\itemselected");
            texInformation = content.Load<Texture2D>("menu\\iteminformation");
            texItemLink = content.Load<Texture2D>("menu\\itemlink");

            //Load common elements.
            texMedalsBox = content.Load<Texture2D>("menu\\scoring\\AFG_MedalsSmallBox");
            rectMedalsBox = new Rectangle(640 - texMedalsBox.Width / 2+15, 360 - texMedalsBox.Height / 2, texMedalsBox.Width,
                texMedalsBox.Height);
            texBack = content.Load<Texture2D>("menu\\text\\back");
            texContinue = content.Load<Texture2D>("menu\\text\\continue");
            texRank = content.Load<Texture2D>("menu\\text\\ranks");
            texRankBG = content.Load<Texture2D>("menu\\rankbox");
            texTopScore = content.Load<Texture2D>("menu\\text\\topscore");
            texTopScoreBG = content.Load<Texture2D>("menu\\topscorebox");
            texControllerArrows = content.Load<Texture2D>("Menu\\SelectTeam\\TierIconArrows");
            texBall = content.Load<Texture2D>("Menu\\BallSmall");
            blurBG = content.Load<Texture2D>("Menu\\blurbg");
            buttonContinue = AddPulseButton(PulseButton.Button.NextScreen, ButtonContinueOffset);
            buttonBack = AddPulseButton(PulseButton.Button.BackScreen, ButtonBackOffset);
            buttonPurchase = AddPulseButton(PulseButton.Button.Purchase, ButtonPurchaseOffset);


            //Create the left offset for the medals.
            rectMedalsText = new Rectangle(rectMedalsBox.X + 55, rectMedalsBox.Y + 210, 190, 70);

            medalText = TextDrawer.ChopWords(descriptionFont, rectMedalsText, "more medal to unlock this tier");
            medalsText = TextDrawer.ChopWords(descriptionFont, rectMedalsText, "medals to\nunlock this tier");


            //Load information about the levels.
            texUpgrade = content.Load<Texture2D>("Menu\\MessageBox\\UpgradeTitleText");
            levels = new LevelInfo[NumLevels];
            for (int Iter = 0; Iter != NumLevels; Iter++)
            {
                LevelData level = GameLevels.GetLevel(Iter);

                levels[Iter] = new LevelInfo()
                {
                    Enabled = true,
                    Level = level,
                    Description = TextDrawer.ChopWords(descriptionFont, new
                    Rectangle(0, 0, 225, 200), level.Description),
                    Image = content.Load<Texture2D>("Logos\\TeamLogo_" + level.Image.Replace(" ", ""))
                };
            }

            //Construct the item information panel.
            infoPanel = new Item(new Vector2(4000, PanelTop), new Vector2(InformationLeft, PanelTop));

            //Construct the medals to display.
            spinCoinBronze = new SpinCoin(game, SpinCoin.CoinType.Bronze);
            spinCoinSilver = new SpinCoin(game, SpinCoin.CoinType.Silver);
            spinCoinGold = new SpinCoin(game, SpinCoin.CoinType.Gold);

            spinCoinBronze.Initialize();
            spinCoinSilver.Initialize();
            spinCoinGold.Initialize();
            spinCoinBronze.LoadAllContent();
            spinCoinSilver.LoadAllContent();
            spinCoinGold.LoadAllContent();
            spinCoinBronze.Rotation = 0;
            spinCoinSilver.Rotation = MathHelper.Pi + 1f;
            spinCoinGold.Rotation = MathHelper.Pi + 2f;
            spinCoinBronze.Scale = 40;
            spinCoinSilver.Scale = 40;
            spinCoinGold.Scale = 40;

            pulseArrow = new Pulse(1.0f);
            pulseArrow.AddAction(Pulse.ActionType.Scale, 300f, 1f);
            pulseArrow.AddAction(Pulse.ActionType.Scale, 300f, 1.1f);
            pulseArrow.AddAction(Pulse.ActionType.Wait, 1f, 1.0f);

            //Initialisation of the text
            scoreText = new ScoreText(game, true);
            tierText = new ScoreText(game, false);

            scoreText.LoadAllContent();
            scoreText.CharacterSpacing = 24;

            tierText.LoadAllContent();
            medalCount = new NoAllocString();
            base.LoadContent(content);

        }

        /// <summary>
        /// Resets the level selection.
        /// </summary>
        public override void OnResume()
        {
            startedAsUnpurchased = Guide.IsTrialMode;

            //Construct the items to be displayed in the selection.
            for (int index = 0; index != NumLevelsPerScreen; index++)
                items[index] = new Item(new Vector2(-4000 * index, PanelTop + index * (PanelHeight / NumLevelsPerScreen)),
                    new Vector2(ItemLeft, PanelTop + index * (PanelHeight / NumLevelsPerScreen)));

            int row = selected; //Allow the effect to be replayed after we exit
            HighlightLevel(3, false);
            HighlightLevel(2, false);
            HighlightLevel(1, false);
            HighlightLevel(0, false);
            HighlightLevel(row, false);

            CalculateMedals();

            UpdateLevel();
            base.OnResume();
        }

        /// <summary>
        /// Called when the screen is left.
        /// </summary>
        public override void OnLeave()
        {
            base.OnLeave();
        }

        /// <summary>
        /// Finds the next available controller.
        /// </summary>
        /// <param name="current">The current controller.</param>
        /// <returns>The next available controller.</returns>
        private int NextController(int current)
        {
            do
            {
                current++;
                if (current > 15)
                    current = 0;
            }
            while (!InputManager.Input.IsInputAvailable(current));
            return current;
        }

        /// <summary>
        /// Finds the previous available controller.
        /// </summary>
        /// <param name="current">The current controller.</param>
        /// <returns>The previous available controller.</returns>
        private int PrevController(int current)
        {
            do
            {
                current--;
                if (current < 0)
                    current = 15;
            }
            while (!InputManager.Input.IsInputAvailable(current));
            return current;
        }

        /// <summary>
        /// Calculates the medals the player has earned.
        /// </summary>
        void CalculateMedals()
        {
            totalMedals = 0;
            for (int index = 0; index < NumLevels; index++)
            {
                uint score = SaveData.data.levelScores[index];
                if(score >= levels[index].Level.BronzeValue)
                    totalMedals++;
                if (score >= levels[index].Level.SilverValue)
                    totalMedals++;
                if (score >= levels[index].Level.GoldValue)
                    totalMedals++;
            }

            for (int index = 0; index < NumTiers; index++)
                tierUnlocked[index] = totalMedals >= medalUnlocks[index];

            //Lock all the extra levels if the player is in trial mode.
            if (Guide.IsTrialMode)
            {
                tierUnlocked[1] = false;
                tierUnlocked[2] = false;
                tierUnlocked[3] = false;
            }

            medalCount.Set("Total medals: ");
            medalCount.AppendNumber(totalMedals, 0);
            medalCount.Append(" / ");
            medalCount.AppendNumber(NumLevels * 3, 0);
        }

        /// <summary>
        /// Updates the level information after the selection.
        /// </summary>
        /// <param name="newSelection">The new level selection.</param>
        /// <param name="sound">True to play sound on highlight.</param>
        private void HighlightLevel(int newSelection, bool sound)
        {
            if (newSelection < 0 || newSelection >= NumLevelsPerScreen)
                return;
            if(sound)
                SoundManager.instance.PlaySound("MenuSwoosh");
            selected = newSelection;
        }

        /// <summary>
        /// Updates the level intormation.
        /// </summary>
        private void UpdateLevel()
        {
            CalculateMedals();


            //Update the acquired medals.
            float score = (float)SaveData.data.levelScores[SelectedLevel];

            bool achieved = score >= levels[SelectedLevel].Level.BronzeValue;
            spinCoinBronze.Alpha = achieved ? 1.0f : 0.5f;
            spinCoinBronze.Rotate = achieved;

            achieved = score >= levels[SelectedLevel].Level.SilverValue;
            spinCoinSilver.Alpha = achieved ? 1.0f : 0.5f;
            spinCoinSilver.Rotate = achieved;

            achieved = score >= levels[SelectedLevel].Level.GoldValue;
            spinCoinGold.Alpha = achieved ? 1.0f : 0.5f;
            spinCoinGold.Rotate = achieved;

            //Determine which buttons are appropriate.
            buttonContinue.Enabled = tierUnlocked[tier] && (tier == 0 || Guide.IsTrialMode == false);
            int medalsToUnlock = medalUnlocks[tier] - totalMedals;
            showPurchase = medalsToUnlock <= 0 && tier > 0 && Guide.IsTrialMode;
            buttonPurchase.Visible = showPurchase;
        }

        public override void Update(GameTime gameTime)
        {
            //Update all the items that are currently in motion.
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int index = 0; index != NumLevelsPerScreen; index++)
                items[index].Update(seconds);

            //If trial mode ends, we should update the level.
            if (startedAsUnpurchased && !Guide.IsTrialMode)
            {
                startedAsUnpurchased = false;
                UpdateLevel();
            }

            //Update the information panel.
            infoPanel.Update(seconds);

            //Player navigates up and down levels in a tier.
            if (DefaultInput.ButtonPressed(KeyAction.MoveDown))
            {
                HighlightLevel(selected + 1, true);
                UpdateLevel();
            }
            if (DefaultInput.ButtonPressed(KeyAction.MoveUp))
            {
                HighlightLevel(selected - 1, true);
                UpdateLevel();
            }

            //Player switches tiers.
            if (DefaultInput.ButtonPressed(KeyAction.MoveLeft) || DefaultInput.ButtonPressed(KeyAction.BackScreen))
            {
                if (tier > 0)
                {
                    tier--;
                    SoundManager.instance.PlaySound("MenuSwoosh");
                    UpdateLevel();
                }
            }
            if (DefaultInput.ButtonPressed(KeyAction.MoveRight) || DefaultInput.ButtonPressed(KeyAction.NextScreen))
            {
                if (tier < 3)
                {
                    tier++;
                    SoundManager.instance.PlaySound("MenuSwoosh");
                    UpdateLevel();
                }
            }

            int playerIndex;
            if (DefaultInput.ButtonPressed(KeyAction.Purchase, out playerIndex) && showPurchase)
                Helpers.ShowBuyMenu(game, (PlayerIndex) playerIndex, Game1.Input[playerIndex]);

            //Player selects a level.
            if (tierUnlocked[tier])
            {
                for (int index = 0; index < NumControllers; index++)
                {
                    if (Game1.Input[index].ButtonPressed(KeyAction.Select))
                    {
                        SoundManager.instance.PlaySound("MenuConfirm");
                        Manager.AddData("Level", SelectedLevel);
                        Manager.MoveTo("SelectAvatar");
                    }
                }
            }

            //Update the arrow animation.
            float msecs = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            pulseArrow.Update(msecs);

            //Update the memorative coins.
            spinCoinBronze.Position = infoPanel.Position + new Vector2(80, 250);
            spinCoinSilver.Position = infoPanel.Position + new Vector2(80, 210);
            spinCoinGold.Position = infoPanel.Position + new Vector2(80, 170);

            spinCoinBronze.Update(gameTime);
            spinCoinSilver.Update(gameTime);
            spinCoinGold.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Centre the menu and draw it.
        /// </summary>
        /// <param name="spriteBatch">Sprite batch to draw with.</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            Rectangle center = new Rectangle(200, 70, 920, 538);
            spriteBatch.Draw(texBG, center, new Color(1, 1, 1, 0.6f));

            Color inactiveColour = new Color(0.5f, 0.5f, 0.5f, 1);
            Color teamTextColour = new Color(0.8f, 0.8f, 0.8f, 1);
            Color teamTextColourInaccessible = new Color(0.1f, 0.1f, 0.1f, 1);

            TextDrawer.DrawText(spriteBatch, descriptionFont, medalCount.ToString(), new Rectangle(230, 140, 200, 20), TextHorizontalAlignment.Left, TextVerticalAlignment.Middle, Color.White);
            //Draw the levels in the level selection.
            for (int index = 0; index != NumLevelsPerScreen; index++)
            {
                int levelIndex = tier * NumLevelsPerScreen + index;
                if (levels[levelIndex].Enabled)
                {
                    spriteBatch.Draw(texItem, items[index].Position, index == selected ? Color.White : teamTextColourInaccessible);
                    spriteBatch.DrawString(teamNameFont, levels[levelIndex].Level.Name, items[index].Position + new Vector2(115, 10), index == selected ? Color.Black : teamTextColour);
                    spriteBatch.Draw(blurBG, new Rectangle((int)items[index].Position.X - 28, (int)items[index].Position.Y - 20, 178, 178), Color.White);
                    spriteBatch.Draw(levels[levelIndex].Image, new Rectangle((int)items[index].Position.X + 15, (int)items[index].Position.Y + 10, 86, 86), Color.White);
                }
                else spriteBatch.Draw(texItem, items[index].Position, inactiveColour);
            }

            spriteBatch.Draw(texItemSelected, items[selected].Position, Color.Black);
            spriteBatch.Draw(texInformation, infoPanel.Position, levels[SelectedLevel].Enabled ? Color.White : inactiveColour);

            spriteBatch.Draw(texItemLink, items[selected].Position + new Vector2(208 + 216, 0), levels[SelectedLevel].Enabled ? Color.White : inactiveColour);

            //Display the level information.
            TextDrawer.DrawText(spriteBatch, descriptionFont, levels[SelectedLevel].Description, new Rectangle((int)infoPanel.Position.X + 30, (int)infoPanel.Position.Y + 25, 225, 200), TextHorizontalAlignment.Left, TextVerticalAlignment.Top, Color.Black);
            spriteBatch.Draw(levels[SelectedLevel].Image, new Rectangle((int)infoPanel.Position.X + 260, (int)infoPanel.Position.Y - 50, 150, 150), Color.White);

            //Left medal in display box for the ranking coins
            spriteBatch.Draw(texRankBG, infoPanel.Position + new Vector2(30, 130), Color.White);
            spriteBatch.Draw(texRank, infoPanel.Position + new Vector2(50, 110), Color.White);
            scoreText.Draw(spriteBatch, levels[SelectedLevel].Level.GoldValue, new Rectangle(45 + (int)infoPanel.Position.X, medalStartPosition + (int)infoPanel.Position.Y, 280, 80), ScoreText.Alignment.Right, scoreColour, 0.75f);
            scoreText.Draw(spriteBatch, levels[SelectedLevel].Level.SilverValue, new Rectangle(45 + (int)infoPanel.Position.X, 190 + (int)infoPanel.Position.Y, 280, 80), ScoreText.Alignment.Right, scoreColour, 0.75f);
            scoreText.Draw(spriteBatch, levels[SelectedLevel].Level.BronzeValue, new Rectangle(45 + (int)infoPanel.Position.X, 230 + (int)infoPanel.Position.Y, 280, 80), ScoreText.Alignment.Right, scoreColour, 0.75f);

            spriteBatch.Draw(texTopScoreBG, infoPanel.Position + new Vector2(30, 300), Color.White);
            spriteBatch.Draw(texTopScore, infoPanel.Position + new Vector2(50, 300 - 20), Color.White);
            scoreText.Draw(spriteBatch, (int)SaveData.data.levelScores[SelectedLevel], new Rectangle(40 + (int)infoPanel.Position.X, (int)infoPanel.Position.Y + 325, 290, 80), ScoreText.Alignment.Right, scoreColour);

            spriteBatch.End();

            //Set render states for the 3D objects.
            game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            //Draw the memorative coins.
            spinCoinBronze.Draw(gameTime);
            spinCoinSilver.Draw(gameTime);
            spinCoinGold.Draw(gameTime);

            //Set the render states
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            //Draw the purchase option if they're not valid.
            if (showPurchase)
            {
                spriteBatch.Draw(texBG, center, new Color(1, 1, 1, 1));
                spriteBatch.Draw(controlLeft,
                    buttonPurchase.Position + new Vector2(-46, -45), Color.White);
                spriteBatch.Draw(texUpgrade, buttonPurchase.Position + new Vector2(-46, -75), Color.White);

                TextDrawer.DrawText(spriteBatch, descriptionFont, "Buy the full version\nto play these levels!", new
                Rectangle((int)buttonPurchase.Position.X + 12, (int)buttonPurchase.Position.Y - 30, 285, 200), TextHorizontalAlignment.Center, TextVerticalAlignment.Top, Color.Black);
            }

            //The tier is locked.
            else if (!tierUnlocked[tier])
            {
                spriteBatch.Draw(texBG, center, new Color(1, 1, 1, 1));
                spriteBatch.Draw(texMedalsBox, rectMedalsBox, Color.White);

                //Count the number of medals remaining.
                int remaining = medalUnlocks[tier] - totalMedals;
                if (remaining < 0)
                    remaining = 0;

                scoreText.Draw(spriteBatch, remaining, new Rectangle(rectMedalsText.X - 30, rectMedalsText.Y - 12, 44, 64), ScoreText.Alignment.Right, Color.White);
                TextDrawer.DrawText(spriteBatch, descriptionFont, remaining > 1 || remaining == 0 ? medalsText : medalText, rectMedalsText, TextHorizontalAlignment.Center, TextVerticalAlignment.Top, Color.Black);
            }


            //The level selection interface.
            spriteBatch.Draw(texTitle, new Vector2(425, center.Top - 40), Color.White);
            spriteBatch.Draw(texTier, new Vector2(600, 100), Color.White);
            spriteBatch.Draw(texControllerArrows, new Vector2(550, 110) + new Vector2(100, 18), null, Color.White, 0.0f, new Vector2(100, 18), pulseArrow.Value, SpriteEffects.None, 0);
            tierText.Draw(spriteBatch, tier + 1, new Rectangle(668, 103, 64, 64), ScoreText.Alignment.Left, Color.White, 0.8f);

            //The buttons to cancel/continue the selection of the level to play.
            spriteBatch.Draw(controlLeft
                , new Vector2(center.Left - 36
                    , 580), Color.White);
            spriteBatch.Draw(texBack
                , new Vector2(352,
                    580), Color.White);
            spriteBatch.Draw(controlRight, new Vector2(center.Right - controlRight.Width + 36
                + 80 + 8, 580), Color.White);
            spriteBatch.Draw(texContinue, new Vector2(848, 580), Color.White);

            base.Draw(spriteBatch);

        }
    }
}
