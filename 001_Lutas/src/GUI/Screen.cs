using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Lutas.GUI
{
    /// <summary>
    /// Controls the current GUI interface
    /// </summary>
    public class Screen : IDisposable
    {
        /// <summary>
        /// Gets this screens manager
        /// </summary>
        public GUIManager Manager { get; internal set; }

        /// <summary>
        /// Input profile for this screen, if desired
        /// </summary>
        public SimpleInput DefaultInput { get; set; }

        /// <summary>
        /// The name of this screen
        /// </summary>
        public string Name { get; private set; }
        
        public virtual bool AcceptDefaultBackButton
        {
            get { return true; }
        }

        public Screen(string name)
        {
            this.Name = name;
        }

        List<PulseButton> pulseButtons = new List<PulseButton>();
        protected PulseButton AddPulseButton(PulseButton.Button button, Vector2 position)
        {
            
            PulseButton pButton = new PulseButton(this.Manager.Game, button, PulseButton.StandardActions, position);
            pButton.Initialize();
            pulseButtons.Add(pButton);
            return pButton;
        }

        protected void RemovePulseButtons()
        {
            pulseButtons.ForEach((i) => { i.Dispose(); });
            pulseButtons.Clear();
        }
        /// <summary>
        /// Called when this GUI becomes the active GUI
        /// </summary>
        public virtual void OnResume()
        {
        }

        /// <summary>
        /// Called when this GUI is switched out of being the active GUI
        /// </summary>
        public virtual void OnLeave()
        {
        }

        /// <summary>
        /// Loads graphics content.
        /// </summary>
        public virtual void LoadContent(ContentManager content)
        {
        }

        /// <summary>
        /// Triggers when a transition animation has completed
        /// </summary>
        public virtual void TransitionCompleted()
        {
        }

        // UPDATE

        public virtual void Update(GameTime gameTime)
        {
            pulseButtons.ForEach((i) => { i.Update(gameTime); });
        }

        /// <summary>
        /// Draws the GUI on screen.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            pulseButtons.ForEach((i) => { i.Draw(spriteBatch); });
        }

        public virtual void Dispose()
        { 
            RemovePulseButtons();
        }
    }
}
