#region File Description
//-----------------------------------------------------------------------------
// PauseMenu.cs
//
// Maintains userdefined options
// Only increase DrawOrder, there is no other rendering order

// 2012-6-12
// sound added to changing and confirming option
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Lutas;
using Lutas.GUI;
#endregion

namespace PenaltyShootout
{
    /// <summary>
    /// A pause menu that rises from below, lets the player move a rotating ball between up to three
    /// menu items, and reports the confirmed choice through CurrentState and SelectedItem.
    /// </summary>
    public class PauseMenu : DrawableGameComponent
    {
        #region Public methods

        /// <summary>
        /// Wraps each string in a plain MenuOption whose selected and unselected text are the same;
        /// the result has one entry per input string.
        /// </summary>
        public static MenuOption[] DefaultMenuFromStrings(string[] options)
        {
            MenuOption[] newoptions = new MenuOption[options.Length];
            for (int i = 0; i != options.Length; ++i)
            {
                newoptions[i] = new MenuOption(options[i]);
            }
            return newoptions;
        }

        #endregion

        #region Embedded classes
        /// <summary>
        /// Holds the text shown for an option when it is selected and when it is not; this base
        /// class uses one text for both.
        /// </summary>
        public class MenuOption
        {
            public string selected;
            public string notSelected;

            public MenuOption(string itsName)
            {
                ChangeName(itsName);
            }

            /// <summary>
            /// Protected so subclasses can replace the displayed text; it always sets both strings
            /// to the same value.
            /// </summary>
            protected void ChangeName(string itsName)
            {
                selected = itsName;
                notSelected = itsName;
            }
        }

        public class ToggleMenuOption : MenuOption
        {
            string name;
            string on;
            string off;
            bool isOn;

            /// <summary>
            /// The base constructor first shows the bare name, then SetVisibleString replaces it
            /// with "name: " followed by the on or off string.
            /// </summary>
            public ToggleMenuOption(string itsName, string onString, string offString, bool current)
                : base(itsName)
            {
                on = onString;
                off = offString;
                isOn = current;
                name = itsName;
                SetVisibleString();
            }
            public bool IsOn
            {
                get { return isOn; }
            }
            void SetVisibleString()
            {
                ChangeName(name + ": " + (isOn ? on : off));
            }

            /// <summary>
            /// Flipping the flag rebuilds the displayed text, so the label always matches IsOn.
            /// </summary>
            public void Toggle()
            {
                isOn = !isOn;
                SetVisibleString();
            }
        }

        enum MenuType
        {
            Return, Toggle
        }

        /// <summary>
        /// One animated menu entry: pos is where it is drawn now, dest is where it is heading,
        /// texRect is the region cut from the menu texture, and TimeLeft is the milliseconds left
        /// in its slide-in.
        /// </summary>
        struct MenuItem
        {
            public Vector2 dest, pos;
            public Rectangle texRect;
            public float TimeLeft;
        }

        /// <summary>
        /// Enter slides the panel and items in, SelectItem waits for input, Exit pulls the panel
        /// downward, and Finished means a choice was confirmed or the exit completed.
        /// </summary>
        public enum State
        {
            Enter,
            SelectItem,
            Exit,
            Finished
        }

        #endregion

        #region Fields and properties
        public State CurrentState
        {
            get { return state; }
        }
        public int SelectedItem
        {
            get { return selectedItem; }
        }

        /// <summary>
        /// Limits for selectedScaleSize, which UpdatedSelectedText bounces back and forth between.
        /// </summary>
        const float MaxScale = 1.1f;
        const float MinScale = 0.9f;
        /// <summary>
        /// Slide-in duration of each menu item, in milliseconds.
        /// </summary>
        const float TransitionTime = 800;
        const float HorizontalTolerance = 5;

        /// <summary>
        /// Panel launch: it starts moving up at 2000 units/s and is pulled down at 2500 units/s²,
        /// so it rises for 0.8 s before falling back toward its destination.
        /// </summary>
        const float InitialAccelerationY = 2500;
        const float InitialVelocity = -2000;
        const int textXOffset = 20;
        const int textYOffset = 0;

