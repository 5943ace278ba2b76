/*
 * Animates up to eight wind streaks drawn as light trails. Each Update, WindTrails turns the
 * wind's speed into a drift speed and sign, advances the active trails and restarts idle ones at
 * random. A WindTrail goes from Start through WindUp and WindDown to Moving while drifting along
 * X. Past its end point it parks out of view in Wait for two seconds, then becomes Complete and
 * can be reused. Create must run on a trail before its Update, since it sets the position and
 * bounds and resets the light trail.
 */
using System;
using JigLibX.Physics;
using Lutas.Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PenaltyShootout
{
    enum WindState { Start, WindUp, WindDown, Moving, Wait, Complete }

    class WindTrail
    {
        private static Random rnd = new Random();
        public WindState State { get; private set; }
        public LightTrail lightTrail;

        private float startPoint;
        private float midPoint;
        private float endPoint;
        private float windUpY;
        private float windDownY;
        private Vector3 Position;
        private float waitTime;

        public WindTrail()
        {
            // Starting as Complete means WindTrails does not update the trail until a random
            // Create.
            State = WindState.Complete;
        }

        public void Update(GameTime gameTime, float speed)
        {
            Vector3 OldPosition = Position;

            if (State == WindState.WindUp)
            {
                // Moves Y toward the target by a fraction equal to the elapsed seconds: at 60 fps
                // a gap of 1 shrinks by about 0.017 per frame, and the phase ends within 0.01.
                Position.Y += (windUpY - Position.Y) * (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (Math.Abs(Position.Y - windUpY) < 0.01f)
                {
                    State = WindState.WindDown;
                }
            }

            // Checked after WindUp in the same call, so a trail that reaches windUpY starts moving
            // toward windDownY in the same Update.
            if (State == WindState.WindDown)
            {
                Position.Y += (windDownY - Position.Y) * (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (Math.Abs(Position.Y - windDownY) < 0.01f)
                {
                    State = WindState.Moving;
                }
            }

            // Tested after the Y phases, so WindUp begins on the next Update once X passes
            // midPoint.
            if (State == WindState.Start && Position.X > midPoint)
            {
                State = WindState.WindUp;
            }

            if (State != WindState.Complete && State != WindState.Wait)
            {
                // Every active state drifts by the speed's magnitude along +X and sinks 0.05 units
                // a second; the sign of speed only affects the mirroring below.
                Position.X += Math.Abs(speed) * (float)gameTime.ElapsedGameTime.TotalSeconds;
                Position.Y -= 0.05f * (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (Position.X > endPoint)
                {
                    State = WindState.Wait;
                    Position.Y = 50; //remove from view
                }
            }

            // A negative speed mirrors X so the streak runs the other way and adds one point. A
            // positive speed adds the halfway point and the current position, two points per
            // frame.
            if (speed < 0)
            {
                lightTrail.AddPoint(new Vector3(
                    -Position.X, Position.Y, Position.Z));
            }
            else
            {
                lightTrail.AddPoint((Position + OldPosition) * 0.5f);
                lightTrail.AddPoint(Position);
            }

            if (State == WindState.Wait)
            {
                // Counts down the two seconds set by Create; the trail keeps adding points at
                // height 50 meanwhile.
                waitTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (waitTime <= 0)
                {
                    State = WindState.Complete;
                }
            }

            lightTrail.Update(gameTime);
        }

        public void Draw()
        {
            lightTrail.DrawBatch();
        }

        public static void Create(Game game, WindTrail w)
        {
            // midPoint falls a random 0.2 to 0.8 of the way from start to end: start 0, end 10 and
            // a fraction of 0.5 give 5. windUpY lies below the start height and windDownY above
            // it.
            w.Position = rnd.NextVector3(-25, 25, 5, 10, -35, -50);
            w.startPoint = w.Position.X;
            w.endPoint = w.Position.X + rnd.NextFloat(7, 20);
            w.midPoint = w.startPoint + (w.endPoint - w.startPoint) * rnd.NextFloat(0.2f, 0.8f);
            w.windUpY = w.Position.Y + rnd.NextFloat(-2.0f, -0.1f);
            w.windDownY = w.Position.Y + rnd.NextFloat(0.1f, 2);
            w.waitTime = 2;
            w.lightTrail.Reset();
            w.State = WindState.Start;
        }
    }

    public class WindTrails
    {
        private const int MaxTrails = 8;

        WindTrail[] windTrails = new WindTrail[MaxTrails];
        private Game game;
        private Wind wind;

        private Random rnd = new Random();

        public WindTrails(Game game, Wind wind)
        {
            this.game = game;
            this.wind = wind;
            for (int i = 0; i < MaxTrails; i++)
            {
                windTrails[i] = new WindTrail();
                // The third argument is 20 for trails 0 and 1, 40 for 2 and 3, 60 for 4 and 5 and
                // 80 for 6 and 7, through integer division.
                windTrails[i].lightTrail = new LightTrail(game, new Color(1, 1, 1, 0.125f),
                    20 * ((i / 2) + 1), new Vector2(0.3f, 0.075f), false);
            }
        }

        public void Update(GameTime gameTime)
        {
            // Buckets the absolute mph: 0 gives 0, 1–5 give 4, 6–10 give 6, 11–15 give 8 and
            // anything higher gives 10. The sign comes from wind.Direction.X, so 12 mph with a
            // negative X gives -8.
            int speed = Math.Abs(wind.SpeedMPH);
            float windSpeed;
            if (speed == 0) windSpeed = 0;
            else if (speed > 0 && speed <= 5) windSpeed = 4;
            else if (speed > 5 && speed <= 10) windSpeed = 6;
            else if (speed > 10 && speed <= 15) windSpeed = 8;
            else windSpeed = 10;

            if (wind.Direction.X < 0)
                windSpeed = -windSpeed;

            for (int i = 0; i < MaxTrails; i++)
            {
                // Each Update, an idle trail restarts with a 1 in 60 chance, since Next(0, 60)
                // returns 0 to 59.
                if (windTrails[i].State != WindState.Complete)
                    windTrails[i].Update(gameTime, windSpeed);
                else if (rnd.Next(0, 60) == 1)
                    WindTrail.Create(game, windTrails[i]);
            }
        }

        public void Draw(Camera camera)
        {
            for (int i = 0; i < MaxTrails; i++)
            {
                // On every pass this prepares the first trail's LightTrail with the camera, then
                // draws each trail that is not Complete.
                windTrails[0].lightTrail.PrepareBatch(camera);
                if (windTrails[i].State != WindState.Complete)
                {
                    windTrails[i].Draw();
                }
            }
        }
    }
}
