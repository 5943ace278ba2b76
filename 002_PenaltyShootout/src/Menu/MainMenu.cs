/*
 * Runs the title screen as a three-phase animation: the logo pulses in scale, then eases toward
 * its resting spot while spinning, and only then do three menu strips slide in from off-screen.
 * OnResume rebuilds all of this state each time the screen returns. Update advances the phase,
 * starts the save-data load and handles Up, Down and Advance, while Draw renders the logo, the
 * strips and two spinning balls beside the selected strip. LoadContent must run before OnResume,
 * which reads the logo texture's size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;

using Lutas;
using Lutas.GUI;

namespace PenaltyShootout.Menu
{
    public class MainMenu : Screen
    {
        /// <summary>
        /// Phases only move forward, LogoShake to LogoToCorner to LogoAtCorner, and OnResume puts
        /// the screen back to LogoShake.
        /// </summary>
        private enum State { LogoShake, LogoToCorner, LogoAtCorner }

        /// <summary>
        /// Slide-in duration for the menu strips, in the same milliseconds as the dt that Update
        /// subtracts from each TimeLeft.
        /// </summary>
        private const float TransitionTime = 800;

        private State state;
        private bool saveDataLoaded = false;

        private Game game;
        private Texture2D textLogo;
        private MenuItem[] menuItems = new MenuItem[3];
        private RotatedTextItem rotatedTextureInfo;
        private int selectedItem;
        private float ballRotation;
        private Texture2D texMenu1;

        private Texture2D texBall;
        private Vector2 logoDest;
        
        public override bool AcceptDefaultBackButton { get { return false; } }

        public MainMenu(Game game)
            : base("MainMenu")
        {
            this.game = game;
            this.state = State.LogoShake;
        }

        public override void LoadContent(ContentManager content)
        {
            textLogo = content.Load<Texture2D>(@"Menu\textLogo");
            texMenu1 = content.Load<Texture2D>(@"Menu\MenuText1");
            texBall = content.Load<Texture2D>(@"Menu\BallSmall");
            base.LoadContent(content);
        }

        public override void OnResume()
        {
            SoundManager.instance.PlayMenuMusic();
            state = State.LogoShake;
            // Drawing uses this centre as origin, so adding it to (375,141) puts the logo's
            // top-left corner at (375,141) while letting it scale and spin about its middle.
            Vector2 origin = new Vector2(textLogo.Width / 2, textLogo.Height / 2);
            rotatedTextureInfo = new RotatedTextItem()
            {
                pos = new Vector2(375,141) + origin,
                origin = origin,
                scalePulse = new Pulse(1),
            };
            rotatedTextureInfo.scalePulse.AddAction(Pulse.ActionType.Pause, 100, 0.8f);
            rotatedTextureInfo.scalePulse.AddAction(Pulse.ActionType.Pause, 100, 1.5f);
            rotatedTextureInfo.scalePulse.AddAction(Pulse.ActionType.Pause, 150, 1f);
            rotatedTextureInfo.rotationPulse = new Pulse(0);
            rotatedTextureInfo.rotationPulse.AddAction(Pulse.ActionType.Pause, 50, -MathHelper.Pi / 4);
            rotatedTextureInfo.rotationPulse.AddAction(Pulse.ActionType.Pause, 750, MathHelper.TwoPi);
            rotatedTextureInfo.rotationPulse.AddAction(Pulse.ActionType.Pause, 200, MathHelper.TwoPi);
            rotatedTextureInfo.rotationPulse.AddAction(Pulse.ActionType.Pause, 200, MathHelper.TwoPi);

            // Marks save data as not loaded, so the check at the top of Update starts a fresh load
            // after each resume.
            SaveData.ResetLoadedState();

            logoDest = new Vector2(rotatedTextureInfo.pos.X, 180);
            // Shifts all three strips down together: 103, 206 and 309 plus 230 give rows at 333,
            // 436 and 539, or 278, 381 and 484 in trial mode, where the third strip is shown.
            int yAdj = 230;
            if (Guide.IsTrialMode)
                yAdj = 175;
            // Each strip starts off-screen (left, right, below), and texRect picks a 500x100 band
            // of the menu texture; the second strip uses the band at y 200 and the third the band
            // at y 100.
            menuItems[0] = new MenuItem()
            {
                dest = new Vector2(390, 103 + yAdj),
                texRect = new Rectangle(0, 0, 500, 100),
                pos = new Vector2(-500, 103 + yAdj),
                TimeLeft = TransitionTime,
            };
            menuItems[1] = new MenuItem()
            {
                dest = new Vector2(390, 206 + yAdj),
                texRect = new Rectangle(0, 200, 500, 100),
                pos = new Vector2(1280, 206 + yAdj),
                TimeLeft = TransitionTime,
            };
            menuItems[2] = new MenuItem()
            {
                dest = new Vector2(390, 309 + yAdj),
                texRect = new Rectangle(0, 100, 500, 100),
                pos = new Vector2(390, 1000),
                TimeLeft = TransitionTime,
            };
            base.OnResume();
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (!SaveData.IsLoaded && !SaveData.Active)
                SaveData.Load();

            if(!Guide.IsTrialMode)
            {
                // Outside trial mode the third strip's target is y 1000, off-screen, and a
                // selection of it falls back to the first item.
                menuItems[2].dest = new Vector2(390, 1000);
                if (selectedItem > 1)
                    selectedItem = 0;
            }

            switch (state)
            {
                case State.LogoShake:
                    rotatedTextureInfo.scalePulse.Update(dt);
                    if (rotatedTextureInfo.scalePulse.Completed)
                    {
                        // This follow-up scale pulse runs during LogoToCorner and must complete,
                        // together with the rotation pulse, before the menu strips start moving.
                        rotatedTextureInfo.scalePulse = new Pulse(1);
                        rotatedTextureInfo.scalePulse.AddAction(Pulse.ActionType.To, 0.5f, 1f);
                        rotatedTextureInfo.scalePulse.AddAction(Pulse.ActionType.Pause, 1000, 0.75f);
                        state = State.LogoToCorner;
                    }
                    break;
                case State.LogoToCorner:
                    // Vector2.SmoothStep with 0.1 interpolates by 0.1²×(3−2×0.1)=0.028, so each
                    // frame closes about 2.8% of the remaining distance instead of following a
                    // fixed timeline.
                    rotatedTextureInfo.pos = Vector2.SmoothStep(rotatedTextureInfo.pos, logoDest, 0.1f);
                    rotatedTextureInfo.scalePulse.Update(dt);
                    rotatedTextureInfo.rotationPulse.Update(dt);
                    if (rotatedTextureInfo.scalePulse.Completed && rotatedTextureInfo.rotationPulse.Completed)
                    {
                        // Starting from the current angle minus one full turn draws the same
                        // orientation while bringing the value back down before the idle sway.
                        rotatedTextureInfo.rotationPulse = new Pulse(rotatedTextureInfo.rotationPulse.Value - MathHelper.TwoPi);
                        rotatedTextureInfo.rotationPulse.AddAction(Pulse.ActionType.Set, 0, 0);
                        rotatedTextureInfo.rotationPulse.AddAction(Pulse.ActionType.Pause, 1250, -MathHelper.PiOver4/4);
                        rotatedTextureInfo.rotationPulse.AddAction(Pulse.ActionType.Pause, 1250, MathHelper.PiOver4/4);
                        rotatedTextureInfo.rotationPulse.AddAction(Pulse.ActionType.Sin, 1, 0);
                        state = State.LogoAtCorner;
                    }
                    break;
                case State.LogoAtCorner:
                    rotatedTextureInfo.rotationPulse.Update(dt);
                    for (int i = 0; i < menuItems.Length; i++)
                    {
                        menuItems[i].TimeLeft -= dt;
                        // The lerp amount grows as TimeLeft falls: after 200 of the 800 ms a strip
                        // covers a quarter of its remaining distance that frame, and when TimeLeft
                        // reaches 0 the amount is 1, landing it on dest.
                        menuItems[i].pos = Vector2.Lerp(menuItems[i].pos, menuItems[i].dest, (TransitionTime - menuItems[i].TimeLeft) / TransitionTime);
                    }
                    break;
            }
            ballRotation = MathHelper.WrapAngle(ballRotation + 0.001f * dt);   
            
            if (DefaultInput.ButtonPressed(SimpleInput.KeyAction.Down))
            {
                selectedItem++;
                // The highest allowed index is Length minus skip: 3−1=2 in trial mode, 3−2=1
                // otherwise. The swoosh plays only when the selection actually moved.
                int skip = 1;
                if (!Guide.IsTrialMode)
                    skip++;
                if (selectedItem > menuItems.Length - skip)
                    selectedItem = menuItems.Length - skip;
                else
                    SoundManager.instance.PlaySound("MenuSwoosh");
            }
            if (DefaultInput.ButtonPressed(SimpleInput.KeyAction.Up))
            {
                selectedItem--;
                if (selectedItem < 0)
                    selectedItem = 0;
                else
                    SoundManager.instance.PlaySound("MenuSwoosh");
            }
            int pi;
            if (DefaultInput.ButtonPressed(SimpleInput.KeyAction.Advance, out pi))
            {
                switch (selectedItem)
                {
                    case 0:
                        SoundManager.instance.PlaySound("MenuConfirm");
                        // The confirm sound plays even while save data is still loading, but the
                        // move to SelectLevel happens only once it has loaded.
                        if (SaveData.IsLoaded)
                        Manager.MoveTo("SelectLevel");
                        break;
                    case 1:
                        game.Exit();
                        break;
                    case 2:
                        if (Guide.IsTrialMode)
                            Helpers.ShowBuyMenu(game, (PlayerIndex)pi, Game1.Input[pi]);
                        break;
                }
            }
            
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(textLogo, rotatedTextureInfo.pos, null, Color.White, rotatedTextureInfo.rotationPulse.Value, rotatedTextureInfo.origin, rotatedTextureInfo.scalePulse.Value, SpriteEffects.None, 0);
            foreach(MenuItem mi in menuItems)
                spriteBatch.Draw(texMenu1, mi.pos, mi.texRect, Color.White);

            // Balls flank the selected strip 40 px beyond its 500-wide right edge and 40 px before
            // its left edge, both at y+50, the strip's vertical middle; (64,64) is the point they
            // spin about at half scale.
            spriteBatch.Draw(texBall, new Vector2((menuItems[selectedItem].pos.X + 500) + 40, menuItems[selectedItem].pos.Y + 50), null, Color.White, ballRotation, new Vector2(64, 64), 0.5f, SpriteEffects.None, 0);
            spriteBatch.Draw(texBall, new Vector2((menuItems[selectedItem].pos.X + 0) - 40, menuItems[selectedItem].pos.Y + 50), null, Color.White, ballRotation, new Vector2(64, 64), 0.5f, SpriteEffects.None, 0);
            base.Draw(spriteBatch);
        }

        /// <summary>
        /// Being structs, these are edited in place through the array element or the
        /// rotatedTextureInfo field; editing a copy held in a local would leave what Draw reads
        /// unchanged.
        /// </summary>
        struct MenuItem
        {
            public Vector2 dest;
            public Vector2 pos;
            public Rectangle texRect;
            public float TimeLeft;
        }
        struct RotatedTextItem
        {
            public Vector2 pos;
            public Vector2 origin;
            public Pulse scalePulse;
            public Pulse rotationPulse;
        }
    }
}
