/*
 * Runs a pooled 2D particle system drawn with a single texture. The constructor preallocates
 * maxParticles objects in a free queue; AddParticle moves one into the active list with a random
 * lifetime, spin and optional random tint, and does nothing once the pool is empty. Update
 * advances each active particle and returns expired ones to the queue, and Draw renders the rest
 * relative to the camera, fading them out as their life runs down. Initialize must run before
 * Draw, since it creates the SpriteBatch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lutas.Extensions;


namespace Lutas
{
    public class Particles : DrawableGameComponent 
    {
        public int MaxParticles { get; private set; }
        public bool RotationEnabled { get; set; }
        public bool AllowTintColour { get; set; }

        List<Particle> activeParticles = new List<Particle>();
        Queue<Particle> freeParticles = new Queue<Particle>();
        List<Particle> deadParticles = new List<Particle>();

        Random random = new Random();

        float minLife, maxLife;

        SpriteBatch spriteBatch;
        Texture2D tex;
        ICamera2D camera;

        public Particles(
            Game game, ICamera2D cam, Texture2D texParticle, float minLifeTime, float maxLifeTime, int maxParticles)
            : base(game)
        {
            camera = cam;

            tex = texParticle;
            MaxParticles = maxParticles;
            minLife = minLifeTime;
            maxLife = maxLifeTime;

            for (int i = 0; i != maxParticles; i++)
                freeParticles.Enqueue(new Particle());
        }

        public override void Initialize()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            base.Initialize();
        }

        public void AddParticle(Vector2 pos, Vector2 velocity, Vector2 acceleration, GameTime gameTime, float stopPos)
        {
            if (freeParticles.Count > 0)
            {
                Particle particle = freeParticles.Dequeue();
                particle.pos = pos;
                particle.velocity = velocity;
                particle.acceleration = acceleration;
                particle.stopPos = stopPos;

                // Lifetime is uniform in [minLife, maxLife); startLifeTime keeps the full span for
                // the fade ratio in Draw.
                particle.startLifeTime = particle.lifeTime = minLife + (float)random.NextDouble() * (maxLife - minLife);
                // Spin rate is uniform in [-π/4, π/4) before the factor of 5 applied in
                // UpdateWithRotation.
                particle.rotationVelocity = (float) random.NextDouble() * MathHelper.PiOver2 - MathHelper.PiOver4;

                particle.alive = true;

                if (AllowTintColour == true)
                    particle.colour = random.RandomColour();
                else
                    particle.colour = Color.White;

                activeParticles.Add(particle);
            }
        }

        public override void Update(GameTime gameTime)
        {
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (RotationEnabled == true)
                activeParticles.ForEach(p => { if (p.UpdateWithRotation(time) == false) deadParticles.Add(p); });
            else
                activeParticles.ForEach(p => { if (p.Update(time) == false) deadParticles.Add(p); });

            // Returned particles are reused by later AddParticle calls, which overwrite every
            // field except rotation.
            foreach (Particle particle in deadParticles)
            {
                activeParticles.Remove(particle);
                freeParticles.Enqueue(particle);
            }

            deadParticles.Clear();

            base.Update(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            activeParticles.Clear();
            freeParticles.Clear();
            if (spriteBatch != null)
                spriteBatch.Dispose();

            base.Dispose(disposing);
        }

        public override void Draw(GameTime gameTime)
        {
            int camX = camera.GetX();
            int camY = camera.GetY();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            Vector2 offsetLoc = Vector2.Zero;

            activeParticles.ForEach(p =>
            {
                // Subtracting the camera's integer position turns world coordinates into screen
                // coordinates.
                offsetLoc.X = p.pos.X - camX;
                offsetLoc.Y = p.pos.Y - camY;

                Color col = p.colour;
                // Alpha is the remaining share of life: 1.5 s left of 3 s gives 127, reaching 0 at
                // expiry; NonPremultiplied blending uses this alpha directly.
                col.A = (byte) (((p.lifeTime / p.startLifeTime) * 255));

                // The origin is Vector2.Zero, so rotation turns the texture about its top-left
                // corner, at scale 1.
                spriteBatch.Draw(tex, offsetLoc, null, col, p.rotation, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            });

            spriteBatch.End();

            base.Draw(gameTime);
        }


        class Particle
        {
            public Vector2 pos;
            public Vector2 velocity;
            public Vector2 acceleration;
            public float rotation;
            public float stopPos;
            public float lifeTime;
            public float startLifeTime;
            public float rotationVelocity;
            public bool alive;
            public Color colour;

            public bool Update(float time)
            {
                lifeTime -= time;

                if (lifeTime <= 0)
                {
                    alive = false;
                    lifeTime = 0;
                    return false;
                }

                // Velocity is integrated before the stop check and position after it, so a
                // particle below stopPos is snapped back to that line before it moves.
                velocity += acceleration * time;

                if (pos.Y > stopPos)
                {
                    // Crossing stopPos replaces the vertical speed with a quarter of the
                    // acceleration in the opposite sign: with acceleration.Y of 400 the new speed
                    // is -100, a small bounce.
                    velocity.Y = -0.25f * acceleration.Y;
                    pos.Y = stopPos;
                }

                pos += velocity * time;

                return true;
            }

            public bool UpdateWithRotation(float time)
            {
                // Rotation advances five times the stored rate, so the effective spin lies in
                // [-5π/4, 5π/4) radians per second.
                rotation += rotationVelocity * time * 5;

                return Update(time);
            }
        }
    }
}