        SpriteBatch spriteBatch;
        Texture2D texPauseMenu, texOverlay;
        SpriteFont spriteFont;
        Rectangle overlayRect;


        readonly int NumItems;
        MenuOption[] menuOptions;
        /// <summary>
        /// Exactly three items. Initialize fills them, and the selection index is kept between 0
        /// and 2.
        /// </summary>
        MenuItem[] menuItems = new MenuItem[3];

        float ballRotation;
        Texture2D texBall, texMenu;
        State state;

        float selectedScaleSize = 1;
        float scaleChange = 0.0009f;

        int selectedItem;
        int cancelSelection;
        bool allowBuyNow;

        /// <summary>
        /// Panel motion state, integrated by ResolveMovement. The Y motion decides when Enter and
        /// Exit end.
        /// </summary>
        Vector2 destination, position, acceleration, velocity;
		PulseButton buyButton;
        int textHeightDifference;
        int MaxX;
        Vector2 buyMenuCoords;
        SimpleInput input;
        #endregion

        #region Initialization

        public PauseMenu(Game game, SpriteBatch spBatch, Texture2D pauseMenu, SpriteFont font, MenuOption[] options,
            Vector2 dest, SimpleInput input, int height, int acceptCancel, bool acceptBuyNow, Vector2 buyMenuPos)
            : base(game)
        {
            this.spriteBatch = spBatch;
            texPauseMenu = pauseMenu;
            spriteFont = font;
            NumItems = options.Length;
            menuOptions = options;
            cancelSelection = acceptCancel;
            allowBuyNow = acceptBuyNow;
            this.input = input;
            this.destination = dest;
            // The panel starts at Y 750 at the destination's X and is launched upward.
            position = new Vector2(destination.X, 750);
            velocity = new Vector2(0, InitialVelocity);
            acceleration = new Vector2(0, InitialAccelerationY);
            textHeightDifference = height;
            buyMenuCoords = buyMenuPos;

            // DrawOrder decides how this menu is layered against other drawable components.
            this.DrawOrder = ZOrder.PauseMenu;
        }

        public override void Initialize()
        {
            state = State.Enter;
            if (texPauseMenu != null)
            {
                // Usable text width inside the panel texture, leaving textXOffset on each side; it
                // is left at 0 when no texture is given.
                MaxX = texPauseMenu.Width - textXOffset * 2;
            }

            // The items start off screen to the left, right and bottom and slide to x 515, stacked
            // 53 units apart.
            menuItems[0] = new MenuItem
            {
                dest = new Vector2(515, 437),
                texRect = new Rectangle(0, 500, 500, 100),
                pos = new Vector2(-500, 228),
                TimeLeft = TransitionTime
            };
            menuItems[1] = new MenuItem
            {
                dest = new Vector2(515, 490),
                texRect = new Rectangle(0, 300, 500, 100),
                pos = new Vector2(1280, 281),
                TimeLeft = TransitionTime
            };
            // Item 2's start point equals the parked position Update gives it outside trial mode,
            // so in the full game it never comes into view.
            menuItems[2] = new MenuItem
            {
                dest = new Vector2(515, 543),
                texRect = new Rectangle(0, 400, 500, 100),
                pos = new Vector2(390, 1000),
                TimeLeft = TransitionTime
            };
            base.Initialize();
        }

        protected override void LoadContent()
        {
			texBall = Game.Content.Load<Texture2D>(@"Menu\BallSmall");
            texMenu = Game.Content.Load<Texture2D>(@"Menu\MenuText1");
            // A 4x4 all-black texture that Draw stretches over the whole back buffer to dim the
            // game behind the menu.
            texOverlay = new Texture2D(Game.GraphicsDevice, 4, 4);

            Color[] colors = new Color[16];
            for (int i = 0; i < 16; i++)
				colors[i] = Color.Black;
			texOverlay.SetData<Color>(colors);
			overlayRect = new Rectangle(0, 0, Game.GraphicsDevice.PresentationParameters.BackBufferWidth, Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            base.LoadContent();
        }

        /// <summary>
        /// The buy button is a separate entry in Game.Components, so it is removed here explicitly
        /// and does not outlive the menu.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (buyButton != null)
            {
                Game.Components.Remove(buyButton);
            }
            base.Dispose(disposing);
        }
        #endregion

