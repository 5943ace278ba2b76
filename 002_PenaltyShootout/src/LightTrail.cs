/*
 * Renders a trail of camera-facing quads behind a moving point, using a ring of numParticles slots
 * in one vertex buffer. AddPoint writes four vertices at the front slot, Update retires the oldest
 * slot each time ParticleLifeTime milliseconds pass, and DrawBatch issues one or two indexed draws
 * covering the live range from back to front. Each vertex carries a shared position plus a corner
 * code; the LightTrail effect receives the camera position and billboard size from PrepareBatch,
 * which must run before DrawBatch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lutas;
using Lutas.GUI;
using Lutas.Extensions;

namespace PenaltyShootout
{
    public class LightTrail
    {
        /// <summary>
        /// Layout: position (12 bytes), colour as four floats (16 bytes) at offset 12, and the
        /// quad-corner code at offset 28 tagged as texture coordinate 0, giving a 36-byte stride.
        /// </summary>
        private struct VertexPositionColorBillboard : IVertexType
        {
            public Vector3 Position;
            public Vector4 Color;
            public Vector2 BillboardPos;
            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return VertexDeclaration; }
            }
            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                    new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                    new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
                    new VertexElement(sizeof(float) * (3 + 4), VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));
        }
        /// <summary>
        /// Scratch vertices reused by AddPoint; colour and corner codes are set once in InitPoints,
        /// and after that only Position changes.
        /// </summary>
        private VertexPositionColorBillboard[] quad = new VertexPositionColorBillboard[4];

        private VertexBuffer vb;
        private IndexBuffer ib;
        /// <summary>
        /// front is the next slot to write and back the oldest live slot; equal values mean empty,
        /// so at most numParticles - 1 points are live at once.
        /// </summary>
        private int front;
        private int back;
        private int numParticles;
        public float ParticleLifeTime { get; set; }
        private Color colour;
        private Pulse pulse;

        private Effect vertEffect;
        private Texture2D texColours;
        private Vector2 size;

        private Game Game;

        /// <summary>
        /// Milliseconds left before the oldest point is retired.
        /// </summary>
        float backParticleTime;

        public LightTrail(Game game, Color colour, int numParticles, Vector2 size, bool alphaEdges)
        {
            this.Game = game;
            this.numParticles = numParticles;
            this.colour = colour;
            // InitPoints reads Game, colour and numParticles, so all three must be assigned before
            // this call.
            InitPoints();

            this.size = size;

            SetupTrailEffect(alphaEdges);

            ParticleLifeTime = 50.0f;

            pulse = new Pulse(1.0f);
            pulse.AddLoopLabel();
            pulse.AddAction(Pulse.ActionType.LinearTransformation, 200, 2);
            pulse.AddAction(Pulse.ActionType.LinearTransformation, 200, 1);
            pulse.AddLoop();

            Reset();
        }

        public void Reset()
        {
            front = 0;
            back = 0;

            // Vertex data is left in place; with front equal to back DrawBatch draws nothing, so
            // old vertices are not shown.
            backParticleTime = ParticleLifeTime;
        }


        private void InitPoints()
        {
            const float LF = 0.0f;
            const float RG = 1.0f;
            const float TP = 1.0f;
            const float BM = 0.0f;

            for (int i = 0; i != 4; i++)
            {
                quad[i] = new VertexPositionColorBillboard()
                {
                    Color = colour.ToVector4()
                };
            }
            // Corner codes: (0,0) bottom-left, (0,1) top-left, (1,0) bottom-right, (1,1)
            // top-right, in the vertex order the index pattern below expects.
            quad[0].BillboardPos = new Vector2(LF, BM);
            quad[1].BillboardPos = new Vector2(LF, TP);
            quad[2].BillboardPos = new Vector2(RG, BM);
            quad[3].BillboardPos = new Vector2(RG, TP);

            vb = new VertexBuffer(
                Game.GraphicsDevice,
                typeof(VertexPositionColorBillboard),
                4 * numParticles,
                BufferUsage.WriteOnly);

                ib = new IndexBuffer(
                Game.GraphicsDevice,
                IndexElementSize.SixteenBits,
                6 * numParticles,
                BufferUsage.WriteOnly);

            {
                // Indices are signed 16-bit, so vertex numbers up to 32767 fit, which holds while
                // numParticles is at most 8192.
                short[] indices = new short[numParticles * 6];
                {
                    int i = 0;
                    for (int j = 0; j != numParticles * 6; )
                    {
                        // The post-increment plus i += 3 moves i by 4 per quad; slot k gives
                        // triangles 4k, 4k+1, 4k+2 and 4k+2, 4k+1, 4k+3, so the first quad is
                        // 0,1,2 then 2,1,3.
                        indices[j++] = (short)(i++);
                        indices[j++] = (short)(i);
                        indices[j++] = (short)(i + 1);
                        indices[j++] = (short)(i + 1);
                        indices[j++] = (short)(i);
                        indices[j++] = (short)(i + 2);
                        i += 3;
                    }
                }

                ib.SetData<short>(indices);
            }
        }

        private void SetupTrailEffect(bool alphaEdges)
        {
            vertEffect = Game.Content.Load<Effect>("LightTrail");

            // An 8x1 strip bound as the effect's Texture; by default every texel is white at 0.2
            // alpha.
            texColours = new Texture2D(Game.GraphicsDevice, 8, 1);

            Color[] colours = new Color[8];
            for (int i = 0; i < 1; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    colours[i * 8 + j] = new Color(1, 1, 1, 0.2f);
                }
            }

            if (alphaEdges)
            {
                // With alphaEdges the uniform array is replaced by one whose alpha rises from 0.1
                // at both ends to 0.6 in the middle.
                colours = new Color[8]
				{
					new Color(1,1,1,0.1f),
					new Color(1,1,1,0.2f),
					new Color(1,1,1,0.4f),
					new Color(1,1,1,0.6f),
					new Color(1,1,1,0.6f),
					new Color(1,1,1,0.4f),
					new Color(1,1,1,0.2f),
					new Color(1,1,1,0.1f)
				};
            }


            texColours.SetData<Color>(colours);
            vertEffect.Parameters["Texture"].SetValue(texColours);
        }

        public void AddPoint(Vector3 point)
        {
            quad[0].Position = point;
            quad[1].Position = point;
            quad[2].Position = point;
            quad[3].Position = point;

            // The byte offset is slot times 4 vertices times the 36-byte stride; slot 3 starts at
            // byte 432.
            this.vb.SetData<VertexPositionColorBillboard>(
                front * 4 * VertexPositionColorBillboard.VertexDeclaration.VertexStride,

                quad,
                0,
                4,

                VertexPositionColorBillboard.VertexDeclaration.VertexStride);

            front++;

            if (front == numParticles)
                front = 0;

            // Reaching back means the ring is full, so the oldest point is dropped to keep front
            // and back apart; the lifetime countdown is not reset here.
            if (front == back)
                RemovePoint();
        }

        private void RemovePoint()
        {
            back++;

            if (back == numParticles)
                back = 0;
        }

        public void Update(GameTime gameTime)
        {
            // Only the oldest point ages, and at most one point is removed per call, so a full
            // ring of n points takes about n lifetimes to empty.
            if (front != back)
            {
                backParticleTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (backParticleTime < 0)
                {
                    RemovePoint();
                    // The overshoot is discarded rather than carried: with a 50 ms lifetime and 60
                    // ms frames, one point leaves every frame.
                    backParticleTime = ParticleLifeTime;
                }
            }
        }

        public void PrepareBatch(Camera camera)
        {
            // Counter-clockwise culling, alpha blending and default depth testing and writing are
            // set for the quads.
            Game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // No world matrix is applied: positions passed to AddPoint are used as world
            // coordinates with view times projection.
            vertEffect.Parameters["wvp"].SetValue(camera.View * camera.Projection);
            vertEffect.Parameters["CamPos"].SetValue(camera.Position);
            vertEffect.Parameters["billboardSize"].SetValue(size);
            vertEffect.Parameters["halfBillboardSize"].SetValue(size / 2);
            // Applying the first pass binds the effect for the draw calls that DrawBatch makes
            // next.
            vertEffect.Techniques[0].Passes[0].Apply();
        }

        public void DrawBatch()
        {
            // PrepareBatch should have been called
            this.Game.GraphicsDevice.SetVertexBuffer(vb);
            this.Game.GraphicsDevice.Indices = ib;

            // Contiguous case: slots back to front - 1, each taking 6 indices and 2 triangles;
            // with back 2 and front 5 the draw starts at index 12 and covers 6 triangles.
            if (this.front > this.back)
            {
                this.Game.GraphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList,
                    0,
                    0,
                    this.vb.VertexCount,
                    this.back * 6,
                    (this.front - this.back) * 2);
            }
            else if (this.back > this.front)
            {
                // Slots 0 to front - 1 hold points; slot front is the next to be written.
                if (this.front > 0)
                    this.Game.GraphicsDevice.DrawIndexedPrimitives(
                        PrimitiveType.TriangleList,
                        0,
                        0,
                        this.vb.VertexCount,
                        0,
                        this.front * 2);

                // Tail of the wrapped range: slots back through numParticles - 1.
                this.Game.GraphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList,
                    0,
                    0,
                    this.vb.VertexCount,
                    this.back * 6,
                    (this.numParticles - this.back) * 2);
            }
        }

        public void Draw(Camera camera)
        {
            this.PrepareBatch(camera);
            this.DrawBatch();
        }
    }
}
