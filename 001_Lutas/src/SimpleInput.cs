/*
 * Turns keyboard and gamepad state into a fixed set of logical actions, each bound to one key and
 * two gamepad buttons. On every Update in which no delay is counting down, it reads the shared
 * InputManager.Input snapshot. It then recomputes each action's held flag and whether the action
 * was up on the previous poll, and combines the thumbsticks with the arrow keys. Callers query the
 * actions afterwards: ButtonHeld gives the current state and ButtonPressed the frame a press
 * starts. Initialize must run before any query, since it builds the action table.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using System.Collections.Generic;

#endregion

namespace Lutas
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class SimpleInput : GameComponent
    {
        /// <summary>
        /// 按键。所有操作都应当通过这里的按键来对应完成。
        /// </summary>
        public enum KeyAction { Continue, Back, Next, Previous, Up, Down, Left, Right, TriggerLeft, TriggerRight, A, B, X, Y, Pause, MainMenu, Restart, Purchase, BuyWithStart,
            /// <summary>
            /// Aliases share the value of a base action, so querying Fire or Confirm reads the
            /// Continue entry and C reads Down; only the base values have table entries.
            /// </summary>
            Action = Continue, Advance = Continue, Select = Continue, Confirm = Continue, MenuConfirm = Continue, AcceptMenu = Continue, Fire = Continue, HitBall = Continue, Enter = Continue, Yes = Continue,
            Cancel = Back, MenuBack = Back, No = Back, MoveUp = Up, MenuUp = Up, MoveDown = Down, MenuDown = Down, C = Down, MoveLeft = Left, GestureLeft = Left, MoveRight = Right, GestureRight = Right,
            BackScreen = Previous, NextScreen = Next };

        /// <summary>
        /// Binding and edge state for one action, changed in place by Update and by the
        /// two-argument ButtonPressed.
        /// </summary>
        private class KeyPress
        {
            /// <summary>
            /// True when the action was up on the previous poll; together with isKeyDown it marks
            /// the first frame of a press.
            /// </summary>
            public bool wasKeyReleased;
            public bool isKeyDown;
            public Keys key;
            public Buttons button1;
            public Buttons button2;
            public bool atLeastOneControllerPressed;
            /// <summary>
            /// Pad index that last pressed the action, 0 when the keyboard did, and -1 until
            /// anything has.
            /// </summary>
            public int lastInteractedControllerID;

            public KeyPress()
            {
                wasKeyReleased = true;
                isKeyDown = false;

                atLeastOneControllerPressed = false;
                lastInteractedControllerID = -1;
            }
        }

        /// <summary>
        /// Has no keys down; used when this instance does not read the keyboard, so every key test
        /// is false.
        /// </summary>
        public static KeyboardState EmptyState = default(KeyboardState);

        public Vector2 LeftThumbstick { get { return leftThumbstick; } }
        public Vector2 RightThumbstick { get { return rightThumbstick; } }

        /// <summary>
        /// Milliseconds left during which polling is suspended.
        /// </summary>
        private float delay;

        private Vector2 leftThumbstick;
        private Vector2 rightThumbstick;

        //0 for keyboard, -1 for all, 1 for first controller, 2 for second etc...
        private int controllerNumber;

        /// <summary>
        /// Keyed by the int value of the base KeyAction members and filled in Initialize.
        /// </summary>
        private Dictionary<int, KeyPress> dictKeyPresses;

        /// <summary>
        /// Clear pressed buttons for the time specified
        /// </summary>
        /// <param name="delay"></param>
        public void Delay(float delay)
        {
            // Polling stops until this many milliseconds of game time pass; until then the last
            // polled states stay frozen, and Update calls Reset once when the delay runs out.
            this.delay = delay;
        }

        /// <summary>
        /// 获取某一个按键是否被按下。这个按键被按下以后立刻会被设置为“未被按下”。
        /// </summary>
        /// <param name="action">按键。</param>
        /// <returns>若按键被按下则返回<c>true</c>，否则返回<c>false</c>。</returns>
        public bool ButtonPressed(KeyAction action)
        {
            // Does not clear the press, so every caller in the same frame sees it; it turns false
            // at the next poll, because wasKeyReleased then becomes false.
            KeyPress kp;
            if (!dictKeyPresses.TryGetValue((int)action, out kp))
            {
                kp.isKeyDown = false;
                return false;
            }

            //All keys pressed, ButtonPressed only true when just released
            return kp.wasKeyReleased && kp.isKeyDown;
            
        }

        /// <summary>
        /// 获取某一个按键是否被按下。这个按键被按下以后，松开之前不会再次报告为“被按下”。
        /// </summary>
        /// <param name="action">按键。</param>
        /// <param name="controllerID">按下此按键的控制器ID</param>
        /// <returns>若按键被按下则返回<c>true</c>，否则返回<c>false</c>。</returns>
        public bool ButtonPressed(KeyAction action, out int controllerID)
        {
            // controllerID stays -1 whenever false is returned.
            controllerID = -1;
            
            KeyPress kp;
            if (!dictKeyPresses.TryGetValue((int)action, out kp))
            {
                return false;
            }

            

            //All keys pressed, ButtonPressed only true when just released
            if (kp.wasKeyReleased && kp.isKeyDown)
            {
                // Only the first caller per press gets true and the controller ID; clearing
                // wasKeyReleased hides the press from later queries until the action is released
                // and pressed again.
                controllerID = kp.lastInteractedControllerID;
                kp.wasKeyReleased = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取某一个按键是否被按下。这个按键被按下以后会一直保持“被按下”状态，知道松开为止。
        /// </summary>
        /// <param name="action">按键。</param>
        /// <returns>若按键被按下则返回<c>true</c>，否则返回<c>false</c>。</returns>
        public bool ButtonHeld(KeyAction action)
        {
            KeyPress kp;
            if (!dictKeyPresses.TryGetValue((int)action, out kp))
            {
                return false;
            }

            // True on every frame the action is down, including during a delay, when it keeps its
            // last polled value.
            return kp.isKeyDown;
        }

        /// <summary>
        /// After a delay every action looks up and released, so a key still held when polling
        /// resumes counts as a new press: the next Update sets both wasKeyReleased and isKeyDown to
        /// true.
        /// </summary>
        private void Reset()
        {
            foreach (KeyValuePair<int, KeyPress> kp in dictKeyPresses)
            {
                kp.Value.isKeyDown = false;
                kp.Value.wasKeyReleased = true;
            }
        }

        public SimpleInput(Game game, PlayerIndex index)
            : base(game)
        {
            // Stores the PlayerIndex value, which serves as the pad index into
            // InputManager.Input.GP and also decides whether the keyboard is read (only for values
            // of 0 or less).
            controllerNumber = (int)index;
        }

        /// <summary>
        /// Allows the game component to perform any initialization it needs to before starting
        /// to run.  This is where it can query for any required services and load content.
        /// </summary>
        public override void Initialize()
        {
            dictKeyPresses = new Dictionary<int, KeyPress>();
            // One entry per base action; Update and the queries know only these.
            dictKeyPresses.Add((int)KeyAction.Continue, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Back, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Next, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Previous, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Up, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Down, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Left, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Right, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.TriggerLeft, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.TriggerRight, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.A, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.B, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.X, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Y, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Pause, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.MainMenu, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Restart, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.Purchase, new KeyPress());
            dictKeyPresses.Add((int)KeyAction.BuyWithStart, new KeyPress());

            // Several actions share buttons: Start sets Continue, Pause and BuyWithStart together;
            // X sets X, Restart and Purchase; Y sets Y and MainMenu.
            dictKeyPresses[(int)KeyAction.Continue].button1 = Buttons.A;
            dictKeyPresses[(int)KeyAction.Continue].button2 = Buttons.Start;
            dictKeyPresses[(int)KeyAction.Back].button1 = Buttons.Back;
            dictKeyPresses[(int)KeyAction.Back].button2 = Buttons.B;

            dictKeyPresses[(int)KeyAction.Next].button1 = Buttons.RightShoulder;
            // Actions with only one pad button repeat it in both slots so the two-button test
            // still works.
            dictKeyPresses[(int)KeyAction.Next].button2 = Buttons.RightShoulder;

            dictKeyPresses[(int)KeyAction.Previous].button1 = Buttons.LeftShoulder;
            dictKeyPresses[(int)KeyAction.Previous].button2 = Buttons.LeftShoulder;

            dictKeyPresses[(int)KeyAction.Up].button1 = Buttons.DPadUp;
            dictKeyPresses[(int)KeyAction.Up].button2 = Buttons.LeftThumbstickUp;

            dictKeyPresses[(int)KeyAction.Down].button1 = Buttons.DPadDown;
            dictKeyPresses[(int)KeyAction.Down].button2 = Buttons.LeftThumbstickDown;

            dictKeyPresses[(int)KeyAction.Left].button1 = Buttons.DPadLeft;
            dictKeyPresses[(int)KeyAction.Left].button2 = Buttons.LeftThumbstickLeft;

            dictKeyPresses[(int)KeyAction.Right].button1 = Buttons.DPadRight;
            dictKeyPresses[(int)KeyAction.Right].button2 = Buttons.LeftThumbstickRight;

            dictKeyPresses[(int)KeyAction.TriggerLeft].button1 = Buttons.LeftTrigger;
            dictKeyPresses[(int)KeyAction.TriggerLeft].button2 = Buttons.LeftTrigger;

            dictKeyPresses[(int)KeyAction.TriggerRight].button1 = Buttons.RightTrigger;
            dictKeyPresses[(int)KeyAction.TriggerRight].button2 = Buttons.RightTrigger;

            dictKeyPresses[(int)KeyAction.A].button1 = Buttons.A;
            dictKeyPresses[(int)KeyAction.A].button2 = Buttons.A;

            dictKeyPresses[(int)KeyAction.B].button1 = Buttons.B;
            dictKeyPresses[(int)KeyAction.B].button2 = Buttons.B;

            dictKeyPresses[(int)KeyAction.X].button1 = Buttons.X;
            dictKeyPresses[(int)KeyAction.X].button2 = Buttons.X;

            dictKeyPresses[(int)KeyAction.Y].button1 = Buttons.Y;
            dictKeyPresses[(int)KeyAction.Y].button2 = Buttons.Y;

            dictKeyPresses[(int)KeyAction.Pause].button1 = Buttons.Start;
            dictKeyPresses[(int)KeyAction.Pause].button2 = Buttons.Start;

            dictKeyPresses[(int)KeyAction.MainMenu].button1 = dictKeyPresses[(int)KeyAction.MainMenu].button2 = Buttons.Y;
            dictKeyPresses[(int)KeyAction.Restart].button1 = dictKeyPresses[(int)KeyAction.Restart].button2 = Buttons.X;
            dictKeyPresses[(int)KeyAction.Purchase].button1 = dictKeyPresses[(int)KeyAction.Purchase].button2 = Buttons.X;
            dictKeyPresses[(int)KeyAction.BuyWithStart].button1 = dictKeyPresses[(int)KeyAction.BuyWithStart].button2 = Buttons.Start;
            
            // Keyboard binding, one key per action; B is shared by Purchase and BuyWithStart.
            dictKeyPresses[(int)KeyAction.Continue].key = Keys.Space;
            dictKeyPresses[(int)KeyAction.Back].key = Keys.Escape;
            dictKeyPresses[(int)KeyAction.Next].key = Keys.OemPeriod;
            dictKeyPresses[(int)KeyAction.Previous].key = Keys.OemComma;
            dictKeyPresses[(int)KeyAction.Up].key = Keys.Up;
            dictKeyPresses[(int)KeyAction.Down].key = Keys.Down;
            dictKeyPresses[(int)KeyAction.Left].key = Keys.Left;
            dictKeyPresses[(int)KeyAction.Right].key = Keys.Right;
            dictKeyPresses[(int)KeyAction.TriggerLeft].key = Keys.N;
            dictKeyPresses[(int)KeyAction.TriggerRight].key = Keys.M;
            dictKeyPresses[(int)KeyAction.A].key = Keys.K;
            dictKeyPresses[(int)KeyAction.B].key = Keys.L;
            dictKeyPresses[(int)KeyAction.X].key = Keys.J;
            dictKeyPresses[(int)KeyAction.Y].key = Keys.I;
            dictKeyPresses[(int)KeyAction.Pause].key = Keys.P;
            dictKeyPresses[(int)KeyAction.MainMenu].key = Keys.H;
            dictKeyPresses[(int)KeyAction.Restart].key = Keys.R;
            dictKeyPresses[(int)KeyAction.Purchase].key = Keys.B;
            dictKeyPresses[(int)KeyAction.BuyWithStart].key = Keys.B;

            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            if (delay <= 0)
            {
                // With a positive controllerNumber the empty state is used, so keys never count
                // for that player.
                KeyboardState ks = controllerNumber <= 0 ? InputManager.Input.KB : EmptyState;
                int i;

                // -1 sums the sticks of every pad, so two pads pushed fully right give an X of 2.
                if (controllerNumber == -1)
                {
                    leftThumbstick = Vector2.Zero;
                    rightThumbstick = Vector2.Zero;
                    for (i = 0; i < InputManager.Input.GP.Length; i++)
                    {
                        leftThumbstick += InputManager.Input.GP[i].ThumbSticks.Left;
                        rightThumbstick += InputManager.Input.GP[i].ThumbSticks.Right;
                    }
                }
                else
                {
                    leftThumbstick = InputManager.Input.GP[controllerNumber].ThumbSticks.Left;
                    rightThumbstick = InputManager.Input.GP[controllerNumber].ThumbSticks.Right;
                }

                // Arrow keys overwrite stick components with full deflection; if opposite arrows
                // are both held, Down and Right win because they are checked later.
                if (ks.IsKeyDown(Keys.Up))
                    leftThumbstick.Y = 1.0f;
                if (ks.IsKeyDown(Keys.Down))
                    leftThumbstick.Y = -1.0f;
                if (ks.IsKeyDown(Keys.Left))
                    leftThumbstick.X = -1.0f;
                if (ks.IsKeyDown(Keys.Right))
                    leftThumbstick.X = 1.0f;


                foreach (KeyPress kp in dictKeyPresses.Values)
                {
                    // Records whether the action was up on the last poll before recomputing it: an
                    // action held on two polls makes this false, so ButtonPressed is true only on
                    // the first.
                    kp.wasKeyReleased = !kp.isKeyDown;

                    kp.isKeyDown = false;
                    //Some key pressed, but was it released?

                    if (controllerNumber == -1)
                    {
                        // The first pad by index with either bound button down claims the press.
                        for (i = 0; i < InputManager.Input.GP.Length; i++)
                        {
                            GamePadState gp = InputManager.Input.GP[i];
                            if (gp.IsButtonDown(kp.button1) || gp.IsButtonDown(kp.button2))
                            {
                                kp.isKeyDown = true;
                                kp.lastInteractedControllerID = i;
                                break;
                            }
                        }
                    }
                    else if (InputManager.Input.GP[controllerNumber].IsButtonDown(kp.button1) || InputManager.Input.GP[controllerNumber].IsButtonDown(kp.button2))
                    {
                        kp.isKeyDown = true;
                        kp.lastInteractedControllerID = controllerNumber;
                    }
                    
                    // The keyboard is tested last, so when both a pad and a key hold an action,
                    // the reported ID is 0.
                    if (ks.IsKeyDown(kp.key))
                    {
                        kp.isKeyDown = true;
                        kp.lastInteractedControllerID = 0;
                    }
                }
            }
            else
            {
                // Counts down by elapsed milliseconds: Delay(500) at about 16.7 ms per frame
                // suspends polling for roughly 30 updates, and the flags stay as they were until
                // then.
                delay -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (delay <= 0)
                    Reset();
            }

            base.Update(gameTime);
        }
    }
}
