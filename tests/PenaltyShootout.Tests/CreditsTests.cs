/*
 * The first two tests run the game through GameDriver, each in a process of its own, and the third
 * launches a copy of the built game. The credits test skips the last level's shots by setting the
 * match's private state through reflection. It then reads the fireworks' pixel array and the back
 * buffer. The crash tests make the start throw, once in the test process through a missing content
 * folder and once in the launched game through a broken level file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Lutas;
using Lutas.Transition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PenaltyShootout.Tests
{
    public class CreditsTests
    {
        [Fact]
        public void NextLevelAfterTheLastLevelShowsTheCreditsWhoseEndLeadsToTheMainMenu()
        {
            GameDriver.Run(this, driver =>
            {
                // A saved game could reach the last level; here the test picks it in player select.
                Match match = driver.StartMatch(0, 1, () => driver.Menu.AddData("Level", GameLevels.NumLevels - 1));
                // The hook's Level data picks index NumLevels - 1, the last level, so no level
                // index follows it.
                Assert.Equal(GameLevels.NumLevels - 1, match.LevelNum);
                // Its shots played out, as MatchWon follows the last one.
                driver.RunTo(match, "ChooseShotLocation");
                // State is a non-public property and MatchState a non-public nested enum, so both
                // are found by name; renaming either in Match breaks this line at run time, not at
                // build.
                typeof(Match).GetProperty("State", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(match, Enum.Parse(typeof(Match).GetNestedType("MatchState", System.Reflection.BindingFlags.NonPublic), "MatchWon"));
                driver.RunTo(match, "Finished", 600);
                driver.Frames(60);

                // Get uses First, which throws when no Credits component exists, so this line
                // alone checks that the credits started.
                Credits credits = driver.Get<Credits>();
                Assert.Empty(driver.Game.Components.OfType<Match>());
                Assert.False(driver.Menu.Visible);
                Assert.Equal(Credits.State.Showing, credits.CurrentState);

                // The fireworks' picture, lit white all over, reaches the screen and then fades.
                uint[] picture = GameDriver.Field<uint[]>(GameDriver.Field<Fireworks.Fireworks>(credits, "fireworks"), "pix0");
                // pix0 is a private field of the credits' Fireworks object; every entry gets all
                // bits set, and two frames let that picture reach the screen.
                Array.Fill(picture, 0xffffffff);
                driver.Frames(2);
                int width = driver.Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
                Color[] bottom = new Color[width * 40];
                // The 40 rows from y 660 must then average above 200 of 255 in red.
                driver.Game.GraphicsDevice.GetBackBufferData(new Rectangle(0, 660, width, 40), bottom, 0, bottom.Length);
                Assert.True(bottom.Average(pixel => pixel.R) > 200);
                driver.Frames(150);
                // pixel & 0xff keeps each entry's lowest byte; once 255, its mean must be under 64
                // after 150 more frames.
                Assert.True(picture.Average(pixel => pixel & 0xff) < 64);

                // Two players press B and Back at once: the credits end with one fade.
                int fades = driver.Game.Components.OfType<FadeInOut>().Count();
                InputManager.Input.Enabled = false;
                InputManager.Input.GP[0] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.B);
                InputManager.Input.GP[1] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Back);
                driver.Frames(1);
                Assert.Equal(Credits.State.Finished, credits.CurrentState);
                // Exactly one FadeInOut more than before: the second button in the same frame must
                // not start a second fade.
                Assert.Equal(fades + 1, driver.Game.Components.OfType<FadeInOut>().Count());
                InputManager.Input.Enabled = true;
                driver.Frames(10);
                Assert.Empty(driver.Game.Components.OfType<Credits>());
                Assert.True(driver.Menu.Visible);
                Assert.Equal("MainMenu", driver.Menu.Current.Name);
            });
        }

        [Fact]
        public void AnExceptionFromTheStartShowsTheCrashScreenWithItsMessage()
        {
            GameDriver.Run(this, driver =>
            {
                // Content loads from this root, so the first frame throws; ThrowsAny accepts an
                // exception of any type, derived ones included.
                driver.Game.Content.RootDirectory = "Missing";
                Exception exception = Assert.ThrowsAny<Exception>(() => driver.Frames(1));
                // The failed game is disposed before CrashDebugGame creates its own window and
                // device.
                driver.Game.Dispose();

                using (CrashDebugGame crash = new CrashDebugGame(exception))
                {
                    for (int i = 0; i < 3; i++)
                        crash.RunOneFrame();
                    int width = crash.GraphicsDevice.PresentationParameters.BackBufferWidth;
                    Color[] pixels = new Color[width * 200];
                    crash.GraphicsDevice.GetBackBufferData(new Rectangle(0, 0, width, 200), pixels, 0, pixels.Length);
                    // The exception's line, from y 140 to 160, holds white text.
                    Assert.True(pixels.Skip(140 * width).Take(20 * width).Count(pixel => pixel.R > 200) > 100);
                }
            });
        }

        [Fact]
        public void AStartThatThrowsKeepsTheCrashScreenOpen()
        {
            // The built game, started as Program starts it, with its first level file unreadable.
            string built = AppContext.BaseDirectory;
            // The build is copied into a fresh temp folder, so breaking a level file leaves the
            // test's own output untouched.
            string copy = Directory.CreateTempSubdirectory("PenaltyShootout").FullName;
            try
            {
                foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(copy, Path.GetRelativePath(built, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                string level = Path.Combine(copy, "Content", "Levels", "Level1.txt");
                string[] lines = File.ReadAllLines(level);
                // The fourth line of Level1.txt becomes the word lots, so loading the first level
                // throws as the game starts.
                lines[3] = "lots";
                File.WriteAllLines(level, lines);

                // The crash screen's window follows the game's closed one; that crashed one start in two.
                for (int i = 0; i < 5; i++)
                    using (Process game = Process.Start("dotnet", "\"" + Path.Combine(copy, "PenaltyShootout.dll") + "\""))
                    {
                        // A crash screen that stays up keeps the process alive past the 3 s wait;
                        // if it has exited, the message gives its exit code.
                        Assert.False(game.WaitForExit(3000), "the crash screen ended with exit code " + (game.HasExited ? game.ExitCode : 0));
                        game.Kill();
                        game.WaitForExit();
                    }
            }
            finally
            {
                // The copy is deleted even when an assert fails.
                Directory.Delete(copy, true);
            }
        }
    }
}
