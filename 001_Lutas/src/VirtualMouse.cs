using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Lutas
{
    public class VirtualMouse : GameComponent
    {
        struct MouseData
        {
            public bool LeftMouseDown;
            public bool RightMouseDown;
            public float X;
            public float Y;
        };

        MouseData CurrentFrame = new MouseData();
        MouseData PreviousFrame = new MouseData();

        public VirtualMouse(Game game)
            :
            base(game)
        {
            EnableInput(true);
        }

        /// <summary>
        /// Returns the position of the virtual mouse
        /// </summary>
        public Int32 X
        {
            get { return (Int32)CurrentFrame.X; }
        }

        /// <summary>
        /// Returns the position of the virtual mouse
        /// </summary>
        public Int32 Y
        {
            get { return (Int32)CurrentFrame.Y; }
        }

        public bool LeftMousePressed
        {
            get
            {
                return CurrentFrame.LeftMouseDown;
            }
        }
        
        public bool RightMousePressed
        {
            get
            {
                return CurrentFrame.RightMouseDown;
            }
        }

        /// <summary>
        /// Get left mouse released condition
        /// </summary>
        public bool LeftMouseReleased {
            get { return (!CurrentFrame.LeftMouseDown) && (PreviousFrame.LeftMouseDown); }
        }
    
        /// <summary>
        /// Get right mouse released condition
        /// </summary>
        public bool RightMouseReleased {
            get {
                return (!CurrentFrame.RightMouseDown) && (PreviousFrame.RightMouseDown);
            }
        }

        // UPDATE

        /// <summary>
        /// Enables / disables the virtual mouse component
        /// </summary>
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            EnableInput(Enabled);

            base.OnEnabledChanged(sender, args);
        }

        void EnableInput(bool enabled)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // Store old frame
            PreviousFrame = CurrentFrame;

            // Reset the button state
            CurrentFrame.LeftMouseDown = false;
            CurrentFrame.RightMouseDown = false;

            base.Update(gameTime);
        }
    }
}
