/*
 * Draws a glowing, open-ended cylinder as a textured triangle mesh with additive blending, and
 * tests whether a point lies inside its circular footprint. LoadContent builds a unit cylinder
 * once into a vertex buffer: radius 1 around the Y axis, running from y=0 to y=1. Update slowly
 * spins it about Y. Draw places that mesh using Size, the rotation and Position, then draws it two
 * more times as slightly larger shells. Setting Size also updates RadiusSquared, which Contains
 * reads; Draw hides rather than overrides the base Draw, so the owner has to call it directly.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PenaltyShootout
{
    public class GlowCylinder : DrawableGameComponent
    {
        VertexBuffer vb;
        Camera camera;
        int numPrimitives;

        Effect effect;
        int numSections, numSegments;

        /// <summary>
        /// Adds a random offset in [0,1) seconds to each instance's shader Time, so several
        /// cylinders do not animate in step.
        /// </summary>
        private float timeOffset = (float)rnd.NextDouble();

        /// <summary>
        /// The static initialiser runs before any instance is built, so timeOffset's initialiser
        /// can use this generator.
        /// </summary>
        static Random rnd = new Random();

        /// <summary>
        /// Square of Size.X, the horizontal radius. Contains compares against it. Size.Z is
        /// ignored, so stretching the cylinder in Z does not widen the hit test.
        /// </summary>
        public float RadiusSquared
        {
            get;
            private set;
        }

        public Color TintColour = Color.Green;

        private Vector3 size = Vector3.One;
        /// <summary>
        /// The setter keeps RadiusSquared in step with Size. For example, Size = (2, 1, 2) gives
        /// RadiusSquared = 4.
        /// </summary>
        public Vector3 Size
        {
            get { return size; }
            set
            {
                size = value;
                RadiusSquared = size.X * size.X;
            }
        }

        private Vector3 pos = Vector3.Zero;
        public Vector3 Position
        {
            get { return pos; }
            set
            {
                pos = value;
            }
        }

        public bool Animate { get; set; }

        /// <summary>
        /// numSections is the number of slices around the ring and numSegments is the number of
        /// horizontal bands up its height. RadiusSquared is set here from the default Size of
        /// (1,1,1).
        /// </summary>
        public GlowCylinder(Game game, Camera camera, int numSections, int numSegments)
            : base(game)
        {
            this.camera = camera;
            this.numSections = numSections;
            this.numSegments = numSegments;
            RadiusSquared = size.X * size.X;

            Animate = true;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            effect = Game.Content.Load<Effect>("GlowCylinder/GlowCylinder");
            effect.Parameters["numSegments"].SetValue(numSegments);
            effect.Parameters["xTexture"].SetValue(Game.Content.Load<Texture2D>("Markers/MultiplierZonePattern"));

            // Each section in each band is one quad made of two triangles. For example, 16
            // sections and 4 segments give 128 triangles and 384 vertices.
            numPrimitives = numSections * 2 * numSegments;

            // compute the orientations of the top and bottom circles
            float delta = (float)(2.0f * Math.PI / numSections);

            float heading_old = 0.0f;
            float heading = heading_old + delta;

            float xc_new = (float)Math.Cos(heading);
            float zc_new = (float)Math.Sin(heading);

            // The height of one band; the bands together span y=0 to y=1.
            float delta_v = 1.0f / numSegments;

            // create a buffer to hold the vertices
            VertexPositionColorTexture[] triangleVertices = new VertexPositionColorTexture[numPrimitives * 3];

            // setup all of the vertices for the cylinder
            int count = 0;

            // Bands are built from the bottom up. heading is not reset for each band; after
            // numSections steps it has advanced a full 2π, so the next band starts at the same
            // angle, up to float drift.
            for (int j = 0; j < numSegments; j++)
            {
                float v = delta_v * j;
                // generate the set of triangles for the cylinder
                for (int i = 0; i < numSections; i++)
                {
                    // compute the (x,z) projection in the xz-plane
                    float xc_old = (float)Math.Cos(heading_old);
                    float zc_old = (float)Math.Sin(heading_old);

                    // triangle 1, 2, & 3
                    triangleVertices[count++] = new VertexPositionColorTexture
                    {
                        Position = new Vector3(xc_old, v, zc_old),
                        Color = Color.White,
                        TextureCoordinate = new Vector2(0, 0)
                    };

                    triangleVertices[count++] = new VertexPositionColorTexture
                    {
                        Position = new Vector3(xc_old, v + delta_v, zc_old),
                        Color = Color.White,
                        TextureCoordinate = new Vector2(0, 1)
                    };

                    // Each quad carries texture coordinates from 0 to 1 in both directions, so the
                    // texture repeats once per section and band. Vertex winding does not matter,
                    // because Draw turns culling off.
                    triangleVertices[count++] = new VertexPositionColorTexture
                    {
                        Position = new Vector3(xc_new, v, zc_new),
                        Color = Color.White,
                        TextureCoordinate = new Vector2(1, 0)
                    };

                    // triangle 4, 5, & 6
                    triangleVertices[count++] = new VertexPositionColorTexture
                    {
                        Position = new Vector3(xc_new, v, zc_new),
                        Color = Color.White,
                        TextureCoordinate = new Vector2(1, 0)
                    };

                    triangleVertices[count++] = new VertexPositionColorTexture
                    {
                        Position = new Vector3(xc_old, v + delta_v, zc_old),
                        Color = Color.White,
                        TextureCoordinate = new Vector2(0, 1)
                    };

                    triangleVertices[count++] = new VertexPositionColorTexture
                    {
                        Position = new Vector3(xc_new, v + delta_v, zc_new),
                        Color = Color.White,
                        TextureCoordinate = new Vector2(1, 1)
                    };

                    // migrate heading
                    heading_old = heading;
                    // Advancing by delta each section makes the last quad's far edge land on 2π,
                    // which closes the ring.
                    heading = heading_old + delta;

                    xc_new = (float)Math.Cos(heading);
                    zc_new = (float)Math.Sin(heading);
                }
            }

            // create and initialize the vertex buffer
            vb = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColorTexture), numPrimitives * 3, BufferUsage.WriteOnly);

            // Copies the vertices into a write-only buffer; the local array is not kept after
            // LoadContent.
            vb.SetData(triangleVertices);

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Spins at 0.1 rad per second. At 60 fps that is about 0.0017 rad per frame. WrapAngle
            // keeps the angle within [-π, π].
            rotation = MathHelper.WrapAngle(rotation + 0.1f * (float)gameTime.ElapsedGameTime.TotalSeconds);

            base.Update(gameTime);
        }

        private float rotation = 0;

        public void Draw(GameTime gameTime)
        {
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["View"].SetValue(camera.View);

            // Scale is applied first, in object space, so Size.Y sets the height and Size.X/Z set
            // the radii before rotation and translation.
            Matrix world = Matrix.CreateScale(size) * Matrix.CreateRotationY(rotation) * Matrix.CreateTranslation(pos);
            effect.Parameters["World"].SetValue(world);
            effect.Parameters["TintColour"].SetValue(TintColour.ToVector4());

            if (Animate)
            {
                // The shader's time runs only while Animate is true; otherwise it is frozen at 0.
                effect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds + timeOffset);
            }
            else 
            {
                effect.Parameters["Time"].SetValue(0f);
            }

            // CullNone shows both the inner and outer faces. Additive blending makes overlapping
            // shells brighten each other. DepthRead tests against the scene without writing depth,
            // so the shells never hide one another. These device states stay set after Draw
            // returns.
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            GraphicsDevice.BlendState = BlendState.Additive;
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            GraphicsDevice.SetVertexBuffer(vb);

            foreach (EffectPass pass in effect.Techniques[0].Passes)
            {
                pass.Apply();

                GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, numPrimitives);
            }

            // draw aditional external layers
            effect.Parameters["World"].SetValue(Matrix.CreateScale(1.1f) * Matrix.CreateScale(-1f, 1f, 1f) * world);
            // This shell is scaled 1.1 uniformly in local space, so it is also taller, while its
            // base stays at Position. It is also mirrored in X, so its texture pattern is
            // reflected around the ring.
            foreach (EffectPass pass in effect.Techniques[0].Passes)
            {
                pass.Apply();
                GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, numPrimitives);
            }

            // The outermost shell is 20% larger and not mirrored.
            effect.Parameters["World"].SetValue(Matrix.CreateScale(1.2f) * world);
            foreach (EffectPass pass in effect.Techniques[0].Passes)
            {
                pass.Apply();
                GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, numPrimitives);
            }

            base.Draw(gameTime);
        }

        public bool Contains(Vector3 position)
        {
            Vector2 posCoord = new Vector2(pos.X, pos.Z);
            Vector2 coord = new Vector2(position.X, position.Z);

            // Only the horizontal XZ distance counts, so any height passes, and the boundary
            // itself is excluded. For example, with Position at the origin and Size.X = 2, the
            // point (1.5, 10, 1) gives 2.25 + 1 = 3.25 < 4, which is true.
            return (coord - posCoord).LengthSquared() < RadiusSquared;
        }
    }   
}
