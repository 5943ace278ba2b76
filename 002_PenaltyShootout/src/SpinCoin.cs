/*
 * Renders a textured medal model in screen pixel coordinates, optionally spinning about its
 * vertical axis. LoadAllContent builds one BasicEffect whose orthographic projection maps X and Y
 * straight to viewport pixels, picks the texture from the coin type and assigns the effect to
 * every mesh part of one shared model. Update advances the spin angle by SpinSpeed, and Draw
 * composes scale, optional rotation and a move to Position into the world matrix before drawing.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace PenaltyShootout
{
    public class SpinCoin : DrawableGameComponent
    {
        BasicEffect effect;

        CoinType type;
        Model model;

        public enum CoinType
        {
            None, Bronze, Silver, Gold
        }

        public float Scale { get; set;}

        public Vector2 Position { get; set; }

        public float SpinSpeed { get; set; }
        public float Rotation { get; set; }

        public float Alpha { get; set; }

        public bool Rotate { get; set; }

        public SpinCoin(Game game, CoinType type)
            : base(game)
        {
            this.type = type;
            // Defaults: the model scaled 50 times, a spin of 1 radian per second, fully opaque.
            Scale = 50;
            SpinSpeed = 1;
            Alpha = 1f;
            Position = new Vector2();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void LoadAllContent()
        {
            //Model
            effect = new BasicEffect(GraphicsDevice);

            // Top is 0 and bottom is the viewport height, so Y grows downward like sprite
            // coordinates. With near 0.1 and far -500, the depth 279 used in Draw maps to (279 +
            // 0.1) / 500.1 ≈ 0.56, inside the clip range.
            effect.Projection = Matrix.CreateOrthographicOffCenter(0.0f, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, 0.0f, 0.1f, -500f);
            effect.View = Matrix.Identity;

            effect.TextureEnabled = true;
            effect.EnableDefaultLighting();
            
            //Texture
            switch (type)
            {
                case CoinType.Bronze:
                    effect.Texture = Game.Content.Load<Texture2D>(@"Medals\MedalBronze");
                    break;
                case CoinType.Silver:
                    effect.Texture = Game.Content.Load<Texture2D>(@"Medals\MedalSilver");
                    break;
                case CoinType.Gold:
                    effect.Texture = Game.Content.Load<Texture2D>(@"Medals\MedalGoldDiffuseMap");
                    break;
            }

            // Every coin type shares this mesh; only the texture differs.
            model = Game.Content.Load<Model>(@"Medals\MedalBronzeModel");
            
            foreach (ModelMesh mesh in model.Meshes)
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = effect;
                }
            
        }
        
        protected override void LoadContent()
        {
            LoadAllContent();
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            //Rotate the model
            Rotation += (float)(SpinSpeed * gameTime.ElapsedGameTime.TotalSeconds);
            // WrapAngle keeps Rotation within -π to π so it never grows without bound; at
            // SpinSpeed 1 a full turn takes about 6.28 s.
            Rotation = MathHelper.WrapAngle(Rotation);

            base.Update(gameTime);
        }


        public override void Draw(GameTime gameTime)
        {
            // These states are set on every draw because SpriteBatch changes blend, depth and
            // rasterizer state; without the depth buffer the mesh faces would overlap in draw
            // order.
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            // With AlphaBlend set above, values below 1 fade the whole coin.
            effect.Alpha = Alpha;

            // Scale applies first, then the spin about the model's Y axis, then the move to the
            // pixel position at fixed depth 279, so the coin turns in place rather than orbiting.
            if (Rotate)
                effect.World = Matrix.CreateScale(Scale) *
                    Matrix.CreateRotationY(Rotation) *
                    Matrix.CreateTranslation(Position.X, Position.Y, 279);
            else
                effect.World = Matrix.CreateScale(Scale) *
                    Matrix.CreateTranslation(Position.X, Position.Y, 279);

  
            effect.Techniques[0].Passes[0].Apply();

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    meshPart.Effect = effect;

                //Draw the model
                mesh.Draw();
            }


            base.Draw(gameTime);
        }
    }
}
