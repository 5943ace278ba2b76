using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lutas.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PenaltyShootout;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PenaltyShootout.Tests
{
    /// <summary>
    /// Runs the game as Program builds it, one frame at a time, and holds keys down on the
    /// keyboard that the game reads.
    /// </summary>
    class GameDriver : IDisposable
    {
        public readonly Game1 Game = new Game1();

        static List<Keys> PressedKeys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        public GUIManager Menu
        {
            get { return Game.Components.OfType<GUIManager>().First(); }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        public void Press(Keys key)
        {
            PressedKeys.Add(key);
            Frames(3);
            PressedKeys.Remove(key);
            Frames(3);
        }

        /// <summary>
        /// From the start: title, main menu, the level (0-based, tier one), one player, confirm.
        /// </summary>
        public Match StartMatch(int level)
        {
            Frames(150);
            Press(Keys.Space);
            Frames(30);
            Press(Keys.Space);
            Frames(30);
            for (int i = 0; i < level; i++)
                Press(Keys.Down);
            Press(Keys.Space);
            Frames(30);
            Press(Keys.Space);
            Press(Keys.Space);
            Press(Keys.Space);
            Frames(5);
            return Game.Components.OfType<Match>().First();
        }

        public void Dispose()
        {
            PressedKeys.Clear();
            Game.Dispose();
        }
    }
}
