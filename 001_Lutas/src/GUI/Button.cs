/*
 * A clickable image control that turns a left-button release over itself into a click flag and
 * tracks whether the left button is held over it. The click stays latched until Clicked is read,
 * so a caller that polls after the release frame still sees it. Reading Clicked lets Update detect
 * the next click. Draw renders the texture, the optional text and the optional selection overlay,
 * and shifts the texture and text while the button is held.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Lutas.GUI
{
    /// <summary>
    /// Simple Button User control
    /// </summary>
    public class Button : UIElement
    {
        private bool clicked;
        public bool Clicked 
        {
            // Reading consumes the click even when the button is hidden and false is returned.
            get { clickRead = true;  return Visible && clicked;  }
        }

        private bool showOverlay;
        
        public string Text { get; set; }

        public SpriteFont Font { get; set; }
        
        public Color TextColour { get; set; }

        //Text alignment
        public TextHorizontalAlignment TextHorizontalAlignment { get; set; }
        public TextVerticalAlignment TextVerticalAlignment { get; set; }

        public Rectangle VisibleBounds { get; set; }

        public Texture2D SelectedOverlay { get; private set; }

        public bool MouseOver { get; set; }

        /// <summary>
        /// True means Update may detect a new click; false holds a detected click until Clicked is
        /// read.
        /// </summary>
        private bool clickRead = true;

        //Create the button with a basic uoverlay
        public Button(Rectangle bounds, Texture2D texture)
            : base(bounds, texture)
        {
            //Default button settings
            TextColour = Color.Gray;
            this.TextHorizontalAlignment = TextHorizontalAlignment.Center;
            this.TextVerticalAlignment = TextVerticalAlignment.Center;
            // Drawing uses VisibleBounds, which starts equal to the bounds given to the base but
            // can be changed separately.
            VisibleBounds = bounds;
        }

        //Set the overlay to display when selected

        public void SetOverlay(Texture2D texture)
        {
            this.showOverlay = true;
            this.SelectedOverlay = texture;
        }

        public void Reset()
        {
            clicked = false;
        }

        internal override void Update(GameTime gameTime, VirtualMouse mouse)
        {
            if (clickRead)
            {
                clicked = mouse.LeftMouseReleased && mouse.IsMouseOver(this);

                if (clicked)
                    clickRead = false;
            }

            // Recomputed every frame regardless of clickRead; Draw uses it for the pressed look.
            MouseOver = mouse.LeftMousePressed && mouse.IsMouseOver(this);
        }

        internal override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (MouseOver)
            {
                // Shift by 1/32 of the size: a 320x64 button moves 10 pixels right and 2 down and
                // keeps its size.
                spriteBatch.Draw(Texture, new Rectangle(VisibleBounds.X + (VisibleBounds.Width>>5), VisibleBounds.Y + (VisibleBounds.Height>>5), VisibleBounds.Width, VisibleBounds.Height), Color.White);
            }
            else
            {
                spriteBatch.Draw(Texture, VisibleBounds, Color.White);
            }
            
            if (!string.IsNullOrEmpty(Text))
            {
                //Don't waste time drawing empty text strings
                if (MouseOver)
                    TextDrawer.DrawText(spriteBatch, Font, Text, new Rectangle(VisibleBounds.X + (VisibleBounds.Width >> 5), VisibleBounds.Y + (VisibleBounds.Height >> 5), VisibleBounds.Width, VisibleBounds.Height), TextHorizontalAlignment, TextVerticalAlignment, TextColour);
                else
                    TextDrawer.DrawText(spriteBatch, Font, Text, VisibleBounds, TextHorizontalAlignment, TextVerticalAlignment, TextColour);
            }
            // The overlay is drawn last, over the unshifted bounds, and only after SetOverlay.
            if (MouseOver && showOverlay)
                spriteBatch.Draw(SelectedOverlay,VisibleBounds , Color.White);

        }
    }
}
