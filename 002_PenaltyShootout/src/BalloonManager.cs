/*
 * Scatters coloured balloons over a grid inside a box, bobs them up and down, grows new ones to
 * full size, pops them on contact and removes them once popped. Balloons are grouped by colour so
 * that one shared BasicEffect is set to each colour once and then reused for every balloon of that
 * colour. Callers add balloons with AddBalloons, test a sphere with CheckBalloonCollisions, and
 * draw through Draw(Camera), which needs LoadContent to have run.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Lutas.Extensions;

namespace PenaltyShootout
{
    /// <summary>
    /// Manages the floating balloons
    /// </summary>
    public class BalloonManager : DrawableGameComponent
    {
        /// <summary>
        /// Top of the bob range above a balloon's base height; the offset moves between 0 and this
        /// value.
        /// </summary>
        private const float MaxOffsetHeight = 0.2f;

        private class Balloon
        {
            public Vector3 position;
            public float offset;
            public float direction;
            public float scale;
            public bool Popped { get; private set; }
            public BoundingSphere bsphere;

            /// <summary>
            /// Scale 2 puts the balloon in Update's popping branch, where the next nonzero frame
            /// pushes it past 2 and it is removed.
            /// </summary>
            public void Pop()
            {
                scale = 2f; // popped!
                this.Popped = true;
            }
        }

        /// <summary>
        /// Basic effect used to draw the balloon model
        /// </summary>
        BasicEffect effect;

        /// <summary>
        /// Balloon model
        /// </summary>
        Model model;

        /// <summary>
        /// Local content manager
        /// </summary>
        ContentManager content;

        System.Random rnd = new System.Random();

        /// <summary>
        /// direction the balloon is floating (1 or -1)
        /// </summary>
        float balloonDirection = 1f;

        /// <summary>
        /// Every colour key must exist before AddBalloons indexes it; ClearBalloons, called by the
        /// constructor, adds an empty list for each colour.
        /// </summary>
        Dictionary<Color, List<Balloon>> balloons = new Dictionary<Color, List<Balloon>>();

        Color[] colors = new Color[] { Color.Red, Color.Blue, Color.Yellow };

        /// <summary>
        /// Removal waits until after each colour's loop, because removing from a List inside its
        /// foreach throws InvalidOperationException.
        /// </summary>
        List<Balloon> balloonsToRemove = new List<Balloon>();

        public BalloonManager(Game game)
            : base(game) 
        {
            ClearBalloons();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // A separate content manager, sharing the game's services and root directory, loads
            // the balloon model independently of Game.Content.
            content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
            model = content.Load<Model>(@"Balloon\Balloon2");

            // The first mesh part must carry a BasicEffect, or the cast yields null and the next
            // line throws; Draw reuses this one effect for every balloon.
            effect = model.Meshes[0].MeshParts[0].Effect as BasicEffect;
            effect.EnableDefaultLighting();
            effect.LightingEnabled = true;
            effect.AmbientLightColor = Game1.vAmbient;
            effect.SpecularColor = Vector3.One;
            effect.SpecularPower = 32;
            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.Direction = Game1.vLightDirection;
            effect.DirectionalLight0.DiffuseColor = Game1.vDiffuse;

            effect.PreferPerPixelLighting = true;
            base.LoadContent();
        }

        public void ClearBalloons()
        {
            balloons.Clear();
            foreach (var c in colors) balloons.Add(c, new List<Balloon>());
        }

        public void AddBalloons (int rows, int columns, BoundingBox bbox)
        {
            var width = bbox.Max.X - bbox.Min.X;
            var length = bbox.Max.Z - bbox.Min.Z;
            var columnWidth = width / columns;
            var rowLength = length / rows;

            // The loops run columns + 1 by rows + 1 so that points land on both edges of the box;
            // 2 rows and 3 columns give 12 balloons.
            for (int column = 0; column < columns + 1; column++)
            {
                for (int row = 0; row < rows + 1; row++)
                {
                    var noise = 0.4f;

                    // Each point is jittered by up to 40% of a cell, so edge balloons can sit
                    // outside the box; with X from 0 to 30 and 3 columns, column 2 lands between
                    // 16 and 24.
                    var nx = bbox.Min.X + (columnWidth * column) + rnd.NextFloat(-noise, noise) * columnWidth;
                    var nz = bbox.Min.Z + (rowLength * row) + rnd.NextFloat(-noise, noise) * rowLength;
                    var ny = rnd.NextFloat(bbox.Min.Y, bbox.Max.Y);

                    // Chooses -1 or 1 with equal odds, so each balloon starts bobbing either down
                    // or up.
                    balloonDirection = rnd.Next(2) == 0 ? -1 : 1;

                    // Balloons start at scale 0.1, and Update grows them to 1 in 450 ms; the
                    // collision sphere has radius 1 at the base position and does not follow the
                    // bob offset.
                    var balloon = new Balloon
                    {
                        position = new Vector3(nx, ny, nz),
                        offset = rnd.NextFloat(0f, MaxOffsetHeight),
                        direction = balloonDirection,
                        scale = 0.1f,
                        bsphere = new BoundingSphere(new Vector3(nx, ny, nz), 1f)
                    };
                    
                    var colourIndex = rnd.Next(0, colors.Length);

                    balloons[colors[colourIndex]].Add(balloon);
                }
            }
        }

        public int CheckBalloonCollisions(BoundingSphere sphere)
        {
            var popped = 0;

            foreach (var balloonList in this.balloons)
            {
                balloonList.Value.ForEach(balloon =>
                {
                    // Balloons already popped are skipped, so each balloon counts at most once,
                    // even while it waits for removal.
                    if (!balloon.Popped && sphere.Intersects(balloon.bsphere))
                    {
                        balloon.Pop();
                        popped++;
                    }
                });
            }

            return popped;
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            foreach (var balloons in this.balloons)
            {
                this.effect.DiffuseColor = balloons.Key.ToVector3();
                this.balloonsToRemove.Clear();
                
                foreach (var balloon in balloons.Value)
                {
                    // bobble up and down
                    balloon.offset += balloon.direction * dt * 0.000075f;
                    // The direction flips once the offset leaves the range 0 to 0.2; at 16.7 ms
                    // frames it moves about 0.00125 per frame, roughly 2.7 seconds per sweep, and
                    // it may overshoot slightly before turning.
                    if (balloon.offset > MaxOffsetHeight || balloon.offset < 0f)
                        balloon.direction = -balloon.direction;

                    // Scale above 1 means popping and scale below 1 means still growing; a balloon
                    // at exactly 1 is left as it is.
                    if (balloon.scale > 1f)
                    {
                        // balloon is popping... keep pumping up until balloon is really big
                        balloon.scale += dt * 0.005f;

                        // once balloon is really big, remove it
                        if (balloon.scale > 2f) this.balloonsToRemove.Add(balloon);

                    }
                    else if (balloon.scale < 1f)
                    {
                        // balloon is being returned to its regular size
                        balloon.scale += dt * 0.002f;

                        // make sure returned to original size
                        if (balloon.scale >= 1f) balloon.scale = 1f;
                    }
                }

                // remove balloons that have finished popping
                foreach (var balloon in this.balloonsToRemove) balloons.Value.Remove(balloon);
            }
            
            base.Update(gameTime);
        }

        /// <summary>
        /// This is not the component's Draw override, so the caller must invoke it with the camera;
        /// each colour sets the diffuse colour once, then every balloon of that colour is drawn
        /// with its own world matrix.
        /// </summary>
        public void Draw(Camera camera)
        {
            // set the camera matrices for the balloon effect            
            effect.Projection = camera.Projection;
            effect.View = camera.View;
            
            foreach (var balloons in this.balloons)
            {
                this.effect.DiffuseColor = balloons.Key.ToVector3();

                foreach (var balloon in balloons.Value)
                {
                    // Scale is applied uniformly, and the bob offset is added to Y before the
                    // translation.
                    effect.World =
                        Matrix.CreateScale(balloon.scale) *
                        Matrix.CreateTranslation(balloon.position + new Vector3(0f, balloon.offset, 0f));

                    model.Meshes[0].Draw();
                }
            }
        }

    }
}
