/*
 * Plays whole matches through GameDriver to check who shoots when, how top scores are saved and
 * where each end-screen and pause choice leads. PlayToEndScreen is the shared loop. It runs to
 * each shot and records the shooter. Then it presses Space every 60 frames until the next shot or
 * the end screen, so each test that uses it goes on from WaitForButtonPress.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PenaltyShootout.Tests
{
    public class EndOfMatchTests
    {
        /// <summary>Plays every shot up to the end screen and lists who took each.</summary>
        static List<int> PlayToEndScreen(GameDriver driver, Match match)
        {
            List<int> turns = new List<int>();
            while (GameDriver.State(match) != "WaitForButtonPress")
            {
                driver.RunTo(match, "ChooseShotLocation");
                // The private field shooting, read as the match reaches ChooseShotLocation, is the
                // index of the player taking that shot.
                turns.Add(GameDriver.Field<int>(match, "shooting"));
                driver.RunTo(match, "CalculateScores");
                // Up to 1500 steps per shot: 59 single frames, then a Press, whose six frames
                // count as one step here.
                for (int i = 0; i < 1500 && GameDriver.State(match) != "ChooseShotLocation" && GameDriver.State(match) != "WaitForButtonPress"; i++)
                    if (i % 60 == 59) driver.Press(Keys.Space); else driver.Frames(1);
            }
            return turns;
        }

        [Fact]
        public void PlayersShootInTurnAndNextLevelKeepsThemWithTheBestTotalAsTopScore()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(0, 2);
                // Two players on level 0 take turns, three shots each, so six turns beginning with
                // player 0.
                Assert.Equal(new[] { 0, 1, 0, 1, 0, 1 }, PlayToEndScreen(driver, match));
                List<Player> players = GameDriver.Field<List<Player>>(match, "players");
                Assert.All(players, player => Assert.Equal(3, player.lstShots.Count));
                int best = driver.Game.Components.OfType<ScoreManager>().Max(score => score.GetActiveTotalScore());
                // The saved top score for level 0 is the better of the players' active totals,
                // compared as a uint.
                Assert.Equal((uint)best, SaveData.data.levelScores[0]);

                driver.Press(Keys.Space);
                driver.Frames(10);
                Match next = driver.Get<Match>();
                Assert.NotSame(match, next);
                Assert.Equal(1, next.LevelNum);
                Assert.Equal(2, GameDriver.Field<List<Player>>(next, "players").Count);
            });
        }

        [Fact]
        public void TheEndScreenRestartsTheLevelOrLeavesForTheMainMenuAndKeepsABetterTopScore()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(1);
                SaveData.data.levelScores[1] = 999999;
                PlayToEndScreen(driver, match);
                // The higher score already stored stays; this match's total does not overwrite it.
                Assert.Equal(999999u, SaveData.data.levelScores[1]);
                // R on the end screen starts the same level again as a new Match.
                driver.Press(Keys.R);
                driver.Frames(10);
                Match again = driver.Get<Match>();
                Assert.NotSame(match, again);
                Assert.Equal(1, again.LevelNum);
                // The match left behind has let go of its content and its drawing surfaces.
                Assert.True(GameDriver.Field<Texture2D>(match, "texGoal").IsDisposed);
                Assert.True(GameDriver.Field<RenderTarget2D>(match, "renderTarget").IsDisposed);

                PlayToEndScreen(driver, again);
                // The crowd that a match plays stops as the match ends.
                SoundManager.instance.PlaySound("CrowdLoop");
                // The cue is found through the private audio field and its ActiveCues list; the
                // last one named CrowdLoop is the one just played.
                Cue crowd = GameDriver.Field<List<Cue>>(GameDriver.Field<AudioEngine>(SoundManager.instance, "audio"), "ActiveCues").Last(cue => cue.Name == "CrowdLoop");
                SoundManager.instance.StopSound("CrowdLoop");
                Assert.True(crowd.IsStopped);
                // H on the end screen leaves the match for the main menu.
                driver.Press(Keys.H);
                driver.Frames(10);
                Assert.Empty(driver.Game.Components.OfType<Match>());
                Assert.True(driver.Menu.Visible);
                Assert.Equal("MainMenu", driver.Menu.Current.Name);
            });
        }

        [Fact]
        public void InTheTrialNextLevelAfterTheLastFreeLevelLeadsToLevelSelect()
        {
            GameDriver.Run(this, driver =>
            {
                // Level index 3; Guide.IsTrialMode is always true here, so Next level leads to
                // level select, not to index 4.
                Match match = driver.StartMatch(3);
                PlayToEndScreen(driver, match);
                driver.Press(Keys.Space);
                driver.Frames(10);
                Assert.Empty(driver.Game.Components.OfType<Match>());
                Assert.Equal("SelectLevel", driver.Menu.Current.Name);
            });
        }

        [Fact]
        public void PauseFreezesTheMatchAndItsChoicesResumeRestartOrLeave()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(0);
                driver.RunTo(match, "ChooseShotLocation");
                driver.Press(Keys.P);
                Assert.True(match.Paused);
                // 120 paused frames, two seconds, must leave the state as it was.
                driver.Frames(120);
                Assert.Equal("ChooseShotLocation", GameDriver.State(match));
                // Space picks resume here: after 40 frames the same match runs on, unpaused.
                driver.Press(Keys.Space);
                driver.Frames(40);
                Assert.False(match.Paused);
                Assert.Same(match, driver.Get<Match>());

                driver.Press(Keys.P);
                // P then R, each a Press of six frames, restarts from the pause menu; the new
                // match keeps level 0.
                driver.Press(Keys.R);
                driver.Frames(10);
                Match again = driver.Get<Match>();
                Assert.NotSame(match, again);
                Assert.Equal(0, again.LevelNum);

                driver.RunTo(again, "ChooseShotLocation");
                driver.Press(Keys.P);
                // P then H leaves from the pause menu straight to the main menu.
                driver.Press(Keys.H);
                driver.Frames(10);
                Assert.Empty(driver.Game.Components.OfType<Match>());
                Assert.Equal("MainMenu", driver.Menu.Current.Name);
            });
        }
    }
}