        private void UpdatedSelectedText(GameTime gameTime)
        {
            // The step is scaled by frame time: 0.0009 per ms means going from 1.0 to 1.1 takes
            // about 111 ms. When a limit is crossed the direction flips, so the value can
            // overshoot slightly for one frame.
            selectedScaleSize += scaleChange * ((float)(gameTime.ElapsedGameTime.TotalMilliseconds));
            if (selectedScaleSize > MaxScale)
            {
                scaleChange = -scaleChange;
            }
            if (selectedScaleSize < MinScale)
            {
                scaleChange = -scaleChange;
            }
        }

        /// <summary>
        /// Semi-implicit Euler: velocity is updated before position, so this frame's acceleration
        /// already affects this frame's movement.
        /// </summary>
        private void ResolveMovement(float time)
        {
            // velocity
            velocity += acceleration * time;
            position += velocity * time;

            if (position.Y < destination.Y - 300 && acceleration.Y < 0)
            {
                acceleration.Y *= -1;
            }
            else if (position.Y > destination.Y + 1500 && acceleration.Y < 0)
            {
                acceleration.Y *= -1;
            }

            if (position.X < destination.X - HorizontalTolerance && acceleration.X < 0)
            {
                acceleration.X *= -1;
            }
            else if (position.X > destination.X + HorizontalTolerance && acceleration.X > 0)
            {
                acceleration.X *= -1;
            }
        }

