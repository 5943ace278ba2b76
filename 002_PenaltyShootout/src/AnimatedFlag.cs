/*
 * Builds a flat 32 by 16 vertex grid as a textured triangle mesh and uploads its vertices and
 * indices to GPU buffers once in Initialize. It then draws the mesh with a custom effect whose
 * Time parameter Update sets each frame. Draw can first render an offset copy as a translucent
 * black shadow, then renders the flag itself with the current alpha and both textures. Initialize
 * must run before Update or Draw, because both use the effect and buffers it creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PenaltyShootout
{
    public class AnimatedFlag : GameComponent
    {
        /// <summary>
        /// Loaded in Initialize, which also sets the lighting values once; Draw overwrites wvp,
        /// Texture, Texture2 and Alpha on every call.
        /// </summary>
        private Effect effect;
        public Texture2D Texture;
        public Texture2D Texture2;
        private Texture2D shadowTexture;
        /// <summary>
        /// The default of 1 is fully opaque; Draw skips both passes when this is exactly 0.
        /// </summary>
        private float alpha = 1.0f;
        public float Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }
        public Matrix World;
        public bool Shadow { get; set; }

        private VertexBuffer vb;
        private IndexBuffer ib;

        public AnimatedFlag(Microsoft.Xna.Framework.Game game) : base(game)
        {            
        }

        public override void Initialize()
        {
            Vector2 scale = new Vector2(0.25f, 0.25f); 
            // should be 32 x 16
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[512];
            // Centres the grid on the local origin: with a scale of 0.25 the offset is (-4, -2),
            // so x runs from -4 to 3.75 and y from -2 to 1.75.
            Vector2 origin = -new Vector2(16 * scale.X, 8 * scale.Y);
            int i, j, index;
            for (i = 0; i < 32; i++)
            {
                for (j = 0; j < 16; j++)
                {
                    // Row-major with 32 vertices per row, so i = 3, j = 2 lands at 3 + 64 = 67;
                    // the index loop below assumes this layout.
                    index = i + (j * 32);
                    vertices[index].Position = new Vector3(i * scale.X + origin.X, j * scale.Y + origin.Y, 0);
                    // V is flipped so row 0 samples v = 1, and row 15 reaches v = 1/16. U stops at
                    // 31/32 because the grid has no closing column at 1.0.
                    vertices[index].TextureCoordinate = new Vector2(i / 32.0f, 1.0f - j / 16.0f);
                    vertices[index].Normal = Vector3.Forward;
                }
            }
            vb = new VertexBuffer(Game.GraphicsDevice, typeof(VertexPositionNormalTexture), vertices.Length,
                BufferUsage.WriteOnly);
            vb.SetData(vertices);

            // 15 rows by 31 columns of quads, at six indices each, gives 2790 indices; the highest
            // vertex index, 511, fits in 16 bits.
            ushort[] indices = new ushort[31 * 15 * 6];
            int count = 0;
            int p0, p1, p2, p3;
            // 31 * 15 quads
            for (i = 0; i < 15; i++)
            {
                for (j = 0; j < 31; j++)
                {
                    p0 = j + (i * 32);
                    p1 = j + 1 + (i * 32);
                    p2 = j + ((i + 1) * 32);
                    p3 = j + 1 + ((i + 1) * 32);
                    // Each quad becomes triangles (p0, p1, p2) and (p1, p3, p2) with the same
                    // winding, so the CullClockwise state in Draw keeps or drops both halves
                    // together.
                    indices[count++] = (ushort)p0;
                    indices[count++] = (ushort)p1;
                    indices[count++] = (ushort)p2;
                    indices[count++] = (ushort)p1;
                    indices[count++] = (ushort)p3;
                    indices[count++] = (ushort)p2;
                }
            }
            this.ib = new IndexBuffer(Game.GraphicsDevice, IndexElementSize.SixteenBits,
                indices.Length, BufferUsage.WriteOnly);
            this.ib.SetData(indices);

            effect = Game.Content.Load<Effect>("Flags\\FlagEffect");
            effect.Parameters["LightDirection"].SetValue(Game1.vLightDirection);
            effect.Parameters["AmbientIntensity"].SetValue(0.5f);
            effect.Parameters["AmbientColor"].SetValue(Game1.vAmbient);
            effect.Parameters["Texture"].SetValue(Texture);

            // An 8 by 8 texture of black at 0.2 alpha, which stands in for the flag texture during
            // the shadow pass.
            shadowTexture = new Texture2D(Game.GraphicsDevice, 8, 8);
            Color[] colors = new Color[64];
            for (i = 0; i < 64; i++)
                colors[i] = new Color(0f, 0f, 0f, 0.2f);
            shadowTexture.SetData(colors);

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // The shader's time input runs at three times game time.
            effect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds * 3);
            
            base.Update(gameTime);
        }

        public void Draw(Camera camera)
        {
            if (alpha == 0.0f)
                return;

            // Depth testing is off for both passes and set back to Default at the end; the
            // rasterizer and blend states set here stay in place afterwards.
            Game.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            Game.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
            Game.GraphicsDevice.Indices = ib;
            Game.GraphicsDevice.SetVertexBuffer(vb);
            if (Shadow)
            {
                Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                // The shadow offset is applied after World, in world space: 0.2 along +X, 0.2 down
                // and 1 toward -Z, before view and projection.
                effect.Parameters["wvp"].SetValue(World * Matrix.CreateTranslation(
                    new Vector3(0.2f, -0.2f, -1)) * camera.View * camera.Projection);
                // The main pass below switches Texture back to the flag texture.
                effect.Parameters["Texture"].SetValue(shadowTexture);
                effect.Techniques[0].Passes[0].Apply();
                Game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                    vb.VertexCount, 0, ib.IndexCount / 3);
            }
            Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            effect.Parameters["wvp"].SetValue(World * camera.View * camera.Projection);
            effect.Parameters["Alpha"].SetValue(alpha);
            effect.Parameters["Texture"].SetValue(Texture);
            effect.Parameters["Texture2"].SetValue(Texture2);
            effect.Techniques[0].Passes[0].Apply();          
            Game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                vb.VertexCount, 0, ib.IndexCount / 3);
            Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
