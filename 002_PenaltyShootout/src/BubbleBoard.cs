/*
 * Draws a bordered panel at the screen projection of a 3D point. It animates open by growing first
 * its width, then its height, one pixel at a time, and closes in the reverse order. SetSize and
 * the Show overloads start opening; Hide, or the end of a timed display, starts closing. Update
 * advances the animation and the countdown. Draw renders the panel, and shows its text and
 * optional controller button only once it is fully open. The sprite batch, font and textures are
 * static: the first instance's LoadContent loads them and every instance shares them.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using Lutas;
using Lutas.Helpers;
using Lutas.GUI;

namespace PenaltyShootout
{
    public class BubbleBoard : DrawableGameComponent
    {
        public enum State
        {
            None,
            ExpandWidth,
            ExpandHeight,
            ShrinkWidth,
            ShrinkHeight,
            Hidden,
        }

        /// <summary>
        /// Milliseconds of elapsed time per one-pixel animation step, i.e. 400 pixels per second.
        /// </summary>
        const Double UpdateTime = 2.5;

        /// <summary>
        /// Corners are drawn 16 pixels square and edges 3 pixels thick.
        /// </summary>
        const int cornerSize = 16;
        const int borderSize = 3;

        static SpriteBatch spriteBatch;
        static SpriteFont font;

        /// <summary>
        /// The size the panel collapses to before it hides or reopens; size is the current drawn
        /// size and destSize the target.
        /// </summary>
        Rectangle minSize;
        Rectangle size;
        Rectangle destSize;

        /// <summary>
        /// nextUpdate is the time left until the next pixel step; displayTime is the remaining
        /// milliseconds of a timed display; resizing marks a shrink that should reopen at destSize.
        /// </summary>
        Double nextUpdate;
        Double displayTime;
        Boolean resizing;

        public static Texture2D Background;
        public NoAllocString Text;

        static Texture2D texBorder;
        static Texture2D texInner;

        PulseButton controllerButton;

        public Color ForeColour
        {
            get;
            set;
        }

        public Color BackgroundColour
        {
            get;
            set;
        }

        State state;
        public State CurrentState
        {
            get{ return state; }
        }

        Camera camera;
        public Vector3 Offset
        {
            get;
            set;
        }
        public Vector3 WorldPos
        {
            get;
            set;
        }

        Vector3 screenPos;

        Rectangle tl;
        Rectangle tr;
        Rectangle bl;
        Rectangle br;

        Rectangle inner;
        Rectangle border;

        public BubbleBoard(Game game, Camera camera)
            : this(game, camera, Rectangle.Empty) { }
            
        /// <summary>
        /// When true, Update counts displayTime down and hides the panel when it passes zero.
        /// </summary>
        Boolean restrictedDisplayTime = true;

        public BubbleBoard(Game game, Camera camera, Rectangle dest)
            : base(game)
        {
            minSize = new Rectangle(0, 0, 32, 32);
            
            // The current size starts at zero width, so this takes the expand branch and sets size
            // to minSize. The state is then forced to Hidden, so nothing shows until a Show call.
            SetSize(dest);

            state = State.Hidden;

            ForeColour = Color.White;
            BackgroundColour = Color.White;

            this.camera = camera;

            Text = new NoAllocString();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Only the first instance loads the static resources, because spriteBatch is set from
            // then on.
            if (spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(Game.GraphicsDevice);
                font = Game.Content.Load<SpriteFont>("BillboardFont");

                texInner = Game.Content.Load<Texture2D>(@"Bubble\bubble_inner");
                texBorder = Game.Content.Load<Texture2D>(@"Bubble\Bubble2");
            }

            // Corner regions are 32-pixel squares at the texture's corners; three depend on the
            // loaded texture size, so they are set after loading.
            tl = new Rectangle(0, 0, 32, 32);
            tr = new Rectangle(texBorder.Width - 32, 0, 32, 32);

            bl = new Rectangle(0, texBorder.Height - 32, 32, 32);
            br = new Rectangle(texBorder.Width - 32, texBorder.Height - 32, 32, 32);

            // All four edges stretch this 5 by 5 region starting at x 32.
            border = new Rectangle(32, 0, 5, 5);

            inner = new Rectangle(0, 0, texInner.Width, texInner.Height);
            
            base.LoadContent();
        }
        
        /// <summary>
        /// If the new width is narrower than the current one, the panel shrinks height then width
        /// down to minSize; resizing is set, so it then grows to the new size. Otherwise it
        /// restarts from minSize and grows. Either way the step timer restarts.
        /// </summary>
        public void SetSize(Rectangle dest)
        {
            destSize = dest;

            if (destSize.Width < size.Width)
            {
                resizing = true;
                state = State.ShrinkHeight;
            }
            else
            {
                size = minSize;
                state = State.ExpandWidth;
            }
            nextUpdate = UpdateTime;
        }

        public void Hide()
        {    
            // Clearing resizing makes the shrink end in Hidden instead of reopening; a panel that
            // is already hidden is left alone.
            resizing = false;
            if (state != State.Hidden)
            {
                state = State.ShrinkHeight;
            }
        }

        /// <summary>
        /// Reopens at the stored destSize, restarting the grow animation.
        /// </summary>
        void Show(Boolean timelimited)
        {
            restrictedDisplayTime = timelimited;
            SetSize(destSize);
        }

        public void Show()
        {
            Show(false);
        }

        /// <summary>
        /// duration is in milliseconds, since Update subtracts TotalMilliseconds from it.
        /// </summary>
        public void Show(double duration)
        {
            displayTime = duration;
            Show(true);
        }
        
        public void Show(String text, Double duration)
        {
            displayTime = duration;
            Text.Set(text);
            Show(true);
        }

        public void Show(PulseButton.Button button)
        {
            // A new 64 by 64 button is built on each call and replaces any previous one; the panel
            // is shown with no time limit.
            controllerButton = new PulseButton(Game, button, PulseButton.StandardActions, new Vector2(64,64));
            controllerButton.Initialize();

            Show(false);
        }

        public override void Update(GameTime gameTime)
        {
            nextUpdate -= gameTime.ElapsedGameTime.TotalMilliseconds;
            // One step runs per 2.5 ms elapsed, and the remainder carries over: with 2.5 left and
            // a 16 ms frame, nextUpdate goes to -13.5, runs six steps and ends at 1.5.
            while (nextUpdate < 0)
            {
                nextUpdate = UpdateTime + nextUpdate;

                // Hidden has no case, so nothing changes while hidden; None is the fully open rest
                // state.
                switch (state)
                {
                    case State.ExpandWidth:
                        size.Width++;

                        if (size.Width >= destSize.Width)
                        {
                            state = State.ExpandHeight;
                        }
                        break;
                    case State.ExpandHeight:
                        size.Height++;

                        if (size.Height >= destSize.Height)
                        {
                            state = State.None;
                        }
                        break;

                    case State.ShrinkHeight:
                        size.Height--;
                        // Clamping keeps the collapsed size from ever going below minSize.
                        if (size.Height <= minSize.Height)
                        {
                            size.Height = minSize.Height;
                            state = State.ShrinkWidth;
                        }
                        break;

                    case State.ShrinkWidth:
                        size.Width--;
                        if (size.Width <= minSize.Width)
                        {
                            size.Width = minSize.Width;
                            // At the end of a shrink the panel reopens if a resize is pending,
                            // otherwise it hides.
                            state = resizing ? State.ExpandWidth : State.Hidden;
                            resizing = false;
                        }
                        break;

                    case State.None:
                        {
                            break;
                        }
                }
            }
            if (controllerButton != null)
            {
                controllerButton.Update(gameTime);
            }
            if (restrictedDisplayTime)
            {
                displayTime -= gameTime.ElapsedGameTime.TotalMilliseconds;
                if (displayTime < 0)
                {
                    displayTime = 0;
                    // Clearing the flag means Hide is called only once per timed display.
                    restrictedDisplayTime = false;
                    Hide();
                }
            }
            base.Update(gameTime);
        }
        
        public void PreDraw()
        {
        }

        public void Draw()
        {
            // Resources from LoadContent must already exist before the first visible draw.
            if (state == State.Hidden)
            {
                return;
            }

            // The identity world matrix projects WorldPos as given; translating by screen position
            // plus Offset makes every rectangle below relative to the panel's top-left at (0,0).
            screenPos = Game.GraphicsDevice.Viewport.Project(WorldPos, camera.Projection, camera.View, Matrix.Identity);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
                null, null, null, null, Matrix.CreateTranslation(screenPos + Offset));

            // The background goes first so the border draws over it.
            spriteBatch.Draw(texInner, new Rectangle(0,0, size.Width, size.Height), inner, BackgroundColour);

            spriteBatch.Draw(texBorder, new Rectangle(0, 0, cornerSize, cornerSize), tl, Color.Black);
            spriteBatch.Draw(texBorder, new Rectangle(size.Width - cornerSize, 0, cornerSize, cornerSize), tr, Color.Black);

            spriteBatch.Draw(texBorder, new Rectangle(0, size.Height - cornerSize, cornerSize, cornerSize), bl, Color.Black);
            spriteBatch.Draw(texBorder, new Rectangle(size.Width - cornerSize, size.Height - cornerSize, cornerSize, cornerSize), br, Color.Black);

            // Edges span the gap between corners, size minus two corner sizes, at 3 pixels thick.
            spriteBatch.Draw(texBorder, new Rectangle(cornerSize, 0, size.Width - cornerSize - cornerSize, borderSize), border, Color.Black);
            spriteBatch.Draw(texBorder, new Rectangle(0, cornerSize, borderSize, size.Height - cornerSize - cornerSize), border, Color.Black);

            spriteBatch.Draw(texBorder, new Rectangle(size.Width - borderSize, cornerSize, borderSize, size.Height - cornerSize - cornerSize), border, Color.Black);
            spriteBatch.Draw(texBorder, new Rectangle(cornerSize, size.Height - borderSize, size.Width - cornerSize - cornerSize, borderSize), border, Color.Black);

            // Contents appear only in the fully open state, so they are not drawn while the panel
            // is still changing size.
            if (state == State.None)
            {
                if (controllerButton != null)
                {
                    controllerButton.Draw(spriteBatch);
                }
                TextDrawer.DrawShadowedText(spriteBatch, font, Text.ToString(), size, TextHorizontalAlignment.Centre, TextVerticalAlignment.Centre, ForeColour, new Vector2(2, 2), Color.LightGray);
            }
            spriteBatch.End();
        }
    }
}
