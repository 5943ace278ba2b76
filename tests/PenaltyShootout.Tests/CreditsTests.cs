using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
                driver.Frames(150);
                driver.Press(Keys.Space);
                driver.Frames(30);
                driver.Press(Keys.Space);
                driver.Frames(30);
                driver.Press(Keys.Space);
                driver.Frames(30);
                driver.Menu.AddData("Level", GameLevels.NumLevels - 1);
                driver.Press(Keys.Space);
                driver.Press(Keys.Space);
                driver.Press(Keys.Space);
                Match match = driver.Get<Match>();
                Assert.Equal(GameLevels.NumLevels - 1, match.LevelNum);
                // Its shots played out, as MatchWon follows the last one.
                driver.RunTo(match, "ChooseShotLocation");
                typeof(Match).GetProperty("State", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(match, Enum.Parse(typeof(Match).GetNestedType("MatchState", System.Reflection.BindingFlags.NonPublic), "MatchWon"));
                driver.RunTo(match, "Finished", 600);
                driver.Frames(60);

                Credits credits = driver.Get<Credits>();
                Assert.Empty(driver.Game.Components.OfType<Match>());
                Assert.False(driver.Menu.Visible);
                Assert.Equal(Credits.State.Showing, credits.CurrentState);

                // As pad B or Back ends them.
                typeof(Credits).GetField("state", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(credits, Credits.State.Finished);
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
                driver.Game.Content.RootDirectory = "Missing";
                Exception exception = Assert.ThrowsAny<Exception>(() => driver.Frames(1));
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
    }
}
