using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Lutas.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using PenaltyShootout;
using Xunit;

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

        /// <summary>The folder that holds this game's saves: a fresh one, never the user's.</summary>
        public readonly string SaveFolder = Directory.CreateTempSubdirectory("PenaltyShootout").FullName;

        public GameDriver()
        {
            StorageDevice.RootDirectory = SaveFolder;
            // One update of 1/60 s a frame, however long drawing takes on this machine.
            Game.MaxElapsedTime = Game.TargetElapsedTime;
        }

        /// <summary>
        /// Runs the test's body on a new game in a test process of its own: the game keeps its
        /// graphics in static fields, so a process holds one game.
        /// </summary>
        public static void Run(object test, Action<GameDriver> body, [System.Runtime.CompilerServices.CallerMemberName] string method = "")
        {
            string name = test.GetType().FullName + "." + method;
            if (Environment.GetEnvironmentVariable("GAME_TEST") == name)
            {
                // As Program.Main does, so that a second game window in the process finds the same GL library.
                NativeLibrary.TryLoad("libGL.so.1", out _);
                using (GameDriver driver = new GameDriver())
                    body(driver);
                return;
            }
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "test \"" + typeof(GameDriver).Assembly.Location + "\" --filter FullyQualifiedName=" + name)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["GAME_TEST"] = name;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, output);
            }
        }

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

        public void Hold(Keys key, int frames)
        {
            PressedKeys.Add(key);
            Frames(frames);
            PressedKeys.Remove(key);
        }

        public void Press(Keys key)
        {
            PressedKeys.Add(key);
            Frames(3);
            PressedKeys.Remove(key);
            Frames(3);
        }

        /// <summary>
        /// From the start: title, main menu, the level (0-based, tier one), the players at the
        /// keyboard (the hook runs as player select opens), confirm.
        /// </summary>
        public Match StartMatch(int level, int players = 1, Action atPlayerSelect = null)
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
            atPlayerSelect?.Invoke();
            Press(Keys.Space);
            for (int i = 1; i < players; i++)
            {
                Press(Keys.Down);
                Press(Keys.Space);
            }
            Press(Keys.Space);
            Press(Keys.Space);
            Frames(5);
            return Game.Components.OfType<Match>().First();
        }

        /// <summary>The match's private state, by name.</summary>
        public static string State(Match match)
        {
            return typeof(Match).GetProperty("State", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(match).ToString();
        }

        /// <summary>
        /// Runs frames, pressing Space now and then as a player would, until the match is in the
        /// state; fails after the frame limit.
        /// </summary>
        public void RunTo(Match match, string state, int limit = 3000)
        {
            for (int i = 0; State(match) != state; i++)
            {
                if (i == limit)
                    throw new TimeoutException("The match stayed in " + State(match) + ", not " + state);
                if (i % 60 == 59)
                    Press(Keys.Space);
                else
                    Frames(1);
            }
        }

        /// <summary>A private field of an object of the game's.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>The first enabled component of the type.</summary>
        public T Get<T>()
        {
            return Game.Components.OfType<T>().First();
        }

        public void Dispose()
        {
            PressedKeys.Clear();
            Game.Dispose();
            Directory.Delete(SaveFolder, true);
        }
    }
}
