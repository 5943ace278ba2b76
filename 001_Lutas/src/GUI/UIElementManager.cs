/*
 * Holds a list of UIElements and drives them as one game component. Update passes each enabled
 * element the shared VirtualMouse. Draw renders each visible element within a single SpriteBatch
 * pass. Both sort by DrawOrder every frame. On construction the mouse is registered in
 * Game.Components if it is missing. It is disposed along with the manager only when the manager
 * created it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Lutas.GUI
{
    /// <summary>
    /// A simple UIElement manager class for Windows and XBox
    /// </summary>
    public class UIElementManager : DrawableGameComponent
    {
        /// <summary>
        /// Game UIElements for later fetching.
        /// </summary>
        List<UIElement> uiElements;
        SpriteBatch spriteBatch;

        public VirtualMouse Mouse;
        bool createdMouse;
        /// <summary>
        /// Creates a UIElement management object.
        /// </summary>
        /// <param name="game">instance of the game in which the components will run</param>
        public UIElementManager(Game game)
            :this(game, new VirtualMouse(game))
        {
            // Runs after the chained constructor, which marks the mouse as owned. Only this
            // constructor sets DrawOrder 70, and the other keeps the default.
            createdMouse = true;
            DrawOrder = 70;
        }
        public UIElementManager(Game game, VirtualMouse mouse)
            : base(game)
        {
            // Prevents a shared mouse from being registered twice when several managers use it.
            if (!game.Components.Contains(mouse))
            {
                game.Components.Add(mouse);
            }
            this.Mouse = mouse;
            this.uiElements = new List<UIElement>();
        }

        protected override void Dispose(bool disposing)
        {
            if (createdMouse)
            {
                // Removes the mouse from the game before disposing it, so Game stops updating a
                // disposed component.
                Game.Components.Remove(Mouse);
                Mouse.Dispose();
            }
            base.Dispose(disposing);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // The batch exists only after LoadContent, which Game runs during initialisation
            // before any Draw.
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            base.LoadContent();
        }

        /// <summary>
        /// Adds a UIElement to the manager.
        /// </summary>
        /// <param name="element"></param>
        public void Add(UIElement element)
        {
            // There is no duplicate check, so an element added twice is updated and drawn twice.
            uiElements.Add(element);
        }

        /// <summary>
        /// Removes a UIElement from the manager.
        /// </summary>
        public void Remove(UIElement element)
        {
            // List.Remove drops only the first matching entry.
            uiElements.Remove(element);
        }

        /// <summary>
        /// Removes all UIElements.
        /// </summary>
        public void Reset()
        {
            uiElements.Clear();
        }

        public override void Update(GameTime gameTime)
        {
            // OrderBy reads the whole filtered list before the first element runs. Changes to the
            // list during this loop therefore take effect next frame, and equal DrawOrder values
            // keep insertion order.
            IOrderedEnumerable<UIElement> uis = uiElements.Where(i => i.Enabled).OrderBy(i => i.DrawOrder);
            foreach (UIElement element in uis)
            {
                element.Update(gameTime, Mouse);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            IOrderedEnumerable<UIElement> uis = uiElements.Where(i => i.Visible).OrderBy(i => i.DrawOrder);
            // One pass for all elements, so elements must draw into the given batch without
            // beginning their own.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            foreach (UIElement element in uis)
            {
                element.Draw(gameTime, spriteBatch);
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
