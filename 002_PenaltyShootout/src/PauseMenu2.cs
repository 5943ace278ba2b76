/*
 * Slides a list of menu options up from below the screen toward a destination point, lets the
 * player move a wrapping highlight, and then either flips a toggle option in place or slides the
 * menu back down and leaves the chosen index in SelectedItem. State runs Enter, SelectItem, Exit,
 * Finished, and input is polled only in the first two. Initialize must run before Update or Draw
 * because it creates the scrolling background and, in trial mode, the buy button. A tilted
 * scrolling background follows the menu's vertical position, and the buy button is taken out of
 * the game's components on exit, on dispose, or once trial mode ends.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Lutas.GUI;
using Lutas;

namespace PenaltyShootout
{
    public class PauseMenu2 : DrawableGameComponent
    {
        /// <summary>
        /// Bounds of the pulsing scale of the highlighted option; UpdatedSelectedText reverses the
        /// pulse once the scale passes either bound.
        /// </summary>
        private const float MaxScale = 1.1f;
        private const float MinScale = 0.9f;
        private const float HorizontalTolerance = 5.0f;
        /// <summary>
        /// The entry throw starts at y 750 moving up at 2000 px/s with 2500 px/s² pulling down, so
        /// before any sign flip the menu stops after 0.8 s at y -50 (800 px higher) and then falls
        /// back toward the destination.
        /// </summary>
        private const float InitialAccelerationY = 2500.0f;
        private const float InitialVelocity = -2000.0f;
        /// <summary>
        /// Enter and SelectItem accept input, Exit slides the menu off screen, and Finished does
        /// nothing more.
        /// </summary>
        public enum State
        {
            Enter,
            SelectItem,
            Exit,
            Finished
        }

        /// <summary>
        /// Holds the highlighted and normal text of an option, and the base constructor sets both
        /// to the same string.
        /// </summary>
        public class MenuOption
        {
            public string selected;
            public string notSelected;
            public MenuOption(string itsName)
            {
                ChangeName(itsName);
            }
            protected void ChangeName(string itsName)
            {
                selected = itsName;
                notSelected = itsName;
            }
        };

        enum MenuType
        {
            Return,
            Toggle,
        }

        /// <summary>
        /// Shows "name: on" or "name: off" and flips in place when chosen, without closing the
        /// menu; for example name Music, on "On", off "Off" and current true show "Music: On", then
        /// "Music: Off" after Toggle.
        /// </summary>
        public class ToggleMenuOption : MenuOption
        {
            /// <summary>
            /// The bare name is kept apart because ChangeName overwrites both display strings with
            /// the combined text.
            /// </summary>
            private string name;
            private string on, off;
            private bool isOn;
            public ToggleMenuOption(string itsName, string onString, string offString, bool current)
                : base(itsName)
            {
                on = onString;
                off = offString;
                isOn = current;
                name = itsName;
                SetVisibleString();
            }
            public bool IsOn { get { return isOn; } }
            private void SetVisibleString()
            {
                ChangeName(name + ": " + (isOn ? on : off));
            }
            public void Toggle()
            {
                isOn = !isOn;
                SetVisibleString();
            }
        }

        public State CurrentState { get { return state; } }

        private SpriteBatch spriteBatch;
        private Texture2D texPauseMenu;
        private SpriteFont spriteFont;
        /// <summary>
        /// Fixed at construction and used to wrap the highlight, so later changes to the array
        /// length are not seen.
        /// </summary>
        private readonly int NumItems;
        private MenuOption[] menuOptions;
        private Rectangle buyGameRect;
        private ScrollingBackground scroll;
        private State state;
        private int selectedItem;
        /// <summary>
        /// Returned on MenuBack; if it is not a valid index into menuOptions, Update skips the
        /// toggle check and closes the menu.
        /// </summary>
        private int cancelSelection;
        private bool allowBuyNow;
        private Vector2 destination, position, acceleration, velocity;
        private PulseButton buyButton;
        /// <summary>
        /// Serves both as the vertical step between rows and as the height of each text rectangle.
        /// </summary>
        private int textHeightDifference;
        private bool startButtonReleased;
        private const int textXOffset = 20, textYOffset = 0;
        /// <summary>
        /// Width of each text rectangle, which is the texture width minus 40, and stays 0 when
        /// there is no texture.
        /// </summary>
        private int MaxX;
        private Vector2 buyMenuCoords;

        public int SelectedItem { get { return selectedItem; } }

        /// <summary>
        /// The scale changes by 0.0009 per millisecond, or 0.9 per second, so one sweep from 0.9 to
        /// 1.1 takes about 0.22 s.
        /// </summary>
        private float selectedScaleSize = 1.0f;
        private float scaleChange = 0.0009f;
        /// <summary>
        /// Row that is highlighted now, as opposed to selectedItem, which is only set when a choice
        /// is made.
        /// </summary>
        private int pauseMenuSelected = 0;
        private MoveTimers moveTimes;
        private SimpleInput input;

        /// <summary>
        /// Wraps plain strings as options whose highlighted and normal texts are the same.
        /// </summary>
        public static PauseMenu2.MenuOption[] DefaultMenuFromStrings(string[] options)
        {
            PauseMenu2.MenuOption[] menuOptions = new MenuOption[options.Length];
            for (int i = 0; i != options.Length; i++)
                menuOptions[i] = new MenuOption(options[i]);
            return menuOptions;
        }
        /// <summary>
        /// The menu starts off screen at y 750 on the destination's X and is thrown upward by
        /// Update, while acceptCancel is the index reported when MenuBack is pressed.
        /// </summary>
        public PauseMenu2(Game game, SpriteBatch spBatch, Texture2D pauseMenu, SpriteFont font, MenuOption[] options,
            Vector2 dest, SimpleInput input, int height, int acceptCancel, bool acceptBuyNow, Vector2 buyMenuPos)
            : base(game)
        {
            this.spriteBatch = spBatch;
            this.texPauseMenu = pauseMenu;
            this.spriteFont = font;
            NumItems = options.Length;
            this.menuOptions = options;
            cancelSelection = acceptCancel;
            allowBuyNow = acceptBuyNow;
            this.input = input;
            destination = dest;
            position = new Vector2(destination.X, 750);
            velocity = new Vector2(0, InitialVelocity);
            acceleration = new Vector2(0, InitialAccelerationY);
            textHeightDifference = height;
            buyMenuCoords = buyMenuPos;
            // A draw order of 100 places the menu after components with lower draw order.
            DrawOrder = ZOrder.PauseMenu;
        }

        public override void Initialize()
        {
            pauseMenuSelected = 0;
            state = State.Enter;
            if (texPauseMenu != null)
                MaxX = texPauseMenu.Width - 40;
            // The purchase button exists only when the caller allows it and the game is running as
            // a trial.
            if (allowBuyNow && Guide.IsTrialMode)
            {
                Game.Components.Add(buyButton =
                    new PulseButton(Game, PulseButton.Button.Start, PulseButton.StandardActions, buyMenuCoords));
                // Puts the "Buy Game!" text 60 px right of and 30 px above the button position.
                buyGameRect = new Rectangle((int)buyMenuCoords.X + 60, (int)buyMenuCoords.Y - 30, MaxX, textHeightDifference);
            }
            scroll = new ScrollingBackground(Game, texPauseMenu);
            scroll.Initialize();
            // Gives the background a constant slow horizontal scroll.
            scroll.offsetX = 0.002f;
            scroll.offsetY = 0;
            base.Initialize();
        }

        /// <summary>
        /// Returns the chosen index, cancelSelection on back, or -1 when nothing was chosen this
        /// frame.
        /// </summary>
        private int CheckInput(GameTime gameTime)
        {
            InputManager.Input.Update(gameTime);
            input.Update(gameTime);
            // Stamps Paused once with a time 300 ms ahead, while it still reads zero.
            if (moveTimes.Paused == 0)
            {
                moveTimes.Paused = gameTime.TotalGameTime.TotalMilliseconds + 300;
            }
            // All input is ignored while any GameMessageBox component is present, such as the buy
            // dialog.
            if (Game.Components.OfType<GameMessageBox>().ToArray().Length == 0)
            {
                // Up at row 0 wraps to the last row, and Down at the last row wraps to 0.
                if (input.ButtonPressed(SimpleInput.KeyAction.MenuUp))                
                {
                    pauseMenuSelected--;
                    if (pauseMenuSelected < 0)
                    {
                        pauseMenuSelected = NumItems - 1;
                    }
                }
                if (input.ButtonPressed(SimpleInput.KeyAction.MenuDown))
                {
                    pauseMenuSelected++;
                    if (pauseMenuSelected >= NumItems)
                    {
                        pauseMenuSelected = 0;
                    }
                }
                // Accept is checked after Up and Down, so a move and an accept in the same frame
                // report the row after the move.
                if (input.ButtonPressed(SimpleInput.KeyAction.AcceptMenu))
                {
                    return pauseMenuSelected;
                }
                if (input.ButtonPressed(SimpleInput.KeyAction.MenuBack))
                {
                    return cancelSelection;
                }
                int index;
                // The out index names the pad that pressed, which is passed on as the player who
                // opens the buy menu.
                if (allowBuyNow && Guide.IsTrialMode && input.ButtonPressed(SimpleInput.KeyAction.BuyWithStart, out index))
                {
                    Helpers.ShowBuyMenu(Game, (PlayerIndex)index, Game1.Input[index]);
                }
            }
            return -1;
        }

        protected override void Dispose(bool disposing)
        {
            // Removing the button here keeps it from staying active after the menu is gone.
            if (buyButton != null)
                Game.Components.Remove(buyButton);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Scales the pulse step by frame time so its speed does not depend on frame rate, and
        /// reverses direction once a bound is passed; it can overshoot a bound by one step.
        /// </summary>
        private void UpdatedSelectedText(GameTime gameTime)
        {
            selectedScaleSize = selectedScaleSize + (scaleChange * (float)gameTime.ElapsedGameTime.TotalMilliseconds);
            if (selectedScaleSize > MaxScale)
                scaleChange = -scaleChange;
            if (selectedScaleSize < MinScale)
                scaleChange = -scaleChange;
        }

        /// <summary>
        /// Velocity is updated before position each step, and screen Y grows downward.
        /// </summary>
        private void ResolveMovement(float time)
        {
            velocity += acceleration * time;
            position += velocity * time;
            // The vertical pull reverses above destination minus 300 or below destination plus
            // 1500, so the menu swings around its target until Enter catches it.
            if (position.Y < destination.Y - 300 && acceleration.Y < 0)
                acceleration.Y *= -1.0f;
            if (position.Y > destination.Y + 1500 && acceleration.Y < 0)
                acceleration.Y *= -1.0f;
            if( position.X < destination.X - HorizontalTolerance && acceleration.X < 0)
                acceleration.X *= -1.0f;
            if (position.X > destination.X + HorizontalTolerance && acceleration.X > 0)
                acceleration.X *= -1.0f;
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float) gameTime.ElapsedGameTime.TotalSeconds;
            ResolveMovement(elapsed);
            // Drops the buy button as soon as the game stops being a trial, for example after a
            // purchase made from this menu.
            if (buyButton != null && !Guide.IsTrialMode)
            {
                Game.Components.Remove(buyButton);
                buyButton = null;
            }
            switch (state)
            {
                case (State.Enter):
                    UpdatedSelectedText(gameTime);
                    // The menu is caught only on the way down (positive velocity), and only within
                    // 20 px of the destination, where it is snapped to the target and stopped.
                    if (position.Y > destination.Y - 20 && position.Y < destination.Y + 20 &&
                        velocity.Y > 0)
                    {
                        velocity = Vector2.Zero;
                        acceleration = Vector2.Zero;
                        position.Y = destination.Y;
                        state = State.SelectItem;
                    }
                    // Keeps the background in step with the menu's height at a -30 degree tilt.
                    scroll.SetPoints(position.Y, MathHelper.ToRadians(-30));
                    break;

                case (State.SelectItem):
                    UpdatedSelectedText(gameTime);
                    break;
                case (State.Exit):
                    const float finalAccelerationY = 250.0f;
                    const float maxOffScreenY = 750;
                    // Exit starts with a -4000 pull, and adding 250 per update makes it zero after
                    // 16 updates and downward after that, so the menu first rises, then drops
                    // below 750 and finishes.
                    acceleration.Y += finalAccelerationY;
                    if (position.Y > maxOffScreenY)
                    {
                        state = State.Finished;
                    }
                    scroll.SetPoints(position.Y, MathHelper.ToRadians(-30));
                    break;
                case (State.Finished):
                    break;
            }
            int chosenIndex;
            // Input is also read during the slide-in, so a choice can be made before the menu
            // settles.
            if (state != State.Exit && state != State.Finished)
            {
                if ((chosenIndex = CheckInput(gameTime)) != -1)
                {
                    selectedItem = chosenIndex;
                    ToggleMenuOption toggle = null;
                    // Checks the index first because cancelSelection may not be a valid index into
                    // menuOptions.
                    if (selectedItem < menuOptions.Length)
                        toggle = menuOptions[selectedItem] as ToggleMenuOption;
                    if (toggle != null)
                        toggle.Toggle();
                    else
                    {
                        // The exit throw starts from the destination, moving down at 300 px/s with
                        // a strong upward pull that the Exit state then reverses.
                        position.Y = destination.Y;
                        velocity = new Vector2(0, 300);
                        acceleration = new Vector2(0, -4000);
                        if (buyButton != null)
                        {
                            Game.Components.Remove(buyButton);
                            buyButton = null;
                        }
                        state = State.Exit;
                    }
                }
            }
            scroll.ManualUpdate(gameTime);
            base.Update(gameTime);
        }


        public override void Draw(GameTime gameTime)
        {
            // The background is only drawn when a menu texture was given, while the text is always
            // drawn.
            if (texPauseMenu != null)
                scroll.Draw(gameTime);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            for (int i = 0; i != menuOptions.Length; i++)
            {
                if (i == pauseMenuSelected)
                {
                    // Rows form a diagonal staircase: with textXOffset 20, row 0 starts 350 px
                    // right of position and row 1 starts 515 px right and one row height lower.
                    TextDrawer.DrawScaledText(spriteBatch, spriteFont,
                        menuOptions[i].selected,
                        new Rectangle((int)position.X + textXOffset + ((i + 2) * 165), (int)position.Y + textHeightDifference * i, MaxX, textHeightDifference),
                        TextHorizontalAlignment.LEFT, TextVerticalAlignment.TOP, new Color(188, 155, 38), selectedScaleSize, false);
                }
                else
                {
                    TextDrawer.DrawText(spriteBatch, spriteFont,
                        menuOptions[i].notSelected,
                        new Rectangle((int)position.X + textXOffset + ((i + 2) * 165), (int)position.Y + textHeightDifference * i, MaxX, textHeightDifference),
                        TextHorizontalAlignment.LEFT, TextVerticalAlignment.TOP, new Color(188, 155, 38));
                }
            }
            // This check runs every frame, so the text disappears once the trial ends.
            if (allowBuyNow && Guide.IsTrialMode)
            {
                TextDrawer.DrawText(spriteBatch, spriteFont,
                    "Buy Game!",
                    buyGameRect, TextHorizontalAlignment.LEFT, TextVerticalAlignment.TOP, new Color(188, 155, 38));
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }

    }
}
