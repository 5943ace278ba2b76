/*
 * Drives a display that shows a scoreboard render target and can flash it with a solid black frame
 * for goals and misses. LoadContent builds one frame list per animation, PlayAnimation restarts
 * playback, Update steps frames at 30 per second, and Frame returns the texture to draw now. The
 * scoreboard target appears in every animation list, so DrawScoreboard, which repaints it through
 * the Match given by SetMatch, keeps whichever frame is on screen up to date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lutas;

namespace PenaltyShootout
{
    public class Billboard : DrawableGameComponent
    {
        #region Animation Details

        public enum Animation
        {
            Stopped,
            Goal,
            Miss,
        }
        public const double FrameTimeMillis = 33.333333333333336; // 30fps

        private Animation currentAnimation;
        private Dictionary<Animation, List<Texture2D>> dictAnims;
        private RenderTarget2D scoreboard;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        /// <summary>
        /// Milliseconds left before the next frame step; PlayAnimation resets it to one full frame.
        /// </summary>
        private double currentFrameTime = FrameTimeMillis;
        /// <summary>
        /// +1 while stepping forward, -1 while the Goal animation plays back in reverse.
        /// </summary>
        private int direction;
        private int currentFrame;
        private Match match;

        #endregion
        #region On Create
        public Billboard(Game game)
            : base(game)
        {
            currentAnimation = Animation.Stopped;
        }

        public override void Initialize()
        {
            base.Initialize();
        }
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            // The same 256x256 target object is placed in every animation list, so each list shows
            // whatever DrawScoreboard last painted into it.
            scoreboard = new RenderTarget2D(Game.GraphicsDevice, 256, 256);

            dictAnims = new Dictionary<Animation, List<Texture2D>>();

            dictAnims[Animation.Stopped] = new List<Texture2D>();

            Texture2D transparent = new Texture2D(Game.GraphicsDevice, 8, 8);
            Color[] transparentColours = new Color[64];
            // Fills all 64 texels of the 8x8 texture with opaque black; this is the dark frame
            // that alternates with the scoreboard.
            for (int i = 0; i < 64; ++i)
            {
                transparentColours[i] = Color.Black;
            }
            transparent.SetData<Color>(transparentColours);

            dictAnims[Animation.Stopped].Add(scoreboard);

            dictAnims[Animation.Goal] = new List<Texture2D>() { transparent, scoreboard };

            dictAnims[Animation.Miss] = new List<Texture2D>() { transparent, scoreboard };

            font = Game.Content.Load<SpriteFont>("Group");

            base.LoadContent();

        }
        #endregion
    
        #region Animating
        public void PlayAnimation(Animation anim)
        {
            currentAnimation = anim;
            currentFrame = 0;
            currentFrameTime = FrameTimeMillis;
            direction = 1;
        }

        public override void Update(GameTime gameTime)
        {
            if (currentAnimation != Animation.Stopped)
            {
                currentFrameTime -= gameTime.ElapsedGameTime.TotalMilliseconds;
                if (currentFrameTime <= 0)
                {
                    currentFrame += direction;
                    // Miss trace: frame 0 is black, frame 1 is the scoreboard, and reaching 2 (the
                    // list length) stops, leaving Stopped's single scoreboard frame.
                    if (currentFrame == dictAnims[currentAnimation].Count)
                    {
                        if (currentAnimation == Animation.Goal)
                        {
                            // Play it in reverse
                            direction = -1;
                            // Subtracting 2 steps back past the last frame so it is not shown
                            // twice; with two frames 2 becomes 0, so Goal plays black, scoreboard,
                            // black, then stops on the scoreboard once the frame drops below zero.
                            currentFrame -= 2;
                        }
                        else
                        {
                            PlayAnimation(Animation.Stopped);
                        }
                    }
                    else if (currentFrame < 0)
                    {
                        PlayAnimation(Animation.Stopped);
                    }

                    // Adding the zero or negative remainder carries the overshoot into the next
                    // frame, so the average rate stays near 30 per second; a single call never
                    // advances more than one frame.
                    currentFrameTime = FrameTimeMillis + currentFrameTime;
                }
            }

            base.Update(gameTime);
        }


        public void SetMatch(Match match)
        {
            this.match = match;
        }

        public void DrawScoreboard(GameTime gameTime)
        {
            Game.GraphicsDevice.SetRenderTarget(scoreboard);

            Game.GraphicsDevice.Clear(Color.Black);

            // Match draws while the scoreboard target is bound, so its output lands in the
            // texture; SetMatch must have been called first, or the null match throws here.
            match.DrawScoreboard(gameTime);

            // Rebinding null returns drawing to the back buffer for the rest of the frame.
            Game.GraphicsDevice.SetRenderTarget(null);
        }
        #endregion
        #region Data accessors
        /// <summary>
        /// Update keeps currentFrame inside the current list; Stopped's list holds only the
        /// scoreboard at index 0.
        /// </summary>
        public Texture2D Frame { get { return dictAnims[currentAnimation][currentFrame]; } }
        #endregion
    }
}
