/*
 * Draws an on-screen thumbstick: an outline at the touch start point, and a thumb sprite that
 * follows the current point but stays within MaxDistance of it. In DPAD mode a faint arrow for the
 * current direction is drawn first, underneath. Nothing is drawn while thumbDown is -1. With
 * DrawOrder 69, it draws just before a UIElementManager at 70.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Lutas
{
    public class RelativeInput : DrawableGameComponent
    {
        public enum Direction { None, Up, Down, Left, Right };
        /// <summary>
        /// Position where the first touch is started.
        /// </summary>
        Vector2 thumbStartPosition = Vector2.Zero;
        /// <summary>
        /// Current position of the thumb.
        /// </summary>
        Vector2 thumbCurrentPosition = Vector2.Zero;
        Texture2D texThumb;
        Texture2D texOutline;
        Texture2D texDirection;
        SpriteBatch spriteBatch;
        const float Tolerance = 0.1f;
        /// <summary>
        /// Radius in pixels within which the thumb sprite is drawn. The squared form lets Draw
        /// compare lengths without a square root.
        /// </summary>
        const float MaxDistance = 48;
        const float MaxDistanceSquared = MaxDistance * MaxDistance;
        /// <summary>
        /// Gets or sets the bounds to grant ownership of any touches on the screen.
        /// </summary>
        public Rectangle TouchBounds = Rectangle.Empty;
        /// <summary>
        /// Current direction based on the position of the user's finger.
        /// </summary>
        public Direction direction { get; private set; }

        /// <summary>
        /// -1 means no touch is held, and Draw then renders nothing.
        /// </summary>
        int thumbDown = -1;
        /// <summary>
        /// Normalized coordinates of the user's thumb pressed on the joystick.
        /// </summary>
        public Vector2 ThumbStick = new Vector2();
        public RelativeInput(Game game)
            : base(game)
        {
            DrawOrder = 69;
        }
        public bool UseAsDPAD;
        public override void Initialize()
        {
            this.direction = Direction.None;
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            texOutline = Game.Content.Load<Texture2D>(@"Controls\circle");
            texThumb = Game.Content.Load<Texture2D>(@"Controls\thumb");
            texDirection = Game.Content.Load<Texture2D>(@"Controls\direction");
            base.LoadContent();
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            if (thumbDown != -1)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                if (this.UseAsDPAD)
                {
                    float rotation = 0f;
                    // Angles turn the arrow clockwise in screen space from pointing up: Right is a
                    // quarter turn and Down is half a turn.
                    switch (this.direction)
                    {
                        case Direction.Down: rotation = MathHelper.Pi; break;
                        case Direction.Left: rotation = -MathHelper.PiOver2; break;
                        case Direction.Right: rotation = MathHelper.PiOver2; break;
                        case Direction.Up: rotation = 0f; break;
                    }
                    if (this.direction != Direction.None)
                    {
                        // Rotates about (64,64) on the start point at quarter opacity, so it sits
                        // faintly under the outline.
                        spriteBatch.Draw(this.texDirection, thumbStartPosition, null, new Color(1f, 1f, 1f, 0.25f), rotation, new Vector2(64, 64), .9f, SpriteEffects.None, 0);
                    }
                }
                // Shifting by (64,64) puts the same point the arrow rotates about onto the start
                // position.
                spriteBatch.Draw(this.texOutline, thumbStartPosition - new Vector2(64, 64), Color.White);
                Vector2 thumbDrawPos = thumbCurrentPosition - thumbStartPosition;
                // Clamps the drawn offset. For example, (60,80) has length 100 > 48 and becomes
                // (0.6,0.8) * 48 = (28.8,38.4). Normalize never sees a zero vector, since only
                // long offsets reach it.
                if (thumbDrawPos.LengthSquared() > MaxDistanceSquared)
                {
                    thumbDrawPos.Normalize();
                    thumbDrawPos *= MaxDistance;
                }
                // The (32,32) shift centres the thumb sprite on the clamped point.
                thumbDrawPos -= new Vector2(32, 32);
                spriteBatch.Draw(texThumb, thumbStartPosition + thumbDrawPos, Color.White);
                spriteBatch.End();
            }
            base.Draw(gameTime);
        }
    }
}
