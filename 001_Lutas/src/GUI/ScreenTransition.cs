using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lutas.GUI
{
    public class ScreenTransition
    {
        public delegate void DrawCallbackDelegate();

        public Screen PreviousScreen;
        private static Matrix DefaultScreenTransform = Matrix.CreateScale(new Vector3(1.0f, 1.0f, -1.0f));

        /// <summary>
        /// A callback that occurs when the screen transition is ready to draw the NEXT ScreenTransition
        /// </summary>
        public event DrawCallbackDelegate DrawCallback;

        /// <summary>
        /// Standard [calculated] transformation matrix for this transition
        /// </summary>
        public Matrix Transform { get; private set; }
        
        /// <summary>
        /// Indicates the transition has been requested and is starting
        /// </summary>
        /// <remarks>reverse - indicates the backwards transition (when given the option)</remarks>
        public virtual void Start(bool reverse)
        {
            Completed = false;
        }

        /// <summary>
        /// Indicates that the transition has completed.
        /// </summary>
        public virtual bool Completed { get; protected set; }

        /// <summary>
        /// Indicates if the next screen should update/draw (in a transition like a horizontal slide)
        /// </summary>
        /// <remarks>The GUIManager must take this value into account</remarks>
        public virtual bool DrawNextScreen { get { return false; } protected set { } }

        /// <summary>
        /// Calculates x-y transform matries for the previous screens position
        /// </summary>
        public virtual Matrix ScreenTransform
        {
            get { return DefaultScreenTransform; }
        }

        /// <summary>
        /// Processes the transition for the screen
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void PreDraw()
        {
            if (DrawCallback != null)
                DrawCallback();
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }
    }
}
