/*
 * Checks the match's steps one at a time through GameDriver, each test in its own process. The
 * steps are the intro, the camera, the bubble board, the spot choice, the item wheel, the aim and
 * the kick. Most tests read private fields, and the private State by name, so they rest on Match's
 * internal names.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PenaltyShootout.Tests
{
    public class MatchTests
    {
        [Fact]
        public void TheLevelIntroWaitsForActionThenTheShotScreensLeadToTheSpots()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(0);
                // 400 frames, over six seconds, without input must leave the intro waiting.
                driver.Frames(400);
                Assert.Equal("MatchIntro", GameDriver.State(match));
                driver.Press(Keys.Space);
                driver.Frames(400);
                Assert.Equal("ChooseShotLocation", GameDriver.State(match));
            });
        }

        [Fact]
        public void TheCameraTurnsToFaceWhatItFollowsFromBesideIt()
        {
            GameDriver.Run(this, driver =>
            {
                // Five frames let the game set up before its private camera field is read.
                driver.Frames(5);
                Camera camera = GameDriver.Field<Camera>(driver.Game, "camera");
                Vector3 from = new Vector3(30, 10, -30), at = new Vector3(0, 0, -30);
                // Seen from (30, 10, -30) toward (0, 0, -30), forward should be (-30, -10, 0)
                // normalized, about (-0.95, -0.32, 0); a dot product above 0.99 allows roughly 8
                // degrees off.
                camera.SetFollowCamera(new StaticCamera(from, at));
                driver.Frames(150);
                Assert.True(Vector3.Dot(camera.Rotation.Forward, Vector3.Normalize(at - from)) > 0.99f, "the camera faces " + camera.Rotation.Forward);
            });
        }

        [Fact]
        public void ABubbleGrowsToItsSizeAndShrinksToASmallerOne()
        {
            GameDriver.Run(this, driver =>
            {
                GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100));
                BubbleBoard empty = new BubbleBoard(driver.Game, null), bubble = new BubbleBoard(driver.Game, null, new Rectangle(0, 0, 200, 100));
                empty.Show();
                bubble.Show();
                // Twenty steps of 100 ms give two seconds for both boards to reach State None, the
                // one with no size and the 200 by 100 one.
                for (int i = 0; i < 20; i++)
                {
                    empty.Update(step);
                    bubble.Update(step);
                }
                Assert.Equal((BubbleBoard.State.None, BubbleBoard.State.None), (empty.CurrentState, bubble.CurrentState));
                bubble.SetSize(new Rectangle(0, 0, 100, 50));
                for (int i = 0; i < 20; i++)
                    bubble.Update(step);
                // After shrinking to 100 by 50, the private size field must equal the new
                // rectangle exactly.
                Assert.Equal((BubbleBoard.State.None, new Rectangle(0, 0, 100, 50)), (bubble.CurrentState, GameDriver.Field<Rectangle>(bubble, "size")));
            });
        }

        [Fact]
        public void TheChosenSpotPlacesTheBallAndSetsTheShotsMultiplier()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(4);
                driver.RunTo(match, "ChooseShotLocation");
                List<ScoringMarker> markers = GameDriver.Field<List<ScoringMarker>>(match, "scoringMarkers");
                Assert.Equal(1, markers[0].MultiplierValue);
                // The spots take input once the level has faded in.
                for (int i = 0; i < 60 && GameDriver.Field<int>(match, "curScoringMarker") == 0; i++)
                    driver.Press(Keys.Right);
                // Right is pressed only until curScoringMarker leaves 0; the ball check below
                // takes the spot reached to be index 1.
                driver.Press(Keys.Space);
                Assert.Equal("ItemWheel", GameDriver.State(match));
                Assert.Equal(2, markers[GameDriver.Field<int>(match, "curScoringMarker")].MultiplierValue);
                Vector3 ball = driver.Get<Ball>().Position, spot = markers[1].Position;
                // Only X and Z are compared, each within 0.5, so the ball's height is not checked.
                Assert.True(Math.Abs(ball.X - spot.X) < 0.5f && Math.Abs(ball.Z - spot.Z) < 0.5f, ball + " is not at " + spot);
            });
        }

        [Fact]
        public void TheItemWheelStopsOnFireAndItsItemIsApplied()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(4);
                driver.RunTo(match, "ItemWheel");
                Wind wind = GameDriver.Field<Wind>(match, "wind");
                // The wind speed is read before the wheel stops, to compare with what the item
                // leaves.
                int speed = wind.SpeedMPH;
                driver.Frames(30);
                driver.Press(Keys.Space);
                // Space stops the wheel after 30 frames of spin; the item has taken effect by
                // ChooseShotDirection, within 600 frames.
                driver.RunTo(match, "ChooseShotDirection", 600);
                switch (GameDriver.Field<ItemWheel>(match, "itemWheel").SelectedItem)
                {
                    case ItemWheel.ItemType.DoubleWind: Assert.Equal(2 * speed, wind.SpeedMPH); break;
                    case ItemWheel.ItemType.NoWind: Assert.Equal(0, wind.SpeedMPH); break;
                    case ItemWheel.ItemType.ScoreBonus: Assert.True(GameDriver.Field<bool>(match, "addScoreBonus")); break;
                    case ItemWheel.ItemType.MadJohn: Assert.Single(GameDriver.Field<List<Vector4>>(match, "madJohns")); break;
                    case ItemWheel.ItemType.HeadSpin: Assert.Equal(MathHelper.Pi, GameDriver.Field<float>(driver.Get<Camera>(), "rollRotDest"), 3); break;
                    // Any other item must leave the wind as it was.
                    default: Assert.Equal(speed, wind.SpeedMPH); break;
                }
            });
        }

        [Fact]
        public void TheAimStaysWithin45DegreesAndThePowerBarKicksWithItsPower()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(0);
                driver.RunTo(match, "ChooseShotDirection");
                AimShot aim = GameDriver.Field<AimShot>(match, "shotAim");
                driver.Hold(Keys.Left, 300);
                // Holding Left 300 frames drives the aim to its limit, -3π/4, 45 degrees from the
                // centre at -π/2, with 0.01 of slack.
                Assert.InRange(aim.Rotation, -MathHelper.Pi * 0.75f - 0.01f, -MathHelper.PiOver2);
                driver.Hold(Keys.Right, 600);
                // 600 frames of Right cross the centre and stop at the other limit, -π/4.
                Assert.InRange(aim.Rotation, -MathHelper.PiOver2, -MathHelper.PiOver4 + 0.01f);

                driver.RunTo(match, "Idle");
                driver.Frames(30);
                driver.Press(Keys.Space);
                Shooting power = GameDriver.Field<Shooting>(match, "shotPower");
                // The expected force is taken right after the Space press, from the power bar as
                // it stood then.
                Vector3 force = power.CalculateForce(aim.Direction);
                Ball ball = driver.Get<Ball>();
                driver.RunTo(match, "Shot", 300);
                Vector3 velocity = ball.CurrentForce;
                // The kick's force, five times the power bar's, acts on the ball for one 1/60 s step.
                Vector3 expected = force * 5 / 60 / ball.PhysicsBody.Mass;
                // For example, a bar force of length 60 on a mass of 1 expects a velocity of 5,
                // and anything within 1.25 of it passes.
                Assert.True(Vector3.Distance(velocity, expected) < 0.25f * expected.Length(), velocity + " after a kick of " + expected);
            });
        }
    }
}
