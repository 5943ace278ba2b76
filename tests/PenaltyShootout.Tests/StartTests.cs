/*
 * An xUnit test runs the game frame by frame through GameDriver and checks which menu is current
 * before and after a Space press.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PenaltyShootout.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheGameStartsAtTheTitleScreenAndStartMovesToTheMainMenu()
        {
            GameDriver.Run(this, driver =>
            {
                driver.Frames(150);
                Assert.Equal("StartScreen", driver.Menu.Current.Name);

                driver.Press(Keys.Space);
                // The assertion waits ten frames so the key press has frames in which to take
                // effect.
                driver.Frames(10);
                Assert.Equal("MainMenu", driver.Menu.Current.Name);
            });
        }
    }
}
