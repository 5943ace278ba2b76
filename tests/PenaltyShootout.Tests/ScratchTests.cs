using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PenaltyShootout.Tests
{
    public class ScratchTests
    {
        [Fact]
        public void Scratch()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(0);
                string last = "";
                for (int i = 0; i < 6000 && !match.Finished; i++)
                {
                    string s = GameDriver.State(match);
                    if (s != last) File.AppendAllText("/tmp/scratch.log", $"\n{i} {s} gui={GameDriver.Field<Lutas.GUI.GUIManager>(match, "gui").Current.Name} total={driver.Get<ScoreManager>().TotalScore} sm={driver.Get<ScoreManager>().State}");
                    last = s;
                    if (i % 60 == 59) driver.Press(Keys.Space); else driver.Frames(1);
                }
                File.AppendAllText("/tmp/scratch.log", $"\nend finished={match.Finished} result={match.MatchResult}");
                driver.Frames(30);
                File.AppendAllText("/tmp/scratch.log", $"\nafter: matches={driver.Game.Components.OfType<Match>().Count()} menu={driver.Menu.Current.Name} {driver.Menu.Visible}");
            });
        }
    }
}
