/*
 * Draws a full-screen black overlay whose opacity steps by 5 on each update, used as a fade
 * between screens. It can also show a "Loading..." label, a random tip and a centred controls
 * image. In FadeDown the overlay darkens to opaque and, if autoFadeUp is set, turns to FadeUp. In
 * FadeUp it lightens and, once nearly clear, runs the callback and removes and disposes the
 * component itself. The static FadeUpActiveTransitions starts the fade up of every instance in the
 * game's components, and IsBlack tells when the screen is fully covered.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Lutas.GUI;

namespace Lutas.Transition
{
    public class FadeInOut : DrawableGameComponent, IDisposable
    {
        public string[] Tips;
        public string AdditionalText;
        
        private SpriteBatch spriteBatch;
        private Texture2D overlay;
        private Rectangle overlayRect;
        private ContentManager content;
        private SpriteFont font;
        
        /// <summary>
        /// Alpha step per update; 255 is a multiple of 5, so a full fade takes 51 updates.
        /// </summary>
        private const byte fadeRate = 5;
        private byte alpha;
        private State state;
        private bool autoFadeUp;
        private Texture2D controls;
        private Vector2 controlsCentralLocation;

        private AnonymousMethodCallback callback;

        public static void FadeUpActiveTransitions(Game game)
        {
            // Only switches each instance's state; the fade itself runs in that instance's later
            // updates.
            foreach (IGameComponent component in game.Components)
            {
                if (component is FadeInOut)
                {
                    ((FadeInOut)component).StartFadeUp();
                }
            }
        }

        Random rnd = new Random();
        public FadeInOut(Game game, bool autoFadeUp)
            : base(game)
        {

            this.DrawOrder = ZOrder.Transition; // Set it high so it appears above of all others components
            this.autoFadeUp = autoFadeUp;
            if (autoFadeUp)
            {
                state = State.FadeUp;
                // Starts opaque, but Initialize later sets FadeDown. With alpha already at 255,
                // the first FadeDown update finds it full and, since autoFadeUp is true here,
                // turns to FadeUp.
                alpha = 0xff;
            }
        }

        /// <summary>
        /// Leaves alpha at 0 until Initialize sets FadeDown, so this fade starts clear and darkens.
        /// </summary>
        public FadeInOut(Game game, bool autoFadeUp, SpriteFont loadingFont)
            : base(game)
        {

            this.DrawOrder = ZOrder.Transition; // Set it high so it appears above of all others components
            this.autoFadeUp = autoFadeUp;
            this.font = loadingFont;
        }

        public FadeInOut(Game game, bool autoFadeUp, SpriteFont loadingFont, Texture2D controls, string[] tips)
            : this(game, autoFadeUp, loadingFont)
        {
            this.controls = controls;
            this.Tips = tips;
        }

        public FadeInOut(Game game, SpriteFont loadingFont, AnonymousMethodCallback callback)
            : this(game, true, loadingFont)
        {
            // With autoFadeUp true, the callback runs once the overlay has faded back up.
            this.callback = callback;
        }
        /// <summary>
        /// Causes the transition to start fading up
        /// </summary>
        public void StartFadeUp()
        {
            this.state = State.FadeUp;
        }

        public bool IsBlack
        {
            get { return (this.alpha == 0xff); }
        }

        public override void Initialize()
        {
            // Runs after the constructor, so every instance begins its updates in FadeDown.
            this.state = State.FadeDown;
            
            base.Initialize();
        }

        protected override void LoadContent()
        {
            this.spriteBatch = new SpriteBatch(this.Game.GraphicsDevice);
            // A separate ContentManager on the game's services and root folder, so unloading it on
            // dispose leaves the game's own content loaded.
            this.content = new ContentManager(this.Game.Content.ServiceProvider, Game.Content.RootDirectory);

            // A 4x4 opaque black texture that Draw stretches over the whole back buffer; the alpha
            // of the tint sets its opacity.
            this.overlay = new Texture2D(this.Game.GraphicsDevice, 4, 4);
            Color[] colors = new Color[16];
            for (int i = 0; i < 16; i++)
            {
                colors[i] = Color.Black;
            }
            
            this.overlay.SetData(colors);
            this.overlayRect = new Rectangle(0, 0,
                this.Game.GraphicsDevice.PresentationParameters.BackBufferWidth,
                this.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);

            if (controls != null)
            {
                // Centres the controls image 70 pixels above the middle of the screen. Example: a
                // 1280x720 back buffer and a 400x200 image give (440, 190).
                controlsCentralLocation = new Vector2(overlayRect.Width / 2 - this.controls.Width / 2,
                                                      overlayRect.Height / 2 - this.controls.Height / 2 - 70);
            }

            if (Tips != null)
            {
                // Picks one tip at random each time content loads.
                AdditionalText = Tips[rnd.Next(Tips.Length)];
            }
            base.LoadContent();
        }

        protected override void Dispose(bool disposing)
        {
            if (this.overlay != null)
            {
                this.overlay.Dispose();
            }
            if (this.spriteBatch != null)
            {
                this.spriteBatch.Dispose();
            }
            if (this.content != null)
            {
                this.content.Unload();
            }

            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            switch (this.state)
            {
                case State.FadeDown:
                    // Example: from 0, alpha climbs 5, 10 ... 250, then 255 on the next step. At
                    // 255 this test passes and alpha is held at 255. The state turns to FadeUp
                    // only when autoFadeUp is set; otherwise the screen stays black until
                    // StartFadeUp is called.
                    if (this.alpha > (0xff - fadeRate) )
                    {
                        if (this.autoFadeUp)
                        {
                            this.state = State.FadeUp;
                        }
                        this.alpha = 0xff;
                    }
                    else
                    {
                        this.alpha += fadeRate;
                    }
                    break;
                case State.FadeUp:
                    // When alpha drops below 5 (from 255 it reaches 0 after 51 steps), the
                    // callback runs and the component removes itself from the game's list and
                    // disposes itself.
                    if (this.alpha < fadeRate) 
                    {
                        if (callback != null) callback();
                        Game.Components.Remove(this);
                        base.Dispose();
                    }
                    this.alpha -= fadeRate;
                    break;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            spriteBatch.Draw(this.overlay, this.overlayRect,
                             new Color(255, 255, 255, (int)this.alpha));
            
            if (this.controls != null)
            {
                this.spriteBatch.Draw(this.controls, this.controlsCentralLocation,
                                      new Color(255, 255, 255, (int)this.alpha));
            }
            
            // The loading text and tip are drawn only while darkening or holding black, not while
            // fading up.
            if (this.font != null && this.state != State.FadeUp)
            {
                // A fixed position, not tied to the back buffer size.
                spriteBatch.DrawString(this.font, "Loading...", new Vector2(900, 600),
                                       new Color(255, 255, 255, (int)this.alpha));


                if (!String.IsNullOrEmpty(AdditionalText))
                {
                    // The tip is centred in a 50-pixel band that starts at y 450 and spans the
                    // full width.
                    TextDrawer.DrawText(this.spriteBatch, this.font,
                                        AdditionalText,
                                        new Rectangle(0, 450,
                                        this.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                        50),
                                        TextHorizontalAlignment.Center,
                                        TextVerticalAlignment.Top,
                                        new Color(255, 255, 255, (int)this.alpha));
                }
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
        void IDisposable.Dispose()
        {
            // The explicit IDisposable path unloads the private content, then calls the base
            // Dispose(), which reaches the Dispose(bool) override above.
            this.content.Unload();
            base.Dispose();
        }

        public enum State
        {
            FadeUp,
            FadeDown,
        }
        public delegate void AnonymousMethodCallback();  

    }
}