        /// <summary>
        /// Update logic
        /// </summary>
        /// <param name="gameTime">mm</param>
        #region Update
        public override void Update(GameTime gameTime)
        {
            // Overall update note:
            // Allows the game component to update itself.
            // Overriden from DrawableGameComponent and new behaviour added.
            float time = (float)(gameTime.ElapsedGameTime.TotalSeconds);
            // Item slides and the pulse work in milliseconds, while the panel physics works in
            // seconds.
            float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            ResolveMovement(time);

            // interaction with buycomponent
            if (buyButton != null && !Guide.IsTrialMode)
            {
                Game.Components.Remove(buyButton);
                buyButton = null;
            }
            // if !istrialmode, must not be able to buy second part
        if (!Guide.IsTrialMode)
            {
                // remove the buy full game option from the menu
                menuItems[2].dest = new Vector2(390, 1000);
                // With item 2 hidden, a selection left on it falls back to the first item.
                if (selectedItem > 1)
                {
                    selectedItem = 0;
                }
            }


            switch (state)
            {
                // move menu into place
                case State.Enter:
                    {
                        UpdatedSelectedText(gameTime);


                        for (int i = 0; i < menuItems.Length; ++i)
                        {
                            menuItems[i].TimeLeft -= ms;
                            // t rises from 0 as TimeLeft counts down, and each frame lerps from
                            // the current pos rather than the start, so items move fast at first
                            // and slow near dest. On a first 16 ms frame t = 0.02, and an item
                            // covers 2% of its remaining distance.
                            menuItems[i].pos = Vector2.Lerp(menuItems[i].pos, menuItems[i].dest, (TransitionTime - menuItems[i].TimeLeft) / TransitionTime);
                        }

                        // Arrival counts only while the panel moves down (velocity.Y > 0), so
                        // passing the destination on the way up is ignored. Inside the ±20 window
                        // the panel snaps to the destination and stops.
                        if (position.Y > destination.Y - 20 && position.Y < destination.Y + 20 && velocity.Y > 0)
                        {
                            velocity = Vector2.Zero;
                            acceleration = Vector2.Zero;
                            position.Y = destination.Y;
                            state = State.SelectItem;
                        }
                    }
                    break;

                // waiting in here till user input
                case State.SelectItem:
                    UpdatedSelectedText(gameTime);
                    break;

                // move menu out
                case State.Exit:
                {
                    // Acceleration grows by 250 every frame rather than per second, so the exit
                    // speeds up faster at higher frame rates. The menu counts as gone once Y
                    // passes 750.
                    acceleration.Y += 250;
                    if (position.Y > 450.0F + 300)
                    {
                        state = State.Finished;
                    }
                }
                    break;

                // do nothing here
                case State.Finished:
                    break;
            }

            // Global input is updated before the menu's SimpleInput, which the ButtonPressed
            // checks below read.
            Lutas.InputManager.Input.Update(gameTime); // update all inputs (which includes keyboard)
            input.Update(gameTime); // update just avatars
            
            // rotate the current ball indicator
            ballRotation = MathHelper.WrapAngle(ballRotation + 0.001f * ms);

            // C moves down the list. The last item is excluded in trial mode and the last two
            // otherwise, so the highest index is 3 - 1 = 2 in trial mode and 3 - 2 = 1 in the full
            // game. The swoosh plays only when the selection actually moved.
            if (input.ButtonPressed(SimpleInput.KeyAction.C))
            {
                selectedItem++;
                int alwaysHides = 1;
                if (!Guide.IsTrialMode) alwaysHides++;
                if (selectedItem > menuItems.Length - alwaysHides)
                {
                    selectedItem = menuItems.Length - alwaysHides;
                }
                else
                {
                    SoundManager.instance.PlaySound("MenuSwoosh");
                }
            }
            // B moves up the list, clamped at 0; the swoosh plays only when the selection actually
            // moved.
            if (input.ButtonPressed(SimpleInput.KeyAction.B))
            {
                selectedItem--;
                if (selectedItem < 0)
                    selectedItem = 0;
                else
                {
                    SoundManager.instance.PlaySound("MenuSwoosh");
                }
            }
            int player;
            // The out parameter gives the index of the controller that pressed A, which selects
            // the PlayerIndex and the input passed to the buy screen.
            if (input.ButtonPressed(SimpleInput.KeyAction.A, out player))
            {
                SoundManager.instance.PlaySound("MenuConfirm");
                // Items 0 and 1 both end the menu with Finished; the owner tells them apart by
                // reading SelectedItem.
                switch (selectedItem)
                {
                    case 0: // continue game
                        state = State.Finished;
                        break;
                        
                    case 1: // restart match
                        state = State.Finished;
                        break;
                        
                    case 2: // buy
                        // Buying is offered only in trial mode; in the full game, pressing A on
                        // this item does nothing.
                        if (Guide.IsTrialMode)
                        {
                            Helpers.ShowBuyMenu(Game, (PlayerIndex)player, Game1.Input[player]);
                        }
                        break;
                }
            }
            base.Update(gameTime);
        }
        #endregion

        /// <summary>
        /// Draw to screen
        /// </summary>
        /// <param name="gameTime">mm</param>
        #region Draw
        public override void Draw(GameTime gameTime)
        {
#region Sprites
            // sprites
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Tinting the black texture with alpha 200 under alpha blending keeps about 22%
            // (55/255) of the scene behind, darkening it.
            spriteBatch.Draw(texOverlay, overlayRect, new Color(255, 255, 255, 200)); 

            // pause menu base
            // position to center pause menu
            spriteBatch.Draw(texPauseMenu, new Vector2(200, 35), Color.White);

            foreach (MenuItem m in menuItems)
            {
                // Each item is drawn at half its 500x100 source size, 250x50, at its current
                // animated position.
                spriteBatch.Draw(texMenu, new Rectangle((int)m.pos.X, (int)m.pos.Y, 250, 50), m.texRect, Color.White);
            }
            // The ball sits at the selected item's right side (x + 225, y + 25, the vertical
            // centre of the 50-high item), turned about its (64, 64) origin at quarter scale.
            // ballRotation advances 0.001 rad per ms, about one full turn every 6.3 s, and is
            // wrapped to ±π.
            spriteBatch.Draw(texBall, new Vector2(menuItems[selectedItem].pos.X + 250 - 25, menuItems[selectedItem].pos.Y + 25), null, Color.White, ballRotation, new Vector2(64, 64), 0.25f, SpriteEffects.None, 0);
            
            spriteBatch.End();
#endregion
            
            base.Draw(gameTime);
        }
        #endregion
    }
}
