/*
 * Runs one level of the penalty shootout as a per-frame state machine. Each turn follows the same
 * path: a player picks a scoring marker, spins an item wheel, aims, runs up and kicks, and the
 * ball's flight ends as a goal or a miss. Update advances the MatchState switch every frame, and
 * NextShot moves the turn to the next player and rebuilds the cube layout, wind and markers for
 * the current shot. The physics collision callback turns ball contacts into ScoreManager entries
 * and ends the shot with ScoredShot. The host calls the public Draw*, Pause and PauseUpdate
 * methods directly.
 */
using PenaltyShootout.Menu;
using Lutas;
using Lutas.GUI;
using Lutas.Transition;
using Lutas.Helpers;
using Lutas.Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Math;
using System.Collections.Generic;
using System.Linq;
using System;
using PenaltyShootout;

namespace PenaltyShootout
{
    /// <summary>
    /// A drawable component whose turn state (shooting, currentShot, State) is shared by the
    /// update, collision and draw methods; State starts at MatchIntro because that is the enum's
    /// first member and the field is never assigned before Update.
    /// </summary>
    public class Match : DrawableGameComponent
    {
        /// <summary>
        /// Together with ScoreBoardHeight, sets the wrapping box that LoadContent passes to
        /// TextDrawer.ChopWords for player names.
        /// </summary>
        private const int ScoreBoardWidth = 256;
        private const int ScoreBoardHeight = 256;

        #region Members
        private ContentManager content;
        private SpriteBatch spriteBatch;

        /// <summary>
        /// 512×256 render target created in LoadContent and disposed in UnloadContent.
        /// </summary>
        private RenderTarget2D matchInfoTexture;

        private Texture2D texGoal;
        private Texture2D texMiss;
        private Texture2D texAnon;

        /// <summary>
        /// Indexed by PlayerNo in Draw2DOverlays, so every enabled player's PlayerNo must lie in
        /// 0..3.
        /// </summary>
        private Texture2D[] texPlayerNumbers = new Texture2D[4];
        private Texture2D levelTexture;
        private SpriteFont scoreboardFont;
        private SpriteFont matchFont;

        private Texture2D texScoreBG;
        /// <summary>
        /// Pulses the wind arrow's size: UpdateGameplayUI flips windScaleDirection whenever the
        /// scale leaves 0.9..1.1, so at 0.0005 per ms a sweep from 0.9 to 1.1 takes about 400 ms.
        /// </summary>
        private float windScale = 1.0f;
        private float windScaleDirection = 0.0005f;

        private BalloonManager balloonManager;

        // Wind HUD Stuff
        private Texture2D texWindHUD;
        private Texture2D texWindArrow;
        private Texture2D texMadJohn;
        /// <summary>
        /// Clamped to the range -π..0; it swings toward -π while the wind's X direction is negative
        /// and toward 0 otherwise, at 0.005 radians per ms.
        /// </summary>
        private float windArrowRotation;
        /// <summary>
        /// Fixed screen position 967,500 with the HUD texture's own size, set in LoadContent; the
        /// arrow and wind-speed text are placed relative to it.
        /// </summary>
        private Rectangle windHUDRect;

        /// <summary>
        /// Collision skins that have already scored during the current shot, so each box pays
        /// BoxHit only once; NextShot clears the list.
        /// </summary>
        private List<CollisionSkin> boxesHit = new List<CollisionSkin>();

        /// <summary>
        /// Index into scoringMarkers, chosen in ChooseShotLocation; the collision callback reads
        /// this marker's multiplier when the ball crosses the goal line.
        /// </summary>
        private int curScoringMarker;

        /// <summary>
        /// Set by the ScoreBonus item and consumed the next time a shot direction is confirmed,
        /// paying 5000 once.
        /// </summary>
        private bool addScoreBonus;

        /// <summary>
        /// Grows by 0.008 per ms in ChooseShotDirection and wraps to 0 above 8 (about once a
        /// second); its integer part selects which direction arrows DrawOverlays shows.
        /// </summary>
        private float markerDistance = 1;
        /// <summary>
        /// Filled with the marker multiplier followed by "x" when the ball enters a scoring marker
        /// while the bubble is hidden.
        /// </summary>
        NoAllocString multiplierBubbleText = new NoAllocString();

        /// <summary>
        /// Explosions spawned when the ball hits an explosive cube; they are updated while the ball
        /// is in flight and removed once wasted or when the next shot starts.
        /// </summary>
        private List<Explosion> lstExplosions = new List<Explosion>();

        private ScoreText scoreText;
        private ScoreText windText;

        /// <summary>
        /// Set by Pause and Unpause; while true the avatar and power meter are not drawn and the
        /// MadJohn heads stop animating.
        /// </summary>
        public bool Paused
        {
            get;
            private set;
        }

        /// <summary>
        /// gui carries the main screens for the intro, the per-shot screen, the item wheel and the
        /// end game, and pauseGUI carries only the pause menu.
        /// </summary>
        private GUIManager gui, pauseGUI;

        private ItemWheel itemWheel;
        private LevelStartScreen levelStartScreen;
        private CurrentShotScreen currentShotScreen;
        private GUIManager gui2;
        private CurrentPlayerScreen currentPlayerScreen;
        /// <summary>
        /// Two instances of the same screen over the same players and scores; the pause one is
        /// flagged DisplayAsPauseMenu and read by PauseUpdate.
        /// </summary>
        private EndGameScreen endGameScreen, pauseGameScreen;
        private BubbleBoard distanceBubble, multiplierBubble, playerName, controllerInput1, controllerInput2;
        /// <summary>
        /// Unit vector opposite the aim direction; the avatar is placed 5 units along it behind the
        /// run-up point and then walks back against it.
        /// </summary>
        private Vector3 avatarWalkingDirection;

        /// <summary>
        /// Each entry packs one head: X and Y are screen position, Z is the current scale, and W is
        /// the scale direction (+1 growing, -1 shrinking).
        /// </summary>
        private List<Vector4> madJohns = new List<Vector4>();

        /// <summary>
        /// Rebuilt from the current shot's data by LoadFromLevel on every NextShot, and null until
        /// the first shot.
        /// </summary>
        private List<ScoringMarker> scoringMarkers;

        private IdleCameraFollow idleCamera;
        private StaticCamera viewLevelCamera;
        public Camera BallCamera;
        private RotateAroundPointCamera afterShotCamera;

        private Model positionMarker;
        private Model positionMarkerArrow;

        /// <summary>
        /// Looping Pulse whose Value scales the pitch position marker during ChooseShotDirection.
        /// </summary>
        private Pulse positionMarkerScale;

        /// <summary>
        /// Recomputed every ChooseShotDirection frame from the ball's position, with the Y
        /// translation forced to a fixed height just above the pitch.
        /// </summary>
        private Matrix positionMarkerWorld;

        private float positionMarkerArrowRotation;
        private Matrix positionMarkerArrowWorld;

        private AnimatedFlag flagLevel;

        private RenderTarget2D renderTarget;
        private PulseButton button;
        /// <summary>
        /// Power meter; UpdatePlayers waits for its Finished flag while State is Idle and then
        /// turns CalculateForce into the kick.
        /// </summary>
        private Shooting shotPower;

        private LightTrail lightTrail;

        private Wind wind;

        private AimShot shotAim;
        private Ball ball;
        /// <summary>
        /// Keyed by PlayerNo, not by the position in players, so lookups always go through
        /// players[shooting].PlayerNo.
        /// </summary>
        private Dictionary<int, ScoreManager> scoreManager;
        private Camera cam;
        /// <summary>
        /// One-based round counter: 0 before the first NextShot and incremented each time the turn
        /// wraps back to the first player; LoadFromLevel is given currentShot - 1.
        /// </summary>
        private int currentShot;
        private Billboard billboard;
        private SimpleInput allControllersInput;
        private LevelData currentLevel;
        private PhysicsSkinManager skinManager;
        /// <summary>
        /// Cube structure rebuilt from the layout texture at the start of every shot and reset
        /// between shots.
        /// </summary>
        public Structure collisionCubes;

        private Color scoreboardColor = Color.White;

        private bool hideAll = false;

        /// <summary>
        /// Setting true hides the power meter; setting false re-runs DeduceShotPowerVisibility,
        /// which can still keep it hidden depending on the current state.
        /// </summary>
        public bool HideAll
        {
            get { return hideAll; }
            set
            {
                hideAll = value;
                if (hideAll)
                {
                    shotPower.Visible = false;
                }
                else
                {
                    DeduceShotPowerVisibility();
                }
            }
        }

        List<bool> lstScore2 = new List<bool>();

        public int LevelNum
        {
            get
            {
                return currentLevel.Index;
            }
        }

