/*
 * Base for a screen widget: a texture stretched into Bounds, with Visible, Enabled and DrawOrder
 * flags that UIElementManager reads before calling the virtual Update and Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lutas.GUI
{
    public class UIElement
    {
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        private int X
        {
            get { return Bounds.X; }
            set { Bounds.X = value; }
        }
        private int Y
        {
            get { return Bounds.Y; }
            set { Bounds.Y = value; }
        }
        public Texture2D Texture;
        /// <summary>
        /// A field, not a property, so X and Y can change the Rectangle in place. A property would
        /// hand back a copy.
        /// </summary>
        public Rectangle Bounds;
        public int DrawOrder;
        public UIElement(Rectangle bounds, Texture2D texture)
        {
            Visible = true;
            Enabled = true;
            Bounds = bounds;
            Texture = texture;
        }
        internal virtual void Update(GameTime gameTime, VirtualMouse mouse) { }
        internal virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Expects a SpriteBatch that has already begun. Subclasses override this to draw more
            // than a plain texture.
            spriteBatch.Draw(this.Texture, this.Bounds, Color.White);
        }
    }
}
