/*
 * Manages a set of named screens: it keeps one current screen, a back stack and a forward stack,
 * and forwards the game's update and draw calls to the current screen and an optional background
 * screen. Navigation pushes the screen being left onto a stack and calls OnResume on the new
 * screen. It also starts the optional transition, which then controls how the current screen is
 * drawn until it completes. A named key-value store lets screens pass data to one another.
 * Initialize must run before Add or navigation, and LoadContent before Add, since Add loads each
 * screen's content through this manager's ContentManager.
 */
#region Using Statements
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Lutas.GUI
{
    /// <summary>
    /// This is a GUI manager for the simple GUI framework
    /// </summary>
    public class GUIManager : DrawableGameComponent
    {
        #region Screen Management Extras
        /// <summary>
        /// Shared across screens and kept through navigation; only ResetData empties it.
        /// </summary>
        private Dictionary<string, object> dataStore = new Dictionary<string, object>();

        public T GetData<T>(string name)
        {
            object data;
            // A missing name gives default(T), for example 0 for GetData<int>; a stored value of
            // another type makes the cast throw InvalidCastException.
            if (!dataStore.TryGetValue(name, out data))
                return default(T);
            return (T)data;
        }

        public void AddData<T>(string name, T data)
        {
            dataStore[name] = data;
        }

        public void ResetData()
        {
            dataStore.Clear();
        }
        #endregion

        /// <summary>
        /// 转场。
        /// </summary>
        public ScreenTransition Transition { get { return transition; } }
        
        /// <summary>
        /// Navigation by name finds only the screens registered through Add.
        /// </summary>
        private Dictionary<string, Screen> dictScreens;

        /// <summary>
        /// Back stack: MoveTo and MoveNext push the screen being left here, and MovePrevious pops
        /// from it.
        /// </summary>
        private Stack<Screen> previousScreens;
        
        /// <summary>
        /// Forward stack, filled only by MovePrevious and consumed by MoveNext; MoveTo leaves it
        /// untouched.
        /// </summary>
        private Stack<Screen> nextScreens;

        private ContentManager content;

        private SpriteBatch spriteBatch;

        public Screen BackgroundScreen { get; set; }
        private ScreenTransition transition;

        public Screen Current { get; private set; }

        private SimpleInput inputManager;

        public GUIManager(Game game, SimpleInput input)
            : base(game)
        {
            inputManager = input;
        }

        /// <summary>
        /// 设置转场效果。
        /// </summary>
        /// <param name="transition">转场效果。</param>
        public void SetTransition(ScreenTransition transition)
        {
            this.transition = transition;
        }

        public override void Initialize()
        {
            dictScreens = new Dictionary<string,Screen>();
            previousScreens = new Stack<Screen>();
            nextScreens = new Stack<Screen>();
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            // A separate ContentManager over the game's root directory, so Dispose can unload
            // screen content without unloading the game's own content.
            content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
            base.LoadContent();
        }
        
        protected override void Dispose(bool disposing)
        {
            // Disposes every screen registered through Add; a BackgroundScreen set without Add is
            // not disposed here.
            foreach (Screen s in dictScreens.Values)
            {
                s.Dispose();
            }
            dictScreens.Clear();
            previousScreens.Clear();
            nextScreens.Clear();
            if (transition is System.IDisposable)
                ((System.IDisposable)transition).Dispose();
            if (content != null)
                content.Unload();
            if (spriteBatch != null)
                spriteBatch.Dispose();
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds a new screen to the dictionary of screens that are active
        /// </summary>
        /// <param name="screen">The screen to add</param>
        /// <returns></returns>
        public bool Add(Screen screen)
        {
            // The first screen added becomes current without OnResume or a transition.
            if (Current == null)
                Current = screen;

            // Manager and input are assigned before the duplicate check, so they are set even when
            // false is returned.
            screen.Manager = this;
            screen.DefaultInput = inputManager;

            // Only the same instance counts as a duplicate; a different screen with a name already
            // in use makes Dictionary.Add throw ArgumentException.
            if (dictScreens.ContainsValue(screen))
                return false;

            dictScreens.Add(screen.Name, screen);
            // Content is loaded once, at registration, not on each visit.
            screen.LoadContent(content);

            return true;
        }

        /// <summary>
        /// Move to the next screen, pushing the current screen onto the stack
        /// </summary>
        /// <returns></returns>
        private bool MoveNext()
        {
            if (nextScreens.Count == 0)
                return false;

            // The transition is given the outgoing screen before Current changes, so it can still
            // draw that screen.
            if (transition != null)
            {
                transition.PreviousScreen = Current;
                transition.Start(false);
            }

            previousScreens.Push(Current);
            Current.OnLeave();
            Current = nextScreens.Pop();

            Current.OnResume();

            return true;
        }

        /// <summary>
        /// Move to the previous screen, pushing the current screen onto the stack
        /// </summary>
        /// <returns></returns>
        private bool MovePrevious()
        {
            if (previousScreens.Count == 0)
                return false;

            if (transition != null)
            {
                transition.PreviousScreen = Current;
                // True tells the transition the move goes backward.
                transition.Start(true);
            }

            Current.OnLeave();
            nextScreens.Push(Current);
            Current = previousScreens.Pop();
            
            Current.OnResume();

            return true;
        }

        /// <summary>
        /// Move to the screen with the supplied name
        /// </summary>
        /// <param name="name">The name of the screen to move to</param>
        /// <returns></returns>
        public bool MoveTo(string name)
        {
            Screen s;
            if (!dictScreens.TryGetValue(name, out s))
                return false;

            return MoveTo(s);
        }

        /// <summary>
        /// Move to the screen supplied, pushing the current screen onto the screen stack
        /// </summary>
        /// <param name="screen">The screen to move to</param>
        /// <returns></returns>
        private bool MoveTo(Screen screen)
        {
            // With no current screen, nothing is pushed and the transition keeps whatever
            // PreviousScreen it already had.
            if (Current != null)
            {
                previousScreens.Push(Current);
                Current.OnLeave();

                if (transition != null)
                    transition.PreviousScreen = Current;
            }

            Current = screen;
            Current.OnResume();

            if (transition != null)
            {
                transition.Start(false);
            }

            return true;
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            if (BackgroundScreen != null)
                BackgroundScreen.Update(gameTime);

            if (transition != null)
            {
                bool prevCompleted = transition.Completed;
                transition.Update(gameTime);

                // Calls TransitionCompleted only on the frame Completed turns from false to true,
                // on whichever screen is current by then.
                if (!prevCompleted && transition.Completed)
                    Current.TransitionCompleted();

            }

            if (Current != null)
            {
                if (Current.AcceptDefaultBackButton)
                {
                    // The single-argument ButtonPressed is true only on the first polled frame of
                    // a press, so one press goes back one screen; the screen made current by
                    // MovePrevious still gets this frame's Update.
                    if (previousScreens.Count > 0 && inputManager.ButtonPressed(SimpleInput.KeyAction.Back))
                    {
                        MovePrevious();
                    }
                }

                Current.Update(gameTime);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // PreDraw runs before any SpriteBatch.Begin, and only while the transition is still
            // active.
            if (transition != null && !transition.Completed)
            {
                transition.PreDraw();
            }

            if (BackgroundScreen != null)
            {
                // The background draws in its own batch, behind the current screen and unaffected
                // by the transition transform.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                BackgroundScreen.Draw(spriteBatch);
                spriteBatch.End();
            }

            if (transition == null)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null,
                        Matrix.CreateScale(new Vector3(1.0f, 1.0f, -1.0f))); // We need to scale the sprite's Z values since SpriteSortMode.BackToFront expects that order
                if (Current != null)
                {
                    Current.Draw(spriteBatch);
                }
            }
            else
            {
                // The transition's matrix applies both to the current screen and to the
                // transition's own drawing.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null,
                        transition.ScreenTransform);

                // The transition decides whether the incoming screen is visible yet; while it is
                // incomplete it draws over that screen.
                if (Current != null && transition.DrawNextScreen)
                    Current.Draw(spriteBatch);
                
                if(!transition.Completed)
                    transition.Draw(spriteBatch);
            }
            // One End closes whichever of the two batches above was begun.
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