        /// <summary>
        /// Reads the Wind object that the constructor builds around the ball's physics body.
        /// </summary>
        public Vector3 WindDirection
        {
            get { return wind.Direction; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Holds only the enabled players; the constructor rewrites each one's Index to its
        /// position here, so players[i].Index equals i.
        /// </summary>
        private List<Player> players = new List<Player>();

        private System.Random rnd = new Random();

        #region Initialisation Functions

        /// <summary>
        /// Copied from the end game screen once it reports a result other than None, just before
        /// State becomes Finished.
        /// </summary>
        public EndGameScreen.Result MatchResult;
        /// <summary>
        /// Becomes true only at the end of Initialize, after LoadContent and the aim controller
        /// have been set up.
        /// </summary>
        bool isReady;

        private int winner = -1;

        public int Winner
        {
            get { return winner; }
        }

        /// <summary>
        /// Keeps only enabled players, points their avatars at the shared camera, places the
        /// opening camera and hooks the ball's collision callback, which Dispose unhooks again.
        /// </summary>
        public Match(Game game, LevelData level, Camera camera, Billboard billboard, Ball ball, List<Player> allPlayers, PhysicsSkinManager physicSkins, SimpleInput allControllersInput)
            : base(game)
        {
            currentLevel = level;
            // A very high draw order makes this component's own Draw run after lower-ordered
            // components in the same pass.
            base.DrawOrder = 100000;
            // -1 marks that no player has had a turn yet; UpdatePlayers, Pause, the collision
            // callback and the avatar draws all return early on it.
            shooting = -1;
            this.allControllersInput = allControllersInput;
            this.billboard = billboard;

            players = new List<Player>();
            // Example: with four players where the second is disabled, the remaining three get
            // Index 0, 1 and 2 in their original order.
            allPlayers.ForEach(
                delegate(Player player)
                {
                    if (player.Enabled)
                    {
                        player.Index = players.Count;
                        player.Avatar.Camera = camera;
                        players.Add(player);
                    }
                }
                );

            this.cam = camera;
            cam.MoveCamera(new Vector3(0.374f, 2.730f, -31.800f), 0.0f, -0.05f);

            afterShotCamera = new RotateAroundPointCamera(new Vector3(0, 1, -30), 30);

            this.ball = ball;

            // The wind acts on the ball's physics body, but its controller is only stepped while
            // the ball is in flight (State Shot).
            wind = new Wind(ball.PhysicsBody);

            skinManager = physicSkins;

            // Dispose removes this handler with a new delegate instance, which works because C#
            // delegate equality compares target and method.
            ball.collision.callbackFn += new CollisionCallbackFn(ballcollision_callbackFn);
        }

        public bool Finished
        {
            get
            {
                return State == MatchState.Finished;
            }
        }

        public bool Ready
        {
            get
            {
                return isReady;
            }
        }

        /// <summary>
        /// Resets the turn counters, builds the marker pulse and registers every child component
        /// and GUI screen before base.Initialize, which in XNA then calls LoadContent.
        /// </summary>
        public override void Initialize()
        {
            currentShot = 0;
            shooting = -1;

            positionMarkerScale = new Pulse(1);
            // The label and loop make the pulse repeat: two linear moves followed by a wait,
            // forever.
            positionMarkerScale.AddLoopLabel();
            positionMarkerScale.AddAction(Pulse.ActionType.LinearMove, 200, 2);
            positionMarkerScale.AddAction(Pulse.ActionType.LinearMove, 200, 1);
            positionMarkerScale.AddAction(Pulse.ActionType.Wait, 100, 1);
            positionMarkerScale.AddLoop();

            Game.Components.Add(BallCamera = new Camera(Game));

            // The bubble boards are projected from world positions through cam; the rectangles set
            // their pixel size.
            Game.Components.Add(distanceBubble = new BubbleBoard(Game, cam, new Rectangle(0, 0, 144, 60)));
            distanceBubble.ForeColour = new Color(0, 0, 0, 255);

            Game.Components.Add(multiplierBubble = new BubbleBoard(Game, cam, new Rectangle(0, 0, 100, 100)));

            Game.Components.Add(playerName = new BubbleBoard(Game, cam, new Rectangle(0, 0, 350, 48)));

            Game.Components.Add(controllerInput1 = new BubbleBoard(Game, cam, new Rectangle(0, 0, 128, 128)));
            Game.Components.Add(controllerInput2 = new BubbleBoard(Game, cam, new Rectangle(0, 0, 128, 128)));
            controllerInput1.BackgroundColour = new Color(0, 0, 0, 0.2f);
            controllerInput2.BackgroundColour = new Color(0, 0, 0, 0.2f);
            Game.Components.Add(scoreText = new ScoreText(Game,false));
            Game.Components.Add(windText = new ScoreText(Game, true));
            windText.CharacterSpacing = 24;

            Game.Components.Add(balloonManager = new BalloonManager(Game));

            idleCamera = new IdleCameraFollow();
            viewLevelCamera = new StaticCamera(new Vector3(0.136f, 40f, 39.95539f), new Vector3(0.0f, 0.0f, -30f));

            int counter = 0;

            // One ScoreManager per enabled player, keyed by PlayerNo; two players with the same
            // PlayerNo would make Dictionary.Add throw ArgumentException.
            scoreManager = new Dictionary<int, ScoreManager>();
            foreach (Player player in players)
            {
                ScoreManager manager;
                Game.Components.Add(manager = new ScoreManager(Game, scoreText, cam, player.Input));
                scoreManager.Add(player.PlayerNo, manager);
                counter++;
            }

            // Update and NextShot switch between the screens added here with gui.MoveTo; the
            // BlankScreen is what "Blank" shows between them.
            Game.Components.Add(gui = new GUIManager(Game, allControllersInput));
            gui.SetTransition(new SlideVerticalTransition(Game, 3f, true));
            gui.Add(new BlankScreen());
            gui.Add(itemWheel = new ItemWheel());
            gui.Add(levelStartScreen = new LevelStartScreen(currentLevel));
            gui.Add(currentShotScreen = new CurrentShotScreen(scoreText, currentLevel.Shots.Length));
            gui.Add(endGameScreen = new EndGameScreen(currentLevel, players, scoreManager));

            Game.Components.Add(pauseGUI = new GUIManager(Game, allControllersInput));
            // Draw order 70 for the pause menu.
            pauseGUI.DrawOrder = 70;
            pauseGUI.SetTransition(new SlideHorizontalTransition(Game, 3f));
            pauseGUI.Add(new BlankScreen());
            // The screen PauseUpdate polls for Continue, Restart or MainMenu.
            pauseGUI.Add(pauseGameScreen = new EndGameScreen(currentLevel, players, scoreManager) { DisplayAsPauseMenu = true });

            Game.Components.Add(gui2 = new GUIManager(Game, allControllersInput));
            gui2.SetTransition(new SlideHorizontalTransition(Game, 3f));
            gui2.Add(new BlankScreen());
            gui2.Add(currentPlayerScreen = new CurrentPlayerScreen());

            base.Initialize();
            // The crowd loop runs for the whole match and is stopped in UnloadContent.
            SoundManager.instance.PlaySound("CrowdLoop");

            // Created after base.Initialize, so LoadContent, which runs inside that call, must not
            // touch shotAim.
            shotAim = new AimShot(ball, new Vector3(-24, 0, -40), new Vector3(24, 10, 50));
            isReady = true;
        }

        /// <summary>
        /// Uses a private ContentManager so content.Unload frees this match's assets only;
        /// per-level assets are found by the level's Image name with spaces removed, e.g. "Red
        /// Team" gives "Pitch_TeamLogo_RedTeam".
        /// </summary>
        protected override void LoadContent()
        {
            content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            texGoal = content.Load<Texture2D>(@"UI\Goal");
            texMiss = content.Load<Texture2D>(@"UI\Miss");
            texAnon = content.Load<Texture2D>(@"UI\Anon");
            texScoreBG = content.Load<Texture2D>(@"menu\scoring\scorebg");

            texPlayerNumbers[0] = content.Load<Texture2D>(@"menu\text\textP1");
            texPlayerNumbers[1] = content.Load<Texture2D>(@"menu\text\textP2");
            texPlayerNumbers[2] = content.Load<Texture2D>(@"menu\text\textP3");
            texPlayerNumbers[3] = content.Load<Texture2D>(@"menu\text\textP4");
            matchInfoTexture = new RenderTarget2D(GraphicsDevice, 512, 256);


            texWindHUD = content.Load<Texture2D>(@"UI\AFGHUDWind");
            texWindArrow = content.Load<Texture2D>(@"UI\AFGHUDArrow");

            // Places the wind HUD at a fixed pixel position with the size of its texture.
            windHUDRect = new Rectangle(967, 500, texWindHUD.Width, texWindHUD.Height);
            texMadJohn = content.Load<Texture2D>(@"UI\maddjohnhead");
            positionMarker = content.Load<Model>(@"Markers\PositionMarkerModel");
            positionMarkerArrow = content.Load<Model>(@"Markers\PositionMarkerArrowModel");

            lightTrail = new LightTrail(Game, new Color(0.3f, 0.3f, 0.8f, 0.2f), 300, new Vector2(1, 1), true);

            // Both marker models are scaled down to a hundredth before use.
            positionMarker.RescaleMesh(0.01f);
            positionMarkerArrow.RescaleMesh(0.01f);

            // Level Loading
            levelTexture = content.Load<Texture2D>(@"PitchLogos\Pitch_TeamLogo_" + currentLevel.Image.Replace(" ", ""));

            flagLevel = new AnimatedFlag(Game);
            flagLevel.Texture = content.Load<Texture2D>(@"Flags\TeamFlag_" + currentLevel.Image.Replace(" ", ""));
            // Turns the flag a quarter of π around Y and places it at a fixed spot, where the
            // intro camera later looks at it.
            flagLevel.World = Matrix.CreateRotationY(-MathHelper.PiOver4) * Matrix.CreateTranslation(new Vector3(-10.5f, 7.143f, 9.02f));
            Game.Components.Add(flagLevel);

            Game.Components.Add(collisionCubes = new Structure(Game, cam));
            // Initialize is called explicitly so the structure is ready before CubeMass and
            // TeamTexture are set; the team texture comes from Game.Content, so content.Unload
            // does not release it.
            collisionCubes.Initialize();
            collisionCubes.CubeMass = 0.001f;
            collisionCubes.TeamTexture = Game.Content.Load<Texture2D>(@"Cube\TeamBlock" + currentLevel.Image.Replace(" ", ""));


            // 256×256 colour target with a 24-bit depth and 8-bit stencil buffer; disposed in
            // UnloadContent.
            renderTarget = new RenderTarget2D(GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            scoreboardFont = content.Load<SpriteFont>("ScoreboardFont");
            matchFont = content.Load<SpriteFont>("Scoring");

            Game.Components.Add(shotPower = new Shooting(Game));
            
            // Sanitises each player's display name: avatar-backed players become "Player N" with N
            // = PlayerNo + 1 (PlayerNo 2 gives "Player 3"), and names the scoreboard font cannot
            // render fall back to "Player 1".
            foreach (Player player in players)
            {
                if (player.Avatar.PlayerID != -1)
                {
                    SignedInGamer gamer = SignedInGamer.SignedInGamers[((PlayerIndex)player.Avatar.PlayerID)];

                    player.Name = "Player " + (player.PlayerNo + 1).ToString();
                }

                // Per-match shot history: ScoredShot appends true and MissedShot appends false.
                player.lstShots = new List<bool>();

                if (scoreboardFont.Contains(player.Name) == false)
                    player.Name = "Player 1";
               
                // SpriteFont.MeasureString throws when a character has no glyph and the font has
                // no default character; the catch turns that into the fallback name.
                try
                {
                    scoreboardFont.MeasureString(player.Name);
                }
                catch
                {
                    player.Name = "Player 1";
                }
                
                // Wraps the name to the 256×256 scoreboard box so it fits where it is shown.
                player.Name =  TextDrawer.ChopWords(scoreboardFont, new Rectangle(0, 50, ScoreBoardWidth, ScoreBoardHeight), player.Name);
                
            }
            // Every in-game HUD starts hidden: drawScoreUI is turned on at the end of the intro
            // and drawWindUI in NextShot.
            HideAll = true;
            shotPower.Enabled = false;
            drawWindUI = false;
            drawScoreUI = false;
            shotPower.Visible = false;

            base.LoadContent();
        }

        /// <summary>
        /// Stops the crowd loop, takes the child components out of the game, then releases this
        /// match's content and its graphics objects.
        /// </summary>
        protected override void UnloadContent()
        {
            SoundManager.instance.StopSound("CrowdLoop");
            Game.Components.Remove(collisionCubes);
            Game.Components.Remove(scoreText);
            Game.Components.Remove(windText);
            Game.Components.Remove(flagLevel);
            Game.Components.Remove(distanceBubble);
            Game.Components.Remove(multiplierBubble);
            Game.Components.Remove(playerName);
            Game.Components.Remove(controllerInput1);
            Game.Components.Remove(controllerInput2);
            Game.Components.Remove(shotPower);
            Game.Components.Remove(BallCamera);
            Game.Components.Remove(gui);
            Game.Components.Remove(gui2);
            Game.Components.Remove(pauseGUI);
            content.Unload();
            spriteBatch.Dispose();
            matchInfoTexture.Dispose();
            renderTarget.Dispose();
            base.UnloadContent();
        }

        /// <summary>
        /// Detaches the match from shared objects: unhooks the ball callback, fades the screen back
        /// up if a fade exists, disposes markers, neutralises the wind, and removes and disposes
        /// the GUIs and score managers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ball.collision.callbackFn -= new CollisionCallbackFn(ballcollision_callbackFn);
            if (fade != null)
            {
                fade.StartFadeUp();
            }

            madJohns.Clear();
            drawWindUI = false;
            drawScoreUI = false;
            lstExplosions.Clear();


            if (scoringMarkers != null)
            {
                scoringMarkers.ForEach(i => i.Dispose());
                scoringMarkers.Clear();
            }
            if (wind != null)
            {
                // The wind is reset to zero and its controller disabled before the reference is
                // dropped, so the ball is no longer pushed after the match.
                wind.Reset(0);
                wind.DisableController();
                wind = null;
            }

            Game.Components.Remove(gui);
            gui.Dispose();
            Game.Components.Remove(gui2);
            gui2.Dispose();
            Game.Components.Remove(pauseGUI);
            pauseGUI.Dispose();
            foreach(ScoreManager manager in scoreManager.Values)
            {
                Game.Components.Remove(manager);
                manager.Dispose();
            }
            // Reset before Clear restores the cubes' state before the structure is emptied.
            collisionCubes.Reset();
            collisionCubes.Clear();
            Game.Components.Remove(collisionCubes);
            Game.Components.Remove(balloonManager);
            Game.Components.Remove(shotPower);
            Game.Components.Remove(flagLevel);
            Game.Components.Remove(scoreText);
            Game.Components.Remove(BallCamera);
            Game.Components.Remove(distanceBubble);
            Game.Components.Remove(multiplierBubble);
            Game.Components.Remove(playerName);
            Game.Components.Remove(controllerInput1);
            Game.Components.Remove(controllerInput2);

            foreach (ScoreManager manager in scoreManager.Values)
            {
                Game.Components.Remove(manager);
            }

            base.Dispose(disposing);
        }

        #endregion

        public Texture2D LevelTexture
        {
            get { return levelTexture; }
        }

        #region Loading Functions
        /// <summary>
        /// Prepares shot shotNumber (zero-based): rebuilds the cube layout from its texture, sets
        /// the wind speed and replaces the scoring markers with one per shot location.
        /// </summary>
        private void LoadFromLevel(int shotNumber)
        {
            ShotData shotData = currentLevel.Shots[shotNumber];

            LoadLevelTexture(shotData.LayoutTexture);

            // The cast truncates, so a WindStrength of 7.9 gives 7 mph.
            wind.SpeedMPH = (int)shotData.WindStrength;

            // The previous shot's markers are disposed before the list is replaced.
            if (scoringMarkers != null)
            {
                scoringMarkers.ForEach(i => i.Dispose());
                scoringMarkers.Clear();
            }
            scoringMarkers = new List<ScoringMarker>();

            shotData.ShotLocations.ForEach(i =>
            {
                ScoringMarker.MarkerValue mv = new ScoringMarker.MarkerValue();
                // Marker styles: Normal is green with a 1.5 cube and ×1, Gold is yellow and
                // narrower with ×2, and Platinum is red and narrowest with ×3.
                switch (i.Type)
                {
                    case ScoringMarker.Type.Normal:
                        mv.color = Color.Green;
                        mv.size = new Vector3(1.5f, 1.5f, 1.5f);
                        mv.multiplier = 1;
                        break;
                    case ScoringMarker.Type.Gold:
                        mv.color = Color.Yellow;
                        mv.size = new Vector3(1, 1.5f, 1);
                        mv.multiplier = 2;
                        break;
                    case ScoringMarker.Type.Platinum:
                        mv.color = Color.Red;
                        mv.size = new Vector3(0.75f, 1.5f, 0.75f);
                        mv.multiplier = 3;
                        break;
                }

                scoringMarkers.Add(new ScoringMarker(mv, Game, cam) { Position = i.Location });
            });
		}

        /// <summary>
        /// Reads the layout texture into pixels and builds cubes from them: the bottom 11 rows form
        /// a legend of stack definitions, and every pixel above is a top-down map cell whose value
        /// selects one of those stacks.
        /// </summary>
        private void LoadLevelTexture(string texture)
        {
            // A throwaway ContentManager, so the layout texture can be released as soon as its
            // pixels have been copied.
            ContentManager layoutContent = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
            Texture2D layoutTexture = layoutContent.Load<Texture2D>(@"Levels\" + texture);
            int width = layoutTexture.Width;
            int height = layoutTexture.Height;
            // Row-major pixel copy: the pixel at column x, row y is texData[y * width + x].
            uint[] texData = new uint[layoutTexture.Width * layoutTexture.Height];
            layoutTexture.GetData<uint>(texData);
            layoutTexture.Dispose();
            layoutContent.Unload();
            // The bottom 11 rows are reserved for the stack legend and are excluded from the map
            // loop below.
            const int yBuffer = 11;
            int StackHeightStart = layoutTexture.Height - yBuffer;
            Dictionary<uint, List<Structure.CubeType>> dictStacks = new Dictionary<uint, List<Structure.CubeType>>();

            ExtractStackData(width, height, texData, StackHeightStart, dictStacks);

            // The previous shot's cubes are cleared before this layout is added.
            collisionCubes.Clear();
            Vector3 size = new Vector3(2.0f, 2.0f, 2.0f);
            // The spacing equals the cube size, so neighbouring cubes and stacked cubes touch with
            // no gap.
            Vector3 bufferSize = size + new Vector3(0, 0f, 0);

            #region Render Box Stack
            // Map rows become Z positions. Example with width 32: the pixel at x 20, row 3 gives a
            // stack centre of X (20 - 16) × 2 = 8, Z -50 + 3 × 2 = -44, Y 2.1, and a lower corner
            // of (7, 1.1, -45).
            for (int z = 0; z < height - yBuffer; z++)
            {
                int yPos = z * width;
                for (int x = 0; x < width; x++)
                {
                    uint color = texData[yPos + x];
                    List<Structure.CubeType> stack;
                    // Pixels equal to uint.MaxValue mark empty cells, and values with no matching
                    // legend stack are ignored too.
                    if (color != uint.MaxValue)
                    {
                        if (dictStacks.TryGetValue(color, out stack))
                        {
                            Vector3 stackPosition = new Vector3((x - width / 2) * bufferSize.X, 2.1f, -50.0f + z * bufferSize.Z);
                            Vector3 lbdPosition = stackPosition + new Vector3(-size.X / 2, -size.Y / 2f, -size.Z / 2);
                            // Entries go bottom-up; Empty entries add no cube but still raise the
                            // next cube by one cube height.
                            foreach (var cubeType in stack)
                            {
                                if (cubeType != Structure.CubeType.Empty)
                                {
                                    collisionCubes.AddCube(lbdPosition, size, Color.White, cubeType);
                                }
                                lbdPosition.Y += bufferSize.Y;
                            }
                        }
                    }
                }

            } 
            #endregion
        }

        /// <summary>
        /// Builds the legend: in each column the bottom pixel is the stack's key, and the pixels
        /// above it are read upward as cube types until an unrecognised value appears or the row
        /// drops below StackHeightStart. With height 64 the key is row 63 and at most rows 62 down
        /// to 52 are read.
        /// </summary>
        private static void ExtractStackData(int width, int height, uint[] texData, int StackHeightStart, Dictionary<uint, List<Structure.CubeType>> dictStacks)
        {
            for (int x = 0; x < width; x++)
            {
                int yPos = height - 1;
                List<Structure.CubeType> stack = new List<Structure.CubeType>();
                uint stackColor = texData[(yPos) * width + x];
                if (stackColor != uint.MaxValue)
                {
                    bool stackDone = false;
                    while (stackDone == false)
                    {
                        yPos -= 1;
                        uint color = texData[yPos * width + x];
                        // Each recognised pixel value maps to one cube type; any other value ends
                        // the column's stack.
                        switch (color)
                        {
                            case 0xFF000000:
                                stack.Add(Structure.CubeType.Static);
                                break;
                            case 0xFF00F2FF:
                                stack.Add(Structure.CubeType.Dynamic);
                                break;
                            case 0xFF241CED:
                                stack.Add(Structure.CubeType.Explosive);
                                break;
                            case 0xFFFF0000:
                                stack.Add(Structure.CubeType.Gap);
                                break;
                            default:
                                stackDone = true;
                                break;
                        }
                        if (yPos < StackHeightStart)
                        {
                            stackDone = true;
                        }
                    }
                    // Columns with no cube entries store nothing; if two columns share the same
                    // key value, Dictionary.Add throws ArgumentException.
                    if (stack.Count > 0) dictStacks.Add(stackColor, stack);
                }
            }
        }

        /// <summary>
        /// Randomises the X of the first three markers at fixed depths; the list must hold at least
        /// three markers.
        /// </summary>
        private void PositionScoreMarkers()
        {
            scoringMarkers[0].Position = new Vector3(rnd.NextFloat(-10, 10), 0, -25);
            scoringMarkers[1].Position = new Vector3(rnd.NextFloat(-15, 15), 0, -14);
            scoringMarkers[2].Position = new Vector3(rnd.NextFloat(-25, 25), 0, -5);
        }

        #endregion

        #region Update Functions
        /// <summary>
        /// Seconds left before UpdatePlayers may fire the kick; set back to 2 each time a shot
        /// direction is confirmed.
        /// </summary>
        double whistleTime = 2;

        /// <summary>
        /// Each frame first lets UpdatePlayers start a kick, then advances the state switch, then
        /// refreshes the gameplay HUD (except during the intro) and the two follow cameras.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdatePlayers(gameTime);
            switch (State)
            {
                case MatchState.MatchIntro:
                    UpdateMatchIntro(gameTime);
                    if (matchIntroState == MatchIntroState.Finished)
                    {
                        matchIntroState = MatchIntroState.Idle;
                        // The intro's end hands over to the first turn; NextShot moves shooting
                        // from -1 to 0 and currentShot from 0 to 1.
                        NextShot();
                    }
                    break;
                case MatchState.Shooting:
                    // Waits for the kicked ball to move, then starts a 5-second flight limit and
                    // hides the distance bubble.
                    if (ball.IsMoving)
                    {
                        ballInPlayTime = 5;
                        distanceBubble.Hide();
                        madJohns.Clear();
                        State = MatchState.Shot;
                    }
                    break;
                case MatchState.Shot:
                    // Wasted explosions are removed from the scene and dropped from the list
                    // before the remaining ones are updated.
                    lstExplosions.FindAll(i => i.wasted).ForEach(i => i.Remove());
                    lstExplosions.RemoveAll(i => i.wasted);
                    lstExplosions.ForEach(i => i.Update());
                    // One tick is 100 ns, so dividing by 10,000,000 gives seconds; a 166,667-tick
                    // frame steps the wind by about 0.0167 s.
                    wind.UpdateController(gameTime.ElapsedGameTime.Ticks / 10000000.0f);
                    ballInPlayTime -= gameTime.ElapsedGameTime.TotalSeconds;
                    // The flight becomes a miss after 5 seconds, or once the ball passes Z -70.
                    if (ballInPlayTime < 0)
                    {
                        MissedShot();
                    }
                    if (ball.Position.Z < -70f)
                        MissedShot();
                    // Air-time points each frame are floor(Y / 3) × 5: at height 7.5 that is
                    // floor(2.5) × 5 = 10, and below height 3 it is 0.
                    scoreManager[players[shooting].PlayerNo].AddScore(ScoreManager.ScoreType.AirTime, (int)(Math.Floor(ball.Position.Y / 3) * 5), ball.Position + new Vector3(1, 0, 0));
                    lightTrail.AddPoint(ball.Position);
                    int popped = balloonManager.CheckBalloonCollisions(ball.BoundingSphere);
                    if (popped > 0)
                    {
                        // A flat 1000 whenever any balloon pops in a frame, whatever the count.
                        scoreManager[players[shooting].PlayerNo].AddScore(ScoreManager.ScoreType.BalloonPopped, 1000, ball.Position);
                    }
                    break;
                case MatchState.Goal:
                    // Goal and Miss share the same exit after their delays (5 s and 1.5 s): end
                    // the shot, give the shooter control of the orbiting camera, hide the wind HUD
                    // and power meter, and clear any camera roll.
                    nextShotTime -= gameTime.ElapsedGameTime.TotalSeconds;
                    if (nextShotTime < 0)
                    {
                        scoreManager[players[shooting].PlayerNo].EndShot();
                        afterShotCamera.ActiveInput = players[shooting].Input;
                        cam.SetFollowCamera(afterShotCamera);
                        shotPower.Visible = false;
                        drawWindUI = false;
                        cam.RollCamera(0);
                        State = MatchState.CalculateScores;
                    }
                    break;
                case MatchState.Miss:
                    nextShotTime -= gameTime.ElapsedGameTime.TotalSeconds;
                    if (nextShotTime < 0)
                    {
                        scoreManager[players[shooting].PlayerNo].EndShot();
                        afterShotCamera.ActiveInput = players[shooting].Input;
                        cam.SetFollowCamera(afterShotCamera);
                        shotPower.Visible = false;
                        drawWindUI = false;
                        cam.RollCamera(0f);
                        State = MatchState.CalculateScores;
                    }
                    break;
                case MatchState.CalculateScores:
                    // The next turn starts only once this shooter's ScoreManager reports its tally
                    // as Finished.
                    if (scoreManager[players[shooting].PlayerNo].State == ScoreManager.GameState.Finished)
                    {
                        NextShot();
                    }
                    break;
                case MatchState.ChooseShotLocation:
                    // While the fade component is still registered, this waits for a black screen
                    // and motionless cubes, then switches to the idle camera and fades up; marker
                    // input is read only once the fade is gone.
                    if (fade == null || !Game.Components.Contains(fade))
                    {
                        ChooseShotLocation(gameTime);
                    }
                    else
                    {
                        if (fade.IsBlack && collisionCubes.IsStationary())
                        {
                            BallCamera.SetFollowCamera(idleCamera);
                            fade.StartFadeUp();
                        }
                    }
                    break;
                case MatchState.ItemWheel:
                    if (itemWheel.Finished)
                    {
                        ItemWheel.ItemType item = itemWheel.SelectedItem;
                        // The item takes effect before aiming begins, e.g. DoubleWind doubles the
                        // speed that ChooseShotDirection later turns into the wind bonus.
                        ApplyItem(item);
                        gui.MoveTo("Blank");

                        Vector3 ballPos = new Vector3(0f, 5f, -40f);
                        Vector3 cameraPos = shotAim.CameraPosition - ballPos;
                        // Aims from the camera toward the fixed ball spot; a camera straight along
                        // +Z from the ball gives Atan2(d, 0) + π = 3π/2.
                        float angle = (float)Math.Atan2(cameraPos.Z, cameraPos.X) + MathHelper.Pi;
                        shotAim.SetRotation(angle);
                        shotAim.LookAtGoal = false;
                        State = MatchState.ChooseShotDirection;
                    }
                    break;
                case MatchState.ChooseShotDirection:
                    ChooseShotDirection(gameTime);
                    // 0.008 per ms reaches 8 after 1000 ms and wraps to 0, giving a one-second
                    // arrow cycle.
                    markerDistance += 0.008f * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (markerDistance > 8)
                    {
                        markerDistance = 0;
                    }

                    positionMarkerScale.Update((float)gameTime.ElapsedGameTime.TotalMilliseconds);
                    positionMarkerWorld = Matrix.CreateScale(positionMarkerScale.Value) * Matrix.CreateTranslation(ball.World.Translation);
                    // M42 is the Y translation; pinning it keeps the pulsing marker just above the
                    // pitch whatever the ball's height.
                    positionMarkerWorld.M42 = 0.12f;
                    positionMarkerArrowWorld = Matrix.CreateScale(2) * Matrix.CreateRotationY(positionMarkerArrowRotation) * Matrix.CreateTranslation(ball.World.Translation);
                    positionMarkerArrowWorld.M42 = 0.15f;
                    break;
                case MatchState.WaitForNextShot:
                    // Places the avatar 5 units behind the run-up point, opposite the aim
                    // direction, facing along the aim, and starts the walk.
                    avatarWalkingDirection = new Vector3((float)Math.Cos(shotAim.Rotation), 0.0f, (float)Math.Sin(shotAim.Rotation));
                    avatarWalkingDirection.Normalize();
                    avatarWalkingDirection *= -1;
                    Vector3 avatarPos = ball.RunUpPosition() + avatarWalkingDirection * 5;
                    players[shooting].Avatar.Visible = true;
                    players[shooting].Avatar.CurrentMode = Avatar.Mode.Walking;
                    players[shooting].Avatar.MoveAvatar(avatarPos, Matrix.CreateRotationY(-(shotAim.Rotation + MathHelper.PiOver2)));
                    State = MatchState.AvatarWalkUp;
                    break;
                case MatchState.AvatarWalkUp:
                    Vector3 avatar = players[shooting].Avatar.Position;
                    // Walks 0.0035 units per ms back toward the run-up point, so the 5 units take
                    // about 1.4 seconds; arrival is a squared distance under 0.001.
                    avatar -= avatarWalkingDirection * (0.0035f * (float)gameTime.ElapsedGameTime.TotalMilliseconds);
                    players[shooting].Avatar.Position = avatar;
                    if ((ball.RunUpPosition() - avatar).LengthSquared() < 0.001f)
                    {
                        // On arrival the power meter is armed, the whistle blows, the avatar snaps
                        // exactly onto the run-up point and State goes to Idle, where
                        // UpdatePlayers waits for the meter.
                        DeduceShotPowerVisibility();
                        SoundManager.instance.PlaySound("whistle");
                        players[shooting].Avatar.CurrentMode = Avatar.Mode.Shooting;
                        players[shooting].Avatar.MoveAvatar(ball.RunUpPosition(), Matrix.CreateRotationY(-(shotAim.Rotation + MathHelper.PiOver2)));
                        State = MatchState.Idle;
                    }
                    break;
                case MatchState.WaitForPurchase:
                    // In trial mode the match ends here; otherwise play continues with the next
                    // shot.
                    if (Guide.IsTrialMode)
                    {
                        State = MatchState.Finished;
                    }
                    else
                    {
                        NextShot();
                    }
                    break;
                case MatchState.MatchWon:
                    // Fixed end-of-match camera, then the end game screen; the menu's choice is
                    // awaited in WaitForButtonPress.
                    cam.MoveCamera(new Vector3(0.1182492f, 0.9386201f, -44.41013f), 0, 0.18212228f);
                    shotPower.Visible = false;
                    gui.MoveTo("EndGameScreen");
                    State = MatchState.WaitForButtonPress;
                    break;

                case MatchState.WaitForButtonPress:
                    if (endGameScreen.MenuResult != EndGameScreen.Result.None)
                    {
                        MatchResult = endGameScreen.MenuResult;
                        State = MatchState.Finished;
                    }
                    break;
                case MatchState.Idle:
                    break;
                case MatchState.Finished:
                    break;
                default:
                    break;
            }
            // Markers, wind arrow and light trail only update outside the intro.
            if (State != MatchState.MatchIntro)
            {
                UpdateGameplayUI(gameTime);
            }
            idleCamera.Update(gameTime);
            afterShotCamera.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Intro sequence: Idle sets up, Start waits, the flag fades in, the scores screen waits
        /// for a press, the flag fades out, a fade to black runs, and Finished hands over to
        /// Update.
        /// </summary>
        enum MatchIntroState
        {
            Idle,
            Start,
            FadeInFlag,
            DisplayScores,
            FadeOutFlag,
            WaitForFinish,
            Finished
        }

        /// <summary>
        /// Runs the intro one step per frame; Idle prepares the flag camera and screen, and every
        /// other step waits on a timer, an alpha ramp, a button press or the fade.
        /// </summary>
        private void UpdateMatchIntro(GameTime gameTime)
        {
            switch (matchIntroState)
            {
                case MatchIntroState.Idle:
                    madJohns.Clear();
                    cam.RollCamera(0);
                    cam.SetFollowCamera(null);
                    cam.MoveCamera(new Vector3(-13.2176f, 8.143f, 16.02f), 5.8875f, -0.2f);
                    flagLevel.Alpha = 0;
                    flagLevel.Enabled = false;
                    introWaitTime = 2000;
                    gui.Visible = true;
                    gui.MoveTo("LevelStartScreen");
                    matchIntroState = MatchIntroState.Start;
                    break;
                case MatchIntroState.Start:
                    introWaitTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Moves on after 2000 ms or earlier on an Action press.
                    if (introWaitTime <= 0 ||
                        allControllersInput.ButtonPressed(Lutas.SimpleInput.KeyAction.Action))
                    {
                        matchIntroState = MatchIntroState.FadeInFlag;
                    }
                    break;

                case MatchIntroState.FadeInFlag:
                    // 0.001 alpha per ms, so the flag takes about one second to fade fully in.
                    flagLevel.Alpha += 0.001f * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (flagLevel.Alpha >= 1)
                    {
                        flagLevel.Alpha = 1;
                        matchIntroState = MatchIntroState.DisplayScores;
                    }
                    break;

                case MatchIntroState.DisplayScores:
                    if (allControllersInput.ButtonPressed(Lutas.SimpleInput.KeyAction.Action))
                    {
                        SoundManager.instance.PlaySound("MenuConfirm");
                        gui.MoveTo("Blank");
                        matchIntroState = MatchIntroState.FadeOutFlag;
                    }
                    break;

                case MatchIntroState.FadeOutFlag:
                    flagLevel.Alpha -= 0.001f * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Fading out stops at 0.05 rather than exactly 0, then alpha is snapped to 0
                    // and a fade-to-black component is added unless one is already registered.
                    if (flagLevel.Alpha <= 0.05f)
                    {
                        flagLevel.Alpha = 0;
                        flagLevel.Enabled = false;
                        if (!Game.Components.Contains(fade))
                        {
                            Game.Components.Add(fade = new FadeInOut(Game, false));
                        }
                        matchIntroState = MatchIntroState.WaitForFinish;
                    }
                    break;

                case MatchIntroState.WaitForFinish:
                    // The score HUD appears once the screen is black, and ChooseShotLocation fades
                    // back up from that same fade object.
                    if (fade.IsBlack)
                    {
                        matchIntroState = MatchIntroState.Finished;
                        drawScoreUI = true;
                    }
                    break;
                case MatchIntroState.Finished:
                    break;
            }
        }
        /// <summary>
        /// Defaults to MatchIntro, the enum's first value, which is where every match starts.
        /// </summary>
        MatchState matchstate;
        MatchState State
        {
            get { return matchstate; }
            set { matchstate = value; }
        }
        MatchIntroState matchIntroState;
        /// <summary>
        /// Seconds of flight left before the shot counts as a miss.
        /// </summary>
        double ballInPlayTime;
        /// <summary>
        /// Delay in seconds after a goal or miss before scoring starts.
        /// </summary>
        double nextShotTime;

        FadeInOut fade;
        float introWaitTime;

        /// <summary>
        /// Pause is refused if the match is already paused, the avatar is walking up, the ball is
        /// in flight, no turn has started, or the end or intro screen is showing; otherwise the
        /// pause menu opens and Delay(500) is called on the shooter's input.
        /// </summary>
        public void Pause()
        {
            if (Paused || State == MatchState.AvatarWalkUp || State == MatchState.Shot || shooting == -1)
                return;
            if (gui.Current == endGameScreen) return;
            if (gui.Current == levelStartScreen) return;
            Paused = true;
            players[shooting].Input.Delay(500);
            pauseGUI.MoveTo("EndGameScreen");
        }

        /// <summary>
        /// Called by the host while paused: any of the three menu choices unpauses in this frame,
        /// pauseGUI is updated here, and the choice is returned so the host can act on Restart or
        /// MainMenu.
        /// </summary>
        public EndGameScreen.Result PauseUpdate(GameTime gameTime)
        {
            switch (pauseGameScreen.MenuResult)
            {
                case EndGameScreen.Result.Continue:
                case EndGameScreen.Result.Restart:
                case EndGameScreen.Result.MainMenu:
                    Unpause();
                    break;
                default:
                    break;
            }
            pauseGUI.Update(gameTime);
            return pauseGameScreen.MenuResult;
        }

        /// <summary>
        /// Needs a valid shooter, since it indexes players[shooting]; Pause only sets Paused once a
        /// turn exists.
        /// </summary>
        public void Unpause()
        {
            Paused = false;
            pauseGUI.MoveTo("Blank");
            players[shooting].Input.Delay(500);
        }

        /// <summary>
        /// Per-frame HUD work: updates the markers (drawn five times taller while the overview
        /// camera is active), tracks the marker the ball is inside for the multiplier bubble, and
        /// animates the wind arrow, its pulse and the light trail.
        /// </summary>
        private void UpdateGameplayUI(GameTime gameTime)
        {
            float heightMultiplier = cam.CurrentFollowTarget != viewLevelCamera ? 1 : 5;
            foreach (ScoringMarker marker in scoringMarkers)
            {
                marker.Update(ball.Position, heightMultiplier);
            }

            // The first marker containing the ball wins when markers overlap; with none, the
            // multiplier bubble is hidden.
            ScoringMarker scored = scoringMarkers.FirstOrDefault(i => i.Contains(ball.Position));

            if (scored == null)
            {
                multiplierBubble.Hide();
            }
            else
            {
                // The text is set only while the bubble is hidden, so it is not rebuilt every
                // frame while the ball stays inside.
                if (multiplierBubble.CurrentState == BubbleBoard.State.Hidden)
                {
                    multiplierBubble.WorldPos = scored.TopCentre;
                    multiplierBubble.Offset = new Vector3(0, 0, 0);
                    multiplierBubbleText.Clear();
                    multiplierBubbleText.Append(scored.MultiplierValue);
                    multiplierBubbleText.Append("x");
                }
            }

            if (wind.Direction.X < 0)
            {
                windArrowRotation -= 0.005f * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (windArrowRotation < -MathHelper.Pi) windArrowRotation = -MathHelper.Pi;
            }
            else
            {
                windArrowRotation += 0.005f * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (windArrowRotation > 0f) windArrowRotation = 0f;
            }
            // Reverses the pulse direction at the 0.9 and 1.1 limits before stepping it.
            if (windScale < 0.9f) windScaleDirection *= -1;
            else if (windScale > 1.1f) windScaleDirection *= -1;

            windScale += windScaleDirection * (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            lightTrail.Update(gameTime);

        }

        /// <summary>
        /// Counts the whistle delay down to 0; once it expires and State is Idle, a finished power
        /// meter turns into the kick: force from the meter along the aim, ball reset, avatar shot,
        /// then State Shooting.
        /// </summary>
        private void UpdatePlayers(GameTime gameTime)
        {
            if (shooting == -1) return;
            double totalSeconds = gameTime.ElapsedGameTime.TotalSeconds;
            if (whistleTime > 0)
            {
                whistleTime -= totalSeconds;
            }
            else
            {
                whistleTime = 0;
            }

            if (whistleTime <= 0 && players[shooting].Index != -1)
            {
                if (State == MatchState.Idle)
                {
                    if (shotPower.Finished)
                    {
                        Vector3 direction = shotPower.CalculateForce(shotAim.Direction);
                        ball.Reset();

                        players[shooting].Avatar.Shoot(direction);
                        State = MatchState.Shooting;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the item wheel's result to this shot; Normal and unknown items change nothing.
        /// </summary>
        private void ApplyItem(ItemWheel.ItemType item)
        {
            switch (item)
            {
                case ItemWheel.ItemType.DoubleWind:
                    wind.MultiplySpeed(2);
                    break;
                case ItemWheel.ItemType.HeadSpin:
                    cam.RollCamera(MathHelper.Pi);
                    break;
                case ItemWheel.ItemType.MadJohn:
                    // With i = 1 the loop adds one head, drawn from the ranges 426–852, 0–720 and
                    // 0–2 passed to NextVector3, growing (W = 1).
                    for (int i = 1; i < 2; i++)
                    {
                        Vector4 madJohnPos = new Vector4(rnd.NextVector3(
                            426 * i, 426 * (i + 1),
                            0, 720,
                            0, 2), 1);
                        madJohns.Add(madJohnPos);
                    }
                    break;
                case ItemWheel.ItemType.NoWind:
                    wind.MultiplySpeed(0);
                    break;
                case ItemWheel.ItemType.ScoreBonus:
                    addScoreBonus = true;
                    break;
                case ItemWheel.ItemType.Balloons:
                    // Adds balloons inside a box in front of the goal.
                    balloonManager.AddBalloons(3, 5, 
                        new BoundingBox(new Vector3(-15f, 5f, -50f), new Vector3(15f, 10f, -20f)));
                    break;
                case ItemWheel.ItemType.Normal:
                default:
                    break;
            }
        }
        #region Collision

        /// <summary>
        /// Physics callback for every ball contact: it does nothing before the first turn,
        /// otherwise scores by what was hit, and returns false only for the goal line so JigLibX
        /// does not resolve that contact and the ball passes through.
        /// </summary>
        private bool ballcollision_callbackFn(JigLibX.Collision.CollisionSkin skin0, JigLibX.Collision.CollisionSkin skin1)
        {
            if (shooting == -1) return true;
            CollisionSkin other = (skin0 == ball.collision) ? skin1 : skin0;
            if (other == skinManager.Get(PhysicsSkinManager.Type.GoalLine))
            {
                if (State == MatchState.Shot)
                {
                    // A goal counts only while the ball is in flight, so later touches during Goal
                    // do not score again; it pays 2500 × the chosen marker's multiplier, e.g. 5000
                    // for Gold.
                    scoreManager[players[shooting].PlayerNo].AddScore(ScoreManager.ScoreType.ItsGood, 2500 * scoringMarkers[curScoringMarker].MultiplierValue, ball.Position);
                    ScoredShot();
                }
                return false;
            }
            else if (other == skinManager.Get(PhysicsSkinManager.Type.Goal))
            {
                // Hitting the post pays 2500 once per shot, checked through ContainsScoreType.
                if (!scoreManager[players[shooting].PlayerNo].ContainsScoreType(ScoreManager.ScoreType.HitThePost))
                {
                    scoreManager[players[shooting].PlayerNo].AddScore(ScoreManager.ScoreType.HitThePost, 2500, ball.Position);
                }
            }
            else if (other == skinManager.Get(PhysicsSkinManager.Type.StadiumSkin))
            {
                scoreManager[players[shooting].PlayerNo].AddScore(ScoreManager.ScoreType.InTheStands, 5, ball.Position);
            }
            else if (other == skinManager.Get(PhysicsSkinManager.Type.Pitch))
            {
                // Pitch bounces pay 50 only when the ball's force is above 15, so a rolling ball
                // does not score.
                if (ball.CurrentForce.Length() > 15f)
                {
                    scoreManager[players[shooting].PlayerNo].AddScore(ScoreManager.ScoreType.BallBounce, 50, other.NewPosition);
                    boxesHit.Add(other);
                    SoundManager.instance.PlaySound("BallHitFloor");
                }
            }
            else if (!boxesHit.Contains(other))
            {
                scoreManager[players[shooting].PlayerNo].AddScore(ScoreManager.ScoreType.BoxHit, 500, other.NewPosition, other.Owner);
                boxesHit.Add(other);
                if (collisionCubes.IsExplosive(other.Owner))
                    lstExplosions.Add(new Explosion(other.Owner.Position, 500, 10));
                SoundManager.instance.PlaySound("BallKickSoft");
            }

            return true;
        }

        /// <summary>
        /// Ends the flight as a goal: a 5-second delay before scoring, a true entry in the shot
        /// history, crowd jump, cheer and the goal billboard.
        /// </summary>
        private void ScoredShot()
        {
            nextShotTime = 5;
            State = MatchState.Goal;
            players[shooting].lstShots.Add(true);
            Game1 game = Game as Game1;
            game.CrowdJump = true;
            SoundManager.instance.PlaySound("crowd_cheering_after_goal_scored");
            billboard.PlayAnimation(Billboard.Animation.Goal);
        }

        /// <summary>
        /// Ends the flight as a miss with a shorter 1.5-second delay and a false entry in the shot
        /// history.
        /// </summary>
        private void MissedShot()
        {
            nextShotTime = 1.5;
            players[shooting].Avatar.SetPresetAnimation(AvatarAnimationPreset.RefuseStart);
            State = MatchState.Miss;
            players[shooting].lstShots.Add(false);
            SoundManager.instance.PlaySound("CrowdGoalMiss");
            billboard.PlayAnimation(Billboard.Animation.Miss);
        }
        #endregion

        /// <summary>
        /// MatchIntro comes first because it is the default value of the state field.
        /// </summary>
        enum MatchState
        {
            MatchIntro,
            Idle,
            Shooting,
            Shot,
            Goal,
            Miss,
            CalculateScores,
            ItemWheel,
            ChooseShotLocation,
            ChooseShotDirection,
            WaitForNextShot,
            AvatarWalkUp,
            MatchWon,
            WaitForPurchase,
            WaitForButtonPress,
            Finished
        }

        /// <summary>
        /// Starts the next turn or ends the match. With 2 players, shooting goes -1→0 (currentShot
        /// 1), 0→1, 1→0 (currentShot 2), and so on; each turn reloads the layout for currentShot -
        /// 1 and resets ball, aim, camera, explosions and balloons.
        /// </summary>
        private void NextShot()
        {
            // Checked before advancing, so the turn that completes the last round goes straight to
            // MatchWon.
            if (CheckWon())
            {
                State = MatchState.MatchWon;
                return;
            }

            Game1 game = Game as Game1;
            game.CrowdJump = false;

            lightTrail.Reset();

            if (collisionCubes != null) collisionCubes.Reset();
            shotPower.Enabled = shotPower.Visible = false;
            if (shooting != -1)
            {
                // The previous shooter's avatar is hidden before the index moves on.
                players[shooting].Avatar.Visible = false;
            }
            shooting++;

            if (shooting == players.Count)
            {
                shooting = 0;
            }

            if (shooting == 0)
            {
                currentShot++;
            }
            itemWheel.DefaultInput = players[shooting].Input;
            currentShotScreen.SetShot(currentShot);

            gui.MoveTo("CurrentShotScreen");
            currentPlayerScreen.SetPlayer(players[shooting].PlayerNo);
            gui2.MoveTo("CurrentPlayerScreen");

            players[shooting].Avatar.Visible = false;
            boxesHit.Clear();
            // Runs after currentShot has been advanced, so it loads the layout for the new round.
            LoadFromLevel(currentShot - 1);
            drawWindUI = true;
            madJohns.Clear();
            balloonManager.ClearBalloons();
            ball.Reset();
            shotAim.Reset();
            cam.RollCamera(0);
            cam.SetUpDownRotate(-0.05f);
            cam.SetFollowCamera(shotAim);
            shotPower.Visible = false;
            distanceBubble.Show();
            lstExplosions.ForEach(i => i.Remove());
            lstExplosions.Clear();

            // Each turn starts at the first marker, and the aim camera moves to it while looking
            // at the goal.
            curScoringMarker = 0;

            shotAim.MoveTo(scoringMarkers[curScoringMarker].Position);
            shotAim.LookAtGoal = true;
            State = MatchState.ChooseShotLocation;
        }

        /// <summary>
        /// The shooter cycles markers with Left/Up and Right/Down, wrapping at both ends, e.g. with
        /// 3 markers Left from 0 goes to 2; Action hides the control hints, fills the item wheel
        /// with six items and opens it.
        /// </summary>
        private void ChooseShotLocation(GameTime gameTime)
        {
            SimpleInput input = players[shooting].Input;
            #region choose kick pos

            if (input.ButtonPressed(SimpleInput.KeyAction.Left) || input.ButtonPressed(SimpleInput.KeyAction.Up))
            {
                curScoringMarker--;
                if (curScoringMarker < 0) curScoringMarker = scoringMarkers.Count - 1;
                shotAim.MoveTo(scoringMarkers[curScoringMarker].Position);
            }

            if (input.ButtonPressed(SimpleInput.KeyAction.Right) || input.ButtonPressed(SimpleInput.KeyAction.Down))
            {
                curScoringMarker++;
                if (curScoringMarker >= scoringMarkers.Count) curScoringMarker = 0;
                shotAim.MoveTo(scoringMarkers[curScoringMarker].Position);
            }
            #endregion
            // Both control-hint bubbles follow the selected marker, offset to either side of it on
            // screen.
            controllerInput1.Offset = new Vector3(-350, -220, 0);
            controllerInput2.Offset = new Vector3(222, -220, 0);
            controllerInput1.WorldPos = scoringMarkers[curScoringMarker].Position;
            controllerInput2.WorldPos = scoringMarkers[curScoringMarker].Position;
            
            if (input.ButtonPressed(SimpleInput.KeyAction.Action))
            {
                SoundManager.instance.PlaySound("MenuConfirm");
                controllerInput1.Hide();
                controllerInput2.Hide();
                itemWheel.ResetItems();
                itemWheel.AddItem(ItemWheel.ItemType.DoubleWind);
                itemWheel.AddItem(ItemWheel.ItemType.MadJohn);
                itemWheel.AddItem(ItemWheel.ItemType.HeadSpin);
                itemWheel.AddItem(ItemWheel.ItemType.NoWind);
                itemWheel.AddItem(ItemWheel.ItemType.ScoreBonus);
                itemWheel.AddItem(ItemWheel.ItemType.Balloons);
                gui.MoveTo("ItemWheel");
                State = MatchState.ItemWheel;
            }

        }

        /// <summary>
        /// Index into players of the current shooter, -1 before the first turn.
        /// </summary>
        int shooting;

        /// <summary>
        /// The thumbstick's X turns the aim; with the stick idle, a Left or Right press adds a
        /// one-frame ±0.5. Action confirms the direction: it starts the shot's scoring with a wind
        /// bonus of SpeedMPH × 100 (12 mph gives 1200), pays any pending 5000 bonus and begins the
        /// walk-up.
        /// </summary>
        private void ChooseShotDirection(GameTime gameTime)
        {
            SimpleInput input = players[shooting].Input;
            Vector2 thumbstick = input.LeftThumbstick;

            if (thumbstick == Vector2.Zero)
            {
                if (input.ButtonPressed(SimpleInput.KeyAction.Left))
                {
                    thumbstick.X = -0.5f;
                }
                if (input.ButtonPressed(SimpleInput.KeyAction.Right))
                {
                    thumbstick.X = 0.5f;
                }
            }

            shotAim.AddRotation(thumbstick.X);

            // The arrow model's yaw is the aim rotation mirrored and turned a quarter turn,
            // matching the avatar's facing in the walk-up.
            positionMarkerArrowRotation = -shotAim.Rotation - MathHelper.PiOver2;

            if (input.ButtonPressed(SimpleInput.KeyAction.Action))
            {
                SoundManager.instance.PlaySound("MenuConfirm");
                Game1 game = Game as Game1;
                game.CrowdJump = false;
                whistleTime = 2;
                playerName.Show(players[shooting].Name, 5000);

                scoreManager[players[shooting].PlayerNo].StartShot();
                scoreManager[players[shooting].PlayerNo].AddScore(ScoreManager.ScoreType.WindBonus, wind.SpeedMPH * 100, new Vector3(0, 20000, 0));
                if (addScoreBonus)
                {
                    scoreManager[players[shooting].PlayerNo].AddScore(ScoreManager.ScoreType.BonusScore, 5000, Vector3.Zero);
                    addScoreBonus = false;
                }
                
                BallCamera.SetFollowCamera(shotAim);
                cam.SetFollowCamera(shotAim);
                cam.SetFollowCamera(null);
                State = MatchState.WaitForNextShot;
            }
        }

        /// <summary>
        /// Arms the power meter for the current shooter's input, or disables it when there is no
        /// shooter or no input; even when armed, it stays hidden under HideAll, MatchWon,
        /// ChooseShotLocation or MatchIntro.
        /// </summary>
        private void DeduceShotPowerVisibility()
        {
            if (shooting != -1)
            {
                if (players[shooting].Input != null)
                {
                    shotPower.CurrentInput = players[shooting].Input;
                    shotPower.Reset();
                    shotPower.Enabled = shotPower.Visible = true;
                }
                else
                {
                    shotPower.Enabled = shotPower.Visible = false;
                }
            }
            else
            {
                shotPower.Enabled = shotPower.Visible = false;
            }

            if (hideAll || State == MatchState.MatchWon || State == MatchState.ChooseShotLocation || State == MatchState.MatchIntro)
            {
                shotPower.Visible = false;
            }
        }

        /// <summary>
        /// True only after the last player has shot in the final round. Example with 3 shots and 2
        /// players: currentShot 3 and shooting 1 gives true.
        /// </summary>
        private bool CheckWon()
        {
            return currentShot >= currentLevel.Shots.Length && shooting == players.Count - 1;
        }

        #endregion

        #region Draw Functions

        /// <summary>
        /// Gate the wind HUD and the score list in Draw2DOverlays; both are cleared in LoadContent
        /// and Dispose.
        /// </summary>
        private bool drawWindUI;
        private bool drawScoreUI;

        public void PreDraw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Runs an empty sprite batch, then puts the device back into default depth testing and
        /// opaque blending for the 3D passes that follow.
        /// </summary>
        public void DrawScoreboard(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            GraphicsDevice.SamplerStates[1] = SamplerState.PointClamp;
            spriteBatch.End();
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.BlendState = BlendState.Opaque;
        }

        /// <summary>
        /// Draws the balloon manager's balloons with the given camera.
        /// </summary>
        public void DrawWindsock(Camera camera, AnimatedGoal.Windsock windsock)
        {
            balloonManager.Draw(camera);
        }

        public void DrawShadow(Camera camera, Matrix shadow)
        {
        }

        /// <summary>
        /// In ChooseShotDirection it draws the pulsing position marker and a moving run of
        /// direction arrows; the light trail is drawn in every state.
        /// </summary>
        public void DrawOverlays()
        {
            #region"Highlight position on pitch"
            if (State == MatchState.ChooseShotDirection)
            {
	    			foreach (BasicEffect basicEffect in positionMarker.Meshes[0].Effects)
	    			{
	    				basicEffect.World = positionMarkerWorld;
	    				basicEffect.View = cam.View;
	    				basicEffect.Projection = cam.Projection;
	    				basicEffect.LightingEnabled = false;
	    				basicEffect.DirectionalLight0.Enabled = false;
	    				basicEffect.AmbientLightColor = Vector3.One;
	    				basicEffect.DiffuseColor = Vector3.One;
	    			}

                    foreach (BasicEffect basicEffect in positionMarkerArrow.Meshes[0].Effects)
                    {
                        basicEffect.World = positionMarkerArrowWorld;
                        basicEffect.View = cam.View;
                        basicEffect.Projection = cam.Projection;
                        basicEffect.LightingEnabled = false;
                        basicEffect.DirectionalLight0.Enabled = false;
                    }

	    			positionMarker.Draw(positionMarkerWorld, cam.View, cam.Projection);
                    Vector3 forward = positionMarkerArrowWorld.Forward;
                    forward.Normalize();
                    
                    // Arrow k (1 to 5 units ahead) is drawn while markerRange is within k-1..k+1:
                    // range 0 shows arrow 1 only, 4 shows arrows 3–5, and 7 shows none.
                    int markerRange = (int)markerDistance;
                    if (markerRange < 3)
                    {
                        positionMarkerArrow.Draw(positionMarkerArrowWorld * Matrix.CreateTranslation(forward * 1), cam.View, cam.Projection);
                    }
                    if (markerRange > 0 && markerRange < 4)
                    {
                        positionMarkerArrow.Draw(positionMarkerArrowWorld * Matrix.CreateTranslation(forward * 2), cam.View, cam.Projection);
                    }
                    if (markerRange > 1 && markerRange < 5)
                    {
                        positionMarkerArrow.Draw(positionMarkerArrowWorld * Matrix.CreateTranslation(forward * 3), cam.View, cam.Projection);
                    }
                    if (markerRange > 2 && markerRange < 6)
                    {
                        positionMarkerArrow.Draw(positionMarkerArrowWorld * Matrix.CreateTranslation(forward * 4), cam.View, cam.Projection);
                    }
                    if (markerRange > 3 && markerRange < 7)
                    {
                        positionMarkerArrow.Draw(positionMarkerArrowWorld * Matrix.CreateTranslation(forward * 5), cam.View, cam.Projection);
                    }
            }
            #endregion
            lightTrail.Draw(cam);
        }

        /// <summary>
        /// Draws the screen-space HUD: the ball's distance in yards, the wind dial and speed, the
        /// scoreboard sorted by total score, the power meter and the MadJohn heads, in one sprite
        /// batch.
        /// </summary>
        public void Draw2DOverlays(GameTime gameTime)
        {
            distanceBubble.Text.Set(Statistics.PitchLocationInYards(ball.Position).Length(), 1);
            distanceBubble.Text.Append(" yards");
            distanceBubble.WorldPos = ball.World.Translation;
            distanceBubble.Offset = new Vector3(30, -60, 0);
            distanceBubble.Draw();

            multiplierBubble.Draw();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            if (drawWindUI)
            {
                spriteBatch.Draw(texWindHUD, windHUDRect, Color.White);
                if (wind.SpeedMPH != 0)
                {
                    spriteBatch.Draw(texWindArrow, new Vector2(windHUDRect.X + 84, windHUDRect.Y + 66), null, Color.Black, windArrowRotation, new Vector2(32, 16), windScale * 0.7f, SpriteEffects.None, 1);
                }
                windText.Draw(spriteBatch, wind.SpeedMPH, new Rectangle(windHUDRect.X + 10, windHUDRect.Y + 59, windHUDRect.Width / 2 - 12, 64), ScoreText.Alignment.Right, Color.White,0.75f,false);
            }

            // Rows are 39 px apart starting at (140, 90); the shooter's row is opaque and shifted
            // 60 px right, and the others are drawn at 0.3 alpha. Example: the second-ranked row
            // sits at y 129.
            if (drawScoreUI)
            {
                const float ScoreSpacing = 39f;
                Vector2 scores = new Vector2(140, 90);

                int curEntry = 0;
                foreach (Player entry in players.OrderByDescending(j=>scoreManager[j.PlayerNo].GetActiveTotalScore()))
                {
                    Color col = (entry.Index == shooting ? Color.White : new Color(1f, 1f, 1f, 0.3f));
                    Vector2 scoreOffset = new Vector2(entry.Index == shooting ? 60f : 0f, curEntry * ScoreSpacing);
                    curEntry++;
                    spriteBatch.Draw(texScoreBG, scores + scoreOffset, col);
                    Vector2 pnPos = new Vector2(15, 8);
                    spriteBatch.Draw(texPlayerNumbers[entry.PlayerNo], scores + scoreOffset + pnPos, col);
                    Rectangle rect = new Rectangle((int)(scores.X + scoreOffset.X + 48), (int)(scores.Y + scoreOffset.Y + 5), 140, 32);
                    windText.Draw(spriteBatch, scoreManager[entry.PlayerNo].GetActiveTotalScore(), rect, ScoreText.Alignment.Right, col, 0.5f, false);
                }

            }
            if (shotPower.Visible && !Paused)
            {
                shotPower.Draw(gameTime);
            }

            for (int i = 0; i < madJohns.Count; i++)
            {
                Vector4 madJohn = madJohns[i];
                if (!Paused)
                {
                    // The scale changes by 0.05 × W per 16.6 ms frame, so a head grows from 0 to
                    // 1.5 in about 30 frames, then shrinks, and respawns growing once it reaches
                    // 0.
                    madJohn.Z += madJohn.W * 0.05f * ((float)gameTime.ElapsedGameTime.TotalMilliseconds / 16.6f);
                    if (madJohn.Z >= 1.5f)
                    {
                        madJohn.W = -1;
                    }
                    else if (madJohn.Z <= 0)
                    {
                        madJohn = new Vector4(rnd.NextVector3(426, 852, 0, 720, 0, 0), 1);
                    }
                    madJohns[i] = madJohn;
                }
                // (Z × 20) % 4 gives a small horizontal origin jitter tied to the scale, e.g. Z
                // 1.1 gives 22 % 4 = 2.
                spriteBatch.Draw(texMadJohn, new Vector2(madJohn.X, madJohn.Y), null, Color.White,
                    0, new Vector2(256 + madJohn.Z * 20 % 4, 256), madJohn.Z, SpriteEffects.None, 0);
            }
            

            spriteBatch.End();
        }

        /// <summary>
        /// In ChooseShotLocation only, sorts markers by view-space Z ascending; the XNA camera
        /// looks down -Z, so the farthest markers are drawn first.
        /// </summary>
        public void DrawMarkers(GameTime gameTime)
        {
            if (State == MatchState.ChooseShotLocation)
            {
                foreach (ScoringMarker marker in from i in scoringMarkers
                                                 orderby Vector3.Transform(i.Position, cam.View).Z
                                                 select i)
                {
                    marker.Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// The shooter's avatar is not drawn before the first turn or while paused.
        /// </summary>
        public void DrawActiveAvatar(Camera camera)
        {
            if (shooting != -1 && !Paused)
            {
                players[shooting].Avatar.DrawAvatar(camera.View);
            }
        }

        public void DrawActiveAvatarShadow(Matrix shadow)
        {
            if (shooting != -1 && !Paused)
            {
                players[shooting].Avatar.DrawShadow(shadow);
            }
        }

        /// <summary>
        /// Only the two control-hint bubbles are drawn here; the rest of the match is drawn through
        /// the public Draw* methods the host calls.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            controllerInput1.Draw();
            controllerInput2.Draw();
            base.Draw(gameTime);
        }
        #endregion

        #endregion
    }
}
