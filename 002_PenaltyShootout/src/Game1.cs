/*
 * The start of the game: a 1280x720 window, the input components, the save data, the levels, the
 * physics, the scene shared by the menus and the match, and the menu screens, with the title
 * screen first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JigLibX.Collision;
using JigLibX.Physics;
using Lutas;
using Lutas.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using PenaltyShootout.Menu;

namespace PenaltyShootout
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// One SimpleInput per controller slot, filled in the constructor; being static, it can be
        /// reached through Game1.Input.
        /// </summary>
        public static SimpleInput[] Input = new SimpleInput[InputManager.NumControllers];

        /// <summary>
        /// The lighting values are shared: DrawScene applies them to every stadium mesh, and the
        /// negated light direction also drives the shadow projection.
        /// </summary>
        public static Vector3 vAmbient = new Vector3(0.45f, 0.45f, 0.5f);
        public static Vector3 vDiffuse = new Vector3(0.8f, 0.8f, 0.75f);
        /// <summary>
        /// Normalized so it can serve both as a light direction and, negated, as the shadow
        /// direction.
        /// </summary>
        public static Vector3 vLightDirection = Vector3.Normalize(new Vector3(-0.5f, -1, -0.6f));
        public static Vector3 vPitchSpecular = new Vector3(0.2f, 0.2f, 0.2f);
        public static float pitchSpecularPower = 16;
        public static Vector2 TextShadowDistance = new Vector2(2, 2);
        /// <summary>
        /// Black at alpha 128 of 255, i.e. about half transparent.
        /// </summary>
        public static Color TextShadowColour = new Color(0, 0, 0, 128);

        /// <summary>
        /// When true, the StadiumSkin meshes bob up and down in DrawScene.
        /// </summary>
        public bool CrowdJump { get; set; }

        GraphicsDeviceManager graphics;
        SimpleInput allInput;
        GUIManager menu;
        PhysicsSystem physics;
        PhysicsSkinManager skinManager;
        /// <summary>
        /// Indexed by (int)PhysicsSkinManager.Type, in both LoadContent and DrawScene.
        /// </summary>
        Model[] stadium = new Model[4];
        Camera camera;
        Ball ball;
        Billboard billboard;
        GoalNet goalNet;
        AnimatedGoal.Windsock windsock;
        Credits credits;
        BasicEffect quadEffect;
        /// <summary>
        /// One Player per controller slot, built in Initialize.
        /// </summary>
        List<Player> players = new List<Player>();
        SelectAvatar selectAvatar;
        Match match;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";

            // Components with the same UpdateOrder update in the order they were added, so this
            // one runs ahead of the SimpleInput components; the paused branch of Update keeps that
            // order by hand.
            Components.Add(new InputManager(this, InputManager.EnabledInput.Keyboard | InputManager.EnabledInput.Controller));
            for (int i = 0; i < Input.Length; i++)
                Components.Add(Input[i] = new SimpleInput(this, (PlayerIndex)i));
            // allInput is built with (PlayerIndex)(-1), a value outside the PlayerIndex members.
            // It is the instance the menu, the pause check and each match use.
            Components.Add(allInput = new SimpleInput(this, (PlayerIndex)(-1)));
        }

        protected override void Initialize()
        {
            // Save data and the level list are set up before any component or screen is made.
            SaveData.CreateSaveDataObject(this);
            GameLevels.LoadLevels(Content);

            physics = new PhysicsSystem();
            physics.CollisionSystem = new CollisionSystem();
            // The skins are filled and added to the collision system in LoadContent, once the
            // stadium models are loaded.
            skinManager = new PhysicsSkinManager();

            Components.Add(camera = new Camera(this));
            Components.Add(ball = new Ball(this, camera));
            Components.Add(billboard = new Billboard(this));
            Components.Add(goalNet = new GoalNet(this, 20, 10, new Vector3(1, 0.85f, 0), Matrix.CreateTranslation(0, 4.2f, -58)));
            Components.Add(windsock = new AnimatedGoal.Windsock(this, 6, 8));
            for (int i = 0; i < Input.Length; i++)
            {
                // Every player starts disabled with ControllerID -1, and its avatar is also made
                // with -1.
                Player player = new Player() { PlayerNo = i, ControllerID = -1, Enabled = false };
                Components.Add(player.Avatar = new Avatar(this, camera, -1, ball));
                players.Add(player);
            }
            Components.Add(menu = new GUIManager(this, allInput));

            // Components must be added before this call, since it initialises them and then calls
            // LoadContent.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // For each skin type, the model "Stadium\\" + type name is loaded (StadiumSkin gives
            // "Stadium\\StadiumSkin"). Meshes named physics_ become collision geometry in that
            // type's skin, placed by their absolute bone transform, and DrawScene skips them.
            foreach (PhysicsSkinManager.Type type in Enum.GetValues(typeof(PhysicsSkinManager.Type)))
            {
                Model model = stadium[(int)type] = Content.Load<Model>("Stadium\\" + type);
                Matrix[] bones = new Matrix[model.Bones.Count];
                // Absolute transforms are needed so meshes under nested bones land where they sit
                // in the whole model.
                model.CopyAbsoluteBoneTransformsTo(bones);
                foreach (ModelMesh mesh in model.Meshes)
                    if (mesh.Name.StartsWith("physics_"))
                        skinManager.Get(type).AddPhysics(mesh, ref bones[mesh.ParentBone.Index], (int)MaterialTable.MaterialID.NormalNormal);
                // The skin joins the collision system only after all its meshes are in it.
                physics.CollisionSystem.AddCollisionSkin(skinManager.Get(type));
            }
            quadEffect = new BasicEffect(GraphicsDevice) { TextureEnabled = true };
            // The kick and walk animations are loaded up front for every avatar.
            players.ForEach(player => { player.Avatar.PreLoadAnim(CustomAnimation.Kick); player.Avatar.PreLoadAnim(CustomAnimation.Walk); });

            // The title screen is added first and the blank screen last; the background screen
            // loads its own content.
            menu.Add(new StartScreen(this));
            menu.Add(new MainMenu(this));
            menu.Add(new SelectLevel(this));
            menu.Add(selectAvatar = new SelectAvatar(this, ball, players));
            menu.Add(new BlankScreen());
            menu.BackgroundScreen = new BackgroundScreen();
            menu.BackgroundScreen.LoadContent(Content);
        }

        protected override void Update(GameTime gameTime)
        {
            // Sound updates every frame, paused or not.
            SoundManager.instance.Update();
            // While paused, base.Update and physics are skipped, so only the input and the pause
            // screen run. A Restart or MainMenu result ends the match; any other result keeps it
            // paused.
            if (match != null && match.Paused)
            {
                // The rest of the game stands still; only the pause screen and its input run.
                InputManager.Input.Update(gameTime);
                allInput.Update(gameTime);
                EndGameScreen.Result result = match.PauseUpdate(gameTime);
                if (result == EndGameScreen.Result.Restart || result == EndGameScreen.Result.MainMenu)
                    EndMatch(result);
                return;
            }
            // A match starts only when none is running, no credits are showing and avatar
            // selection has finished, using the "Level" value the menu holds.
            if (match == null && credits == null && selectAvatar.Finished)
                StartMatch(menu.GetData<int>("Level"));
            if (match != null && allInput.ButtonPressed(SimpleInput.KeyAction.Pause))
                match.Pause();
            if (match != null && match.Finished)
                EndMatch(match.MatchResult);
            if (credits != null && credits.CurrentState == Credits.State.Finished)
            {
                Components.Remove(credits);
                credits.Dispose();
                credits = null;
                ShowMenu("MainMenu");
            }
            if (match != null)
                windsock.WindDirection = match.WindDirection;
            // The physics step uses the frame's elapsed seconds and runs before the components
            // update.
            physics.Integrate((float)gameTime.ElapsedGameTime.TotalSeconds);
            base.Update(gameTime);
        }

        /// <summary>
        /// Leaves the match for the next level (level select when the trial locks it, the credits
        /// after the last), the same level again, or the main menu.
        /// </summary>
        void EndMatch(EndGameScreen.Result result)
        {
            // The level number is saved first, because match is disposed and set to null below.
            int level = match.LevelNum;
            Components.Remove(match);
            match.Dispose();
            match = null;
            // Example with a trial copy: ending level 3 with Continue gives 3 + 1 = 4 >= 4, so
            // level select; ending level 2 starts level 3. The last level, where level + 1 equals
            // NumLevels, goes to the credits even in the trial.
            if (result == EndGameScreen.Result.Restart)
                StartMatch(level);
            else if (result != EndGameScreen.Result.Continue)
                ShowMenu("MainMenu");
            else if (level + 1 == GameLevels.NumLevels)
                Components.Add(credits = new Credits(this));
            else if (Guide.IsTrialMode && level + 1 >= 4)
                ShowMenu("SelectLevel");
            else
                StartMatch(level + 1);
        }

        void ShowMenu(string screen)
        {
            // Turns the menu back on, since StartMatch hid it.
            menu.Enabled = menu.Visible = true;
            menu.MoveTo(screen);
        }

        void StartMatch(int level)
        {
            // The match shares the camera, billboard, ball, players, skin manager and allInput
            // with the rest of the game.
            Components.Add(match = new Match(this, GameLevels.GetLevel(level), camera, billboard, ball, players, skinManager, allInput));
            match.HideAll = false;
            billboard.SetMatch(match);
            // The menu neither updates nor draws during a match.
            menu.Enabled = menu.Visible = false;
        }

        /// <summary>
        /// Until a match exists and is ready, the screen is cleared black and only the components
        /// are drawn. Once it is ready, the scoreboard is drawn before the clear, and DrawScene
        /// later uses billboard.Frame as the big screen's texture.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            if (match != null && match.Ready)
            {
                billboard.DrawScoreboard(gameTime);
                GraphicsDevice.Clear(Color.CornflowerBlue);
                DrawScene(gameTime);
            }
            else
                GraphicsDevice.Clear(Color.Black);
            // Draws the components (menu, credits and others) over the scene.
            base.Draw(gameTime);
        }

        /// <summary>
        /// The match's 3D frame: the stadium, the level's logo and the scoreboard, the shadows on
        /// the pitch, then the blocks, ball, net, windsock, flag, markers, avatar and overlays.
        /// </summary>
        void DrawScene(GameTime gameTime)
        {
            // SpriteBatch drawing elsewhere in the frame leaves its own blend, depth and
            // rasterizer states, so the 3D pass sets these first.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            match.PreDraw(gameTime);
            foreach (PhysicsSkinManager.Type type in Enum.GetValues(typeof(PhysicsSkinManager.Type)))
            {
                // |sin(8t)| runs from 0 to 1 and back every π/8 s (about 0.39 s); at t = 0.1 s,
                // sin 0.8 is about 0.72, so the stands lift by about 0.72. Other skin types stay
                // at 0.
                float jump = type == PhysicsSkinManager.Type.StadiumSkin && CrowdJump ? Math.Abs((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8)) : 0;
                foreach (ModelMesh mesh in stadium[(int)type].Meshes)
                {
                    // Collision-only meshes are never drawn.
                    if (mesh.Name.StartsWith("physics_"))
                        continue;
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        // World is only the jump translation; mesh bone transforms are not applied
                        // here.
                        effect.World = Matrix.CreateTranslation(0, jump, 0);
                        effect.View = camera.View;
                        effect.Projection = camera.Projection;
                        // The default light rig is enabled, then ambient, key light and specular
                        // are replaced; the other two default lights keep their values.
                        effect.EnableDefaultLighting();
                        effect.AmbientLightColor = vAmbient;
                        effect.DirectionalLight0.Direction = vLightDirection;
                        effect.DirectionalLight0.DiffuseColor = vDiffuse;
                        effect.SpecularColor = vPitchSpecular;
                        effect.SpecularPower = pitchSpecularPower;
                    }
                    mesh.Draw();
                }
            }
            // The level texture lies flat on the pitch as a 16 by 16 quad (2 by 2, scaled by 8),
            // raised 0.02 above the ground.
            DrawQuad(match.LevelTexture, Matrix.CreateScale(8) * Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateTranslation(0, 0.02f, 0));
            // The scoreboard frame is a 24 by 24 upright quad, 16 up and 100 back.
            DrawQuad(billboard.Frame, Matrix.CreateScale(12, 12, 1) * Matrix.CreateTranslation(0, 16, -100));

            // Flattens geometry along the light onto the plane y = 0.03 (normal up, d = -0.03),
            // just above the 0.02 logo quad.
            Matrix shadow = Matrix.CreateShadow(-vLightDirection, new Plane(Vector3.Up, -0.03f));
            // Shadows are depth-tested but write no depth, so later geometry still draws over
            // them.
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            match.collisionCubes.DrawShadow(camera, shadow);
            ball.DrawShadow(shadow);
            goalNet.DrawShadow(camera, shadow);
            match.DrawShadow(camera, shadow);
            match.DrawActiveAvatarShadow(shadow);

            // Depth writes come back on for the solid objects.
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            match.collisionCubes.Draw(camera);
            ball.DrawBall(camera);
            goalNet.Draw(camera);
            windsock.Draw(camera, Matrix.CreateScale(0.1f) * Matrix.CreateTranslation(-20, 14.8f, -56));
            match.DrawWindsock(camera, windsock);
            // Any AnimatedFlag among the components is drawn here, with the match camera.
            foreach (AnimatedFlag flag in Components.OfType<AnimatedFlag>())
                flag.Draw(camera);
            // Markers and overlays come before the active avatar, and the 2D overlays are drawn
            // last so they sit over everything.
            match.DrawMarkers(gameTime);
            match.DrawOverlays();
            match.DrawActiveAvatar(camera);
            match.Draw2DOverlays(gameTime);
        }

        /// <summary>
        /// A 2 by 2 quad in its own XY plane, drawn as a two-triangle strip. The texture v runs
        /// downward with y, so the image stays upright; a new vertex array is built on each call.
        /// </summary>
        void DrawQuad(Texture2D texture, Matrix world)
        {
            VertexPositionTexture[] quad =
            {
                new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 1)),
            };
            quadEffect.Texture = texture;
            quadEffect.World = world;
            quadEffect.View = camera.View;
            quadEffect.Projection = camera.Projection;
            // The pass must be applied after the parameters are set, or the draw would use the
            // previous values.
            quadEffect.CurrentTechnique.Passes[0].Apply();
            GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, quad, 0, 2);
        }
    }
}
