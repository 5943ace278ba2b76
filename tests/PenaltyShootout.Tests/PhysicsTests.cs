using System.Collections.Generic;
using System.Linq;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PenaltyShootout.Tests
{
    public class PhysicsTests
    {
        static ScoreManager Kick(GameDriver driver, Match match, int aimFrames, int powerFrames)
        {
            driver.RunTo(match, "ChooseShotDirection");
            // Calm, as the item wheel's doubled wind can carry a wide shot 8 m back into the goal.
            GameDriver.Field<Wind>(match, "wind").MultiplySpeed(0);
            driver.Hold(Keys.Left, aimFrames);
            driver.RunTo(match, "Idle");
            driver.Frames(powerFrames);
            driver.Press(Keys.Space);
            driver.RunTo(match, "Shot", 300);
            return driver.Get<ScoreManager>();
        }

        /// <summary>Puts the ball down and kicks it along -Z, as the avatar's kick does.</summary>
        static void Push(Ball ball, Vector3 from, float force)
        {
            ball.Reset();
            ball.Position = from;
            ball.PhysicsBody.EnableBody();
            ball.ApplyForce(new Vector3(0, 0, -force));
        }

        [Fact]
        public void ABallKickedAtTheGoalCrossesTheGoalLineAndCountsAGoal()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(0);
                ScoreManager score = Kick(driver, match, 0, 40);
                driver.RunTo(match, "Goal", 400);
                driver.Frames(30);
                Assert.True(score.ContainsScoreType(ScoreManager.ScoreType.ItsGood));
                Assert.True(driver.Get<Ball>().Position.Z < -56);
                // The trail's oldest points fade out while the ball flies.
                Assert.True(GameDriver.Field<int>(GameDriver.Field<LightTrail>(match, "lightTrail"), "back") > 0);
            });
        }

        [Fact]
        public void ABallKickedWideMisses()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(0);
                ScoreManager score = Kick(driver, match, 120, 60);
                driver.RunTo(match, "Miss", 400);
                Assert.False(score.ContainsScoreType(ScoreManager.ScoreType.ItsGood));
            });
        }

        [Fact]
        public void ABallHittingThePostOrABlockIsToldApart()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(4);
                driver.RunTo(match, "Idle");
                Ball ball = driver.Get<Ball>();
                ScoreManager score = driver.Get<ScoreManager>();

                // Straight at the post from close by, so that the shot's wind cannot carry it off.
                Push(ball, new Vector3(10.25f, 1, -54.5f), 1);
                driver.Frames(60);
                Assert.True(score.ContainsScoreType(ScoreManager.ScoreType.HitThePost));
                Assert.False(score.ContainsScoreType(ScoreManager.ScoreType.BoxHit));
                // The award's bubble shows, from the pool that leaves out air time's and crowd surf's.
                Assert.Contains(GameDriver.Field<BubbleBoard[]>(score, "scoreBubbles").Take(18), bubble => bubble.CurrentState != BubbleBoard.State.Hidden);

                // Straight at the nearest block.
                Cube block = driver.Game.Components.OfType<Cube>().OrderByDescending(cube => cube.Position.Z).First();
                Push(ball, block.Position + new Vector3(0, 0, 5), 1);
                driver.Frames(60);
                Assert.True(score.ContainsScoreType(ScoreManager.ScoreType.BoxHit));
            });
        }

        [Fact]
        public void ABallDroppedOnThePitchBouncesAndComesToRest()
        {
            GameDriver.Run(this, driver =>
            {
                driver.Frames(5);
                Ball ball = driver.Get<Ball>();
                Push(ball, new Vector3(0, 3, -20), 0);
                ball.PhysicsBody.SetActive();
                float lowest = 3, bounce = 0;
                for (int i = 0; i < 600 && ball.IsMoving; i++)
                {
                    driver.Frames(1);
                    lowest = System.Math.Min(lowest, ball.Position.Y);
                    if (lowest < 0.2f)
                        bounce = System.Math.Max(bounce, ball.Position.Y);
                }
                Assert.True(bounce > lowest + 0.1f);
                Assert.False(ball.IsMoving);
                Assert.InRange(ball.Position.Y, 0.05f, 0.15f);

                // A mesh of two parts: the second part's triangles join the second part's vertices.
                ModelMeshPart part = driver.Game.Content.Load<Model>("Stadium\\Pitch").Meshes.First(mesh => mesh.Name.StartsWith("physics_")).MeshParts[0];
                Matrix transform = Matrix.Identity;
                List<Vector3> vertices = new List<Vector3>();
                List<TriangleVertexIndices> triangles = new List<TriangleVertexIndices>();
                PhysicsHelpers.ConvertToPhysicsMesh(part, ref transform, ref vertices, ref triangles, false);
                int firstVertices = vertices.Count, firstTriangles = triangles.Count;
                PhysicsHelpers.ConvertToPhysicsMesh(part, ref transform, ref vertices, ref triangles, false);
                Assert.Equal(triangles.Take(firstTriangles).Select(t => (t.I0 + firstVertices, t.I1 + firstVertices, t.I2 + firstVertices)),
                    triangles.Skip(firstTriangles).Select(t => (t.I0, t.I1, t.I2)));
            });
        }

        [Fact]
        public void AStructureBuildsTowersAndPyramidsWhereAskedAndUnloadsToBeBuiltAgain()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(4);
                driver.RunTo(match, "ChooseShotLocation");
                Structure structure = match.collisionCubes;
                List<Body> bodies = GameDriver.Field<List<Body>>(PhysicsSystem.CurrentPhysicsSystem, "bodies");
                int levelBodies = bodies.Count, levelCubes = driver.Game.Components.OfType<Cube>().Count();
                Assert.True(levelCubes > 0);
                structure.Unload();
                Assert.Empty(driver.Game.Components.OfType<Cube>());
                Assert.Equal(levelBodies - levelCubes, bodies.Count);

                // A tower three by four and two high: ten cubes round each layer, one to a place.
                structure.AddTower(new Vector3(0, 1, -40), 3, 2, 4, 2);
                Vector3[] tower = driver.Game.Components.OfType<Cube>().Select(cube => cube.StartPosition).ToArray();
                Assert.Equal(20, tower.Length);
                Assert.Equal(20, tower.Distinct().Count());
                structure.Clear();

                // A pyramid of three by three under one, of cubes of the given size round the given centre.
                structure.MakePyramid(3, new Vector3(6, 1, -40), new Vector3(2));
                Cube[] pyramid = driver.Game.Components.OfType<Cube>().ToArray();
                Assert.Equal(10, pyramid.Length);
                Assert.All(pyramid, cube => Assert.Equal(new Vector3(2), cube.Size));
                Assert.Equal(new Vector3(6, 3, -40), pyramid.Last().StartPosition);
            });
        }

        [Fact]
        public void AStackOfBlocksFromALevelDrawsInItsColoursAndStandsStillUntilHit()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(4);
                driver.RunTo(match, "ChooseShotLocation");
                driver.Frames(120);
                Vector3[] before = driver.Game.Components.OfType<Cube>().Select(cube => cube.Position).ToArray();
                Assert.True(before.Length > 0);
                Assert.True(match.collisionCubes.IsStationary());
                driver.Frames(120);
                Assert.Equal(before, driver.Game.Components.OfType<Cube>().Select(cube => cube.Position).ToArray());

                Cube block = driver.Game.Components.OfType<Cube>().OrderByDescending(cube => cube.Position.Z).First();
                Camera camera = GameDriver.Field<Camera>(driver.Game, "camera");
                Vector3 centre = driver.Game.GraphicsDevice.Viewport.Project(block.Position, camera.Projection, camera.View, Matrix.Identity);
                Color[] middle = new Color[1];
                driver.Game.GraphicsDevice.GetBackBufferData(new Rectangle((int)centre.X, (int)centre.Y, 1, 1), middle, 0, 1);
                Assert.True(middle[0].R + middle[0].G + middle[0].B > 60, "the block draws " + middle[0]);

                Ball ball = driver.Get<Ball>();
                Push(ball, block.Position + new Vector3(0, 0, 4), 3);
                driver.Frames(30);
                Assert.False(match.collisionCubes.IsStationary());
            });
        }
    
        [Fact]
        public void ABallHittingAnExplosiveBlockBlastsTheBlocksAround()
        {
            GameDriver.Run(this, driver =>
            {
                Match match = driver.StartMatch(0);
                driver.RunTo(match, "Idle");
                Vector3 spot = new Vector3(6, 1, -44);
                match.collisionCubes.AddCube(spot, new Vector3(2), Color.White, Structure.CubeType.Explosive);
                match.collisionCubes.AddCube(spot + new Vector3(2.5f, 0, 0), new Vector3(2), Color.White, Structure.CubeType.Dynamic);
                driver.Frames(60);
                Cube neighbour = driver.Game.Components.OfType<Cube>().Last();
                Cube bomb = driver.Game.Components.OfType<Cube>().First(cube => cube.Immovable);
                Vector3 before = neighbour.Position;

                Push(driver.Get<Ball>(), bomb.Position + new Vector3(0, 0, 5), 1);
                driver.Frames(60);
                Assert.NotEmpty(GameDriver.Field<System.Collections.Generic.List<Explosion>>(match, "lstExplosions"));
                Assert.True(Vector3.Distance(before, neighbour.Position) > 0.5f, "the block beside the blast stayed at " + before);
            });
        }
    }
}
