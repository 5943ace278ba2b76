/*
 * Level-select screen that shows a 4-column grid of tiles drawn from the tournament's teams, with
 * a cursor moving over a 4x4 range. A side panel shows the hovered level's name and medal
 * thresholds. When the cursor moves, the panel accelerates off to the right, then slides back in
 * carrying the new level's data. Confirm locks the selection, stores the level index under "Level"
 * in the manager's data and moves to "SelectPlayers". OnResume adds three spinning coin components
 * to the game and OnLeave removes them, so the two calls must pair up. Update reads GameLevels, so
 * GameLevels.LoadLevels must run first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Lutas.GUI;
using Lutas;
using Microsoft.Xna.Framework.Input;
using Tournament;

namespace PenaltyShootout.Menu
{
    public class SelectLevel2 : Screen
    {
        /// <summary>
        /// Tile size; LoadContent spaces tiles by 112 and 80, which equal width + spacingX and
        /// height + spacingY.
        /// </summary>
        private const int width = 96;
        private const int height = 64;
        private const int spacingX = 16;
        private const int spacingY = 16;
        private const int numX = 4;

        /// <summary>
        /// Screen position of the top-left tile.
        /// </summary>
        private const int startX = 217;
        private const int startY = 265;
        private SpriteFont font;
        private Tournament.Tournament tournament;
        private Game game;
        private Texture2D[] texOutline = new Texture2D[2];
        private Texture2D[] texTeamPanel = new Texture2D[2];
        private Texture2D background;
        private Rectangle[] teamPanelLocation = new Rectangle[2];
        private SpinCoin spinCoinBronze;
        private SpinCoin spinCoinSilver;
        private SpinCoin spinCoinGold;
        ScoreText text;
        Texture2D texTitle;
        Texture2D texLevelInfoBg;

        /// <summary>
        /// The sign encodes the panel's state: negative means sliding in, positive means sliding
        /// out, zero means at rest. Units are pixels per millisecond.
        /// </summary>
        float levelInfoVelocity;
        Vector2 levelInfoPosition;
        /// <summary>
        /// Only X is animated, so the panel keeps the off-screen Y of 265.
        /// </summary>
        readonly Vector2 levelInfoDest = new Vector2(650, 215);
        readonly Vector2 levelInfoOffscreen = new Vector2(1580, 265);
        
        private struct TeamSelection
        {
            public Rectangle location;
            public Team team;
            public bool selected;
        }

        /// <summary>
        /// Selected is -1 until Confirm locks a choice. Hover returns the locked index, or cursorY
        /// * 4 + cursorX otherwise; for example cursor (2, 1) gives 6.
        /// </summary>
        private struct TeamSelect
        {
            public int Hover { get { return Selected != -1 ? Selected : cursorY * numX + cursorX; } }
            public int Selected { get; set; }
            public int cursorX;
            public int cursorY;

            public void SelectAtCursor()
            {
                Selected = cursorY * numX + cursorX;
            }
        }

        /// <summary>
        /// A default struct has a null Name, which Update uses to detect "not loaded yet". The
        /// panel draws displayedData, which takes the value of nextDataToDisplay only while sliding
        /// in.
        /// </summary>
        LevelData displayedData;

        LevelData nextDataToDisplay;

        /// <summary>
        /// The back button is handled by default only while no level is locked.
        /// </summary>
        public override bool AcceptDefaultBackButton
        {
            get
            {
                return levelSelect.Selected == -1;
            }
        }

        TeamSelect levelSelect;

        List<TeamSelection> lstTeams = new List<TeamSelection>();
        public SelectLevel2(Game game, Tournament.Tournament tournament)
            :
            base("SelectLevel")
        {
            this.game = game;
            this.tournament = tournament;
            // Starts unselected, with the panel off screen and negative velocity, so it slides in
            // on the first updates.
            levelSelect = new TeamSelect() { Selected = -1 };
            levelInfoPosition = levelInfoOffscreen;
            levelInfoVelocity = -0.10f;
        }

        /// <summary>
        /// Builds one tile per team in row-major order, four per row. For example the sixth team
        /// (index 5) is at x=1, y=1, so (329, 345). Draw indexes lstTeams by Hover, which can reach
        /// 15, so it relies on at least 16 teams.
        /// </summary>
        public override void LoadContent(ContentManager content)
        {
            int x = 0;
            int y = 0;
            text = new ScoreText(game, false);
            text.LoadAllContent();
            background = content.Load<Texture2D>("Menu\\SelectTeam\\TeamSelectBox");
            foreach (Team t in tournament.GetTeams())
            {
                lstTeams.Add(new TeamSelection()
                {
                    team = t,
                    location = new Rectangle(x * 112 + startX, y * 80 + startY, width, height),
                    selected = false
                });
                x++;
                if (x > 3)
                {
                    x = 0;
                    y++;
                }
            }

            font = content.Load<SpriteFont>("Title");

            texOutline[0] = content.Load<Texture2D>("Menu\\SelectTeam\\TeamSelectHighlightBox1");
            texOutline[1] = content.Load<Texture2D>("Menu\\SelectTeam\\TeamSelectHighlightBox2");

            texTeamPanel[0] = content.Load<Texture2D>("Menu\\SelectTeam\\Team1Panel");
            texTeamPanel[1] = content.Load<Texture2D>("Menu\\SelectTeam\\Team2Panel");

            teamPanelLocation[0] = new Rectangle(280, 130, texTeamPanel[0].Width, texTeamPanel[0].Height);
            teamPanelLocation[1] = new Rectangle(690, 130, texTeamPanel[1].Width, texTeamPanel[1].Height);

            texTitle = content.Load<Texture2D>("Menu\\SelectTeam\\TeamSelect");
            texLevelInfoBg = content.Load<Texture2D>("Menu\\Scoring\\ScoreScreenBG");
            base.LoadContent(content);
        }

        /// <summary>
        /// Each resume clears the locked choice, restarts the slide-in and creates fresh coins,
        /// added hidden.
        /// </summary>
        public override void OnResume()
        {
            levelSelect.Selected = -1;
            levelInfoPosition = levelInfoOffscreen;
            levelInfoVelocity = -0.10f;
            game.Components.Add(spinCoinBronze = new SpinCoin(game, SpinCoin.CoinType.Bronze) { Rotation = 0.5f, Position = new Vector2(900, 500), Scale = 150 });
            game.Components.Add(spinCoinSilver = new SpinCoin(game, SpinCoin.CoinType.Silver) { Rotation = 1.0f, Position = new Vector2(900, 500), Scale = 150 });
            game.Components.Add(spinCoinGold = new SpinCoin(game, SpinCoin.CoinType.Gold) { Rotation = 1.5f, Position = new Vector2(900, 500), Scale = 150 });

            spinCoinBronze.Visible = false;
            spinCoinSilver.Visible = false;
            spinCoinGold.Visible = false;
            base.OnResume();
        }

        public override void OnLeave()
        {
            game.Components.Remove(spinCoinBronze);
            game.Components.Remove(spinCoinSilver);
            game.Components.Remove(spinCoinGold);
            base.OnLeave();
        }

        /// <summary>
        /// Returns 0 while nothing is locked and -1 after Confirm; Update moves the cursor only
        /// when this is not -1.
        /// </summary>
        private int CurrentSelection()
        {
            if (levelSelect.Selected == -1)
                return 0;
            return -1;
        }


        public override void Update(GameTime gameTime)
        {
            // Levels are looked up lazily on the first update rather than in the constructor.
            if (displayedData.Name == null)
            {
                displayedData = GameLevels.GetLevel(0);
            }
            if (nextDataToDisplay.Name == null)
            {
                nextDataToDisplay = displayedData;
            }

            // After a level is locked, Confirm only moves on again without changing the stored
            // index.
            if (DefaultInput.ButtonPressed(SimpleInput.KeyAction.Confirm) && levelSelect.Selected != -1)
            {
                SoundManager.instance.PlaySound("MenuConfirm");
                Manager.MoveTo("SelectPlayers");
            }
            else
            {
                int cur = CurrentSelection();
                if (cur != -1)
                {
                    // Saves the old cursor so one sound and one slide-out play per frame of
                    // movement. Each axis is clamped to 0 to 3.
                    int oldX = levelSelect.cursorX, oldY = levelSelect.cursorY;
                    if (DefaultInput.ButtonPressed(SimpleInput.KeyAction.MoveLeft) && levelSelect.cursorX > 0)
                    {
                        levelSelect.cursorX--;
                        nextDataToDisplay = GameLevels.GetLevel(levelSelect.Hover);
                    }
                    if (DefaultInput.ButtonPressed(SimpleInput.KeyAction.MoveRight) && levelSelect.cursorX < 3)
                    {
                        levelSelect.cursorX++;
                        nextDataToDisplay = GameLevels.GetLevel(levelSelect.Hover);
                    }
                    if (DefaultInput.ButtonPressed(SimpleInput.KeyAction.MoveUp) && levelSelect.cursorY > 0)
                    {
                        levelSelect.cursorY--;
                        nextDataToDisplay = GameLevels.GetLevel(levelSelect.Hover);
                    }
                    if (DefaultInput.ButtonPressed(SimpleInput.KeyAction.MoveDown) && levelSelect.cursorY < 3)
                    {
                        levelSelect.cursorY++;
                        nextDataToDisplay = GameLevels.GetLevel(levelSelect.Hover);
                    }

                    if (oldX != levelSelect.cursorX || oldY != levelSelect.cursorY)
                    {
                        SoundManager.instance.PlaySound("MenuSwoosh");
                        // Starts the slide-out; the new data appears only when the panel comes
                        // back in.
                        levelInfoVelocity = 0.1f;
                    }

                    if (DefaultInput.ButtonPressed(SimpleInput.KeyAction.Confirm))
                    {
                        SoundManager.instance.PlaySound("MenuConfirm");
                        levelSelect.SelectAtCursor();
                        // Stored before the screen change so the next screen can read it; the
                        // value is a zero-based GameLevels index.
                        Manager.AddData<int>("Level", levelSelect.Hover);
                        Manager.MoveTo("SelectPlayers");
                    }
                }
            }

            // Sliding in speeds up each frame: v -= dt * 0.008, then x += v * dt. At dt = 16 ms, v
            // goes from -0.1 to -0.228 and X drops by about 3.6 px. The panel snaps to X 650 and
            // stops.
            if (levelInfoVelocity < 0)
            {
                float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                levelInfoVelocity -= delta * 0.008f;
                levelInfoPosition.X += levelInfoVelocity * delta;
                displayedData = nextDataToDisplay;
                if (levelInfoPosition.X < levelInfoDest.X)
                {
                    levelInfoVelocity = 0;
                    levelInfoPosition.X = levelInfoDest.X;
                    
                }
            }
            else if (levelInfoVelocity > 0)
            {
                // Sliding out also speeds up. At X 1580 the velocity is reset to -0.1, so the next
                // frame starts the slide back in.
                float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                levelInfoVelocity += delta * 0.008f;
                levelInfoPosition.X += levelInfoVelocity * delta;
                if (levelInfoPosition.X > levelInfoOffscreen.X)
                {
                    levelInfoVelocity = -0.1f;
                    levelInfoPosition.X = levelInfoOffscreen.X;
                    
                }
            }

            // Only the gold coin follows the panel, 250 px right and 350 px down from its corner.
            spinCoinGold.Position = new Vector2(250, 350) + levelInfoPosition;
            
            base.Update(gameTime);
        }

        /// <summary>
        /// Expects the caller to have begun the batch. It ends and restarts the batch twice and
        /// leaves one open for the caller to end.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, new Vector2(184, 228), Color.White);
            spriteBatch.Draw(texTitle, new Vector2(480, 50), Color.White);

            spriteBatch.Draw(texTeamPanel[0], teamPanelLocation[0], Color.White);
            // The top panel shows the name of the team in the hovered tile.
            TextDrawer.DrawShadowedText(spriteBatch, font, lstTeams[levelSelect.Hover].team.Name, teamPanelLocation[0], TextHorizontalAlignment.Central, TextVerticalAlignment.Centre, Color.White, Game1.TextShadowDistance, Game1.TextShadowColour);

            spriteBatch.End();
            
            spriteBatch.Begin();


            lstTeams.ForEach(i => spriteBatch.Draw(i.team.LogoTexture, i.location, Color.White));

            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            // The outline sits 4 px above and left of the hovered tile. It is white while browsing
            // and crimson once locked.
            Vector2 outlinePosition = new Vector2(
                lstTeams[levelSelect.Hover].location.Left - 4,
                lstTeams[levelSelect.Hover].location.Top - 4);

            spriteBatch.Draw(texOutline[0], outlinePosition, levelSelect.Selected == -1 ? Color.White : Color.Crimson);

            // The info background is drawn as 600x600 at 85% opacity; the text rows below are
            // positioned relative to the panel's corner.
            spriteBatch.Draw(texLevelInfoBg, new Rectangle((int)levelInfoPosition.X, (int)levelInfoPosition.Y, 600, 600), new Color(1,1,1,0.85f));

            spriteBatch.DrawString(font, displayedData.Name, new Vector2(50, 30) + levelInfoPosition, Color.White);

            spriteBatch.DrawString(font, "Gold", new Vector2(50, 100) + levelInfoPosition, Color.White);
            text.Draw(spriteBatch, displayedData.GoldValue, new Rectangle(120 + (int)levelInfoPosition.X, 100 + (int)levelInfoPosition.Y, 300, 80), ScoreText.Alignment.Right, Color.White, 0.5f, false);

            spriteBatch.DrawString(font, "Silver", new Vector2(50, 140) + levelInfoPosition, Color.White);
            text.Draw(spriteBatch, displayedData.SilverValue, new Rectangle(120 + (int)levelInfoPosition.X, 140 + (int)levelInfoPosition.Y, 300, 80), ScoreText.Alignment.Right, Color.White, 0.5f, false);

            spriteBatch.DrawString(font, "Bronze", new Vector2(50, 180) + levelInfoPosition, Color.White);
            text.Draw(spriteBatch, displayedData.BronzeValue, new Rectangle(120 + (int)levelInfoPosition.X, 180+ (int)levelInfoPosition.Y, 300, 80), ScoreText.Alignment.Right, Color.White, 0.5f, false);

            spriteBatch.DrawString(font, "Top Score", new Vector2(50, 240) + levelInfoPosition, Color.White);
            text.Draw(spriteBatch, 500, new Rectangle(120 + (int)levelInfoPosition.X, 220 + (int)levelInfoPosition.Y, 300, 80), ScoreText.Alignment.Right, Color.White);
            base.Draw(spriteBatch);
        }
    }
}
