namespace Lutas
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Manages the game's input for both keyboard and gamepad.  Each object that needs
    /// these inputs can reference this class without calling the keyboard/gamepad
    /// static functions, which reduces the chance for error and allows the programmer
    /// to change the inputs in only one place.
    /// 
    /// Also allows checking for multiple controllers.
    /// </summary>
    public class InputManager : GameComponent
    {
        [System.Flags]
        public enum EnabledInput { Keyboard = 0x1, Controller = 0x2, Touch = 0x4 };
        public const int NumControllers = 4;
        public KeyboardState KB = new KeyboardState();
        public GamePadState[] GP = new GamePadState[NumControllers];

        #region Members
        EnabledInput enabledInput;
        #endregion
        public static InputManager Input;
        public InputManager(Game game, EnabledInput inputToUse) : base(game)
        {
            Input = this;
            enabledInput = inputToUse;
        }

        public bool IsInputAvailable(int id)
        {
            return id >= 0 && id < NumControllers && GP[id].IsConnected;
        }

        public int NumAvailableControllers
        {
            get
            {
                int n = 0;
                for (int i = 0; i < InputManager.NumControllers; i++)
                {
                    if (GP[i].IsConnected)
                        n++;
                }
                return n;
            }
        }

        public override void Initialize()
        {
            for (int i = 0; i < InputManager.NumControllers; i++)
                GP[i] = new GamePadState();

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            if ((enabledInput & EnabledInput.Keyboard) == EnabledInput.Keyboard)
                KB = Keyboard.GetState();

            if ((enabledInput & EnabledInput.Controller) == EnabledInput.Controller)
            {
                GP[0] = GamePad.GetState(PlayerIndex.One);
                GP[1] = GamePad.GetState(PlayerIndex.Two);
                GP[2] = GamePad.GetState(PlayerIndex.Three);
                GP[3] = GamePad.GetState(PlayerIndex.Four);
            }

            base.Update(gameTime);
        }
    }
}
