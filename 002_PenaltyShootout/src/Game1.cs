/*
 * The start of the game: a 1280x720 window, the input components, the save data, the levels, the
 * physics, the scene shared by the menus and the match, and the menu screens, with the title
 * screen first.
 */
using System;
using System.Collections.Generic;
using JigLibX.Collision;
using JigLibX.Physics;
using Lutas;
using Lutas.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PenaltyShootout.Menu;

namespace PenaltyShootout
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public static SimpleInput[] Input = new SimpleInput[InputManager.NumControllers];

        public static Vector3 vAmbient = new Vector3(0.45f, 0.45f, 0.5f);
        public static Vector3 vDiffuse = new Vector3(0.8f, 0.8f, 0.75f);
        public static Vector3 vLightDirection = Vector3.Normalize(new Vector3(-0.5f, -1, -0.6f));
        public static Vector3 vPitchSpecular = new Vector3(0.2f, 0.2f, 0.2f);
        public static float pitchSpecularPower = 16;
        public static Vector2 TextShadowDistance = new Vector2(2, 2);
        public static Color TextShadowColour = new Color(0, 0, 0, 128);

        public bool CrowdJump { get; set; }

        GraphicsDeviceManager graphics;
        SimpleInput allInput;
        GUIManager menu;
        PhysicsSystem physics;
        PhysicsSkinManager skinManager;
        Model[] stadium = new Model[4];
        Camera camera;
        Ball ball;
        Billboard billboard;
        List<Player> players = new List<Player>();
        SelectAvatar selectAvatar;
        Match match;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";

            Components.Add(new InputManager(this, InputManager.EnabledInput.Keyboard | InputManager.EnabledInput.Controller));
            for (int i = 0; i < Input.Length; i++)
                Components.Add(Input[i] = new SimpleInput(this, (PlayerIndex)i));
            Components.Add(allInput = new SimpleInput(this, (PlayerIndex)(-1)));
        }

        protected override void Initialize()
        {
            SaveData.CreateSaveDataObject(this);
            GameLevels.LoadLevels(Content);

            physics = new PhysicsSystem();
            physics.CollisionSystem = new CollisionSystem();
            skinManager = new PhysicsSkinManager();

            Components.Add(camera = new Camera(this));
            Components.Add(ball = new Ball(this, camera));
            Components.Add(billboard = new Billboard(this));
            for (int i = 0; i < Input.Length; i++)
            {
                Player player = new Player() { PlayerNo = i, ControllerID = -1, Enabled = false };
                Components.Add(player.Avatar = new Avatar(this, camera, -1, ball));
                players.Add(player);
            }
            Components.Add(menu = new GUIManager(this, allInput));

            base.Initialize();
        }

        protected override void LoadContent()
        {
            foreach (PhysicsSkinManager.Type type in Enum.GetValues(typeof(PhysicsSkinManager.Type)))
            {
                Model model = stadium[(int)type] = Content.Load<Model>("Stadium\\" + type);
                Matrix[] bones = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(bones);
                foreach (ModelMesh mesh in model.Meshes)
                    if (mesh.Name.StartsWith("physics_"))
                        skinManager.Get(type).AddPhysics(mesh, ref bones[mesh.ParentBone.Index], (int)MaterialTable.MaterialID.NormalNormal);
                physics.CollisionSystem.AddCollisionSkin(skinManager.Get(type));
            }
            players.ForEach(player => { player.Avatar.PreLoadAnim(CustomAnimation.Kick); player.Avatar.PreLoadAnim(CustomAnimation.Walk); });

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
            SoundManager.instance.Update();
            if (match == null && selectAvatar.Finished)
                StartMatch(menu.GetData<int>("Level"));
            physics.Integrate((float)gameTime.ElapsedGameTime.TotalSeconds);
            base.Update(gameTime);
        }

        void StartMatch(int level)
        {
            Components.Add(match = new Match(this, GameLevels.GetLevel(level), camera, billboard, ball, players, skinManager, allInput));
            match.HideAll = false;
            billboard.SetMatch(match);
            menu.Enabled = menu.Visible = false;
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}
