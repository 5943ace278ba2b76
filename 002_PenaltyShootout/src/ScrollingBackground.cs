/*
 * Draws a texture as a scrolling, optionally tilted band with SpriteBatch. Each Update, or each
 * ManualUpdate when the caller drives it, adds offsetX and offsetY to a wrapped scroll fraction.
 * Draw turns that fraction into the source rectangle's starting texel and lets LinearWrap repeat
 * the texture. SetPoints sets the band's top edge and rotation for the next Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PenaltyShootout
{
    /// <summary>
    /// A texture tiled over the screen that scrolls by offsetX/offsetY (fractions of the texture)
    /// each update. SetPoints moves its top edge and tilts it; ManualUpdate scrolls it when the
    /// caller drives it by hand.
    /// </summary>
    public class ScrollingBackground : DrawableGameComponent
    {
        public float offsetX;
        public float offsetY;

        Texture2D texture;
        SpriteBatch spriteBatch;
        Vector2 scroll;
        float top;
        float angle;

        public ScrollingBackground(Game game, Texture2D texture)
            : base(game)
        {
            this.texture = texture;
        }

        public override void Initialize()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            base.Initialize();
        }

        public void SetPoints(float top, float angle)
        {
            this.top = top;
            this.angle = angle;
        }

        public override void Update(GameTime gameTime)
        {
            ManualUpdate(gameTime);
            base.Update(gameTime);
        }

        public void ManualUpdate(GameTime gameTime)
        {
            // % 1 wraps the fraction: 0.9 + 0.25 = 1.15 becomes 0.15; negative offsets give values
            // down to just above -1.
            scroll.X = (scroll.X + offsetX) % 1;
            scroll.Y = (scroll.Y + offsetY) % 1;
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = Game.GraphicsDevice.Viewport;
            // A square of side 2 × (width + height), 4000 for 1280 by 720, drawn at scale 1.
            int size = 2 * (viewport.Width + viewport.Height);
            // The source runs past the texture's bounds; LinearWrap repeats the texture over it.
            Rectangle source = new Rectangle((int)(scroll.X * texture.Width), (int)(scroll.Y * texture.Height), size, size);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, null, null);
            // Origin (size/2, 0) is the middle of the top edge, so that point sits at the screen's
            // horizontal centre at height top, and angle turns the band about it.
            spriteBatch.Draw(texture, new Vector2(viewport.Width / 2, top), source, Color.White, angle, new Vector2(size / 2, 0), 1, SpriteEffects.None, 0);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
