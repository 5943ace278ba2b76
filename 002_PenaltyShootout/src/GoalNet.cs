/*
 * Simulates and draws a cloth-like goal net as a grid of vertices moved by Verlet integration.
 * Initialize builds the grid, the triangle index buffer, distance constraints between neighbouring
 * vertices and a set of pinned vertices, and must run before Update or any drawing. Each Update,
 * while EnablePhysics is true, advances positions under gravity, relaxes the constraints, re-pins
 * the fixed vertices, recomputes normals and re-uploads the whole vertex array. TakeShot injects a
 * push by editing a vertex's previous position, and Draw and DrawShadow render the same buffers
 * with different lighting and world transforms.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
#endregion

namespace PenaltyShootout
{
    public class GoalNet : DrawableGameComponent
    {
        VertexBuffer vb;                                //physical representation
        IndexBuffer ib;
        Texture2D texNet;
        BasicEffect effect;
        VertexPositionNormalTexture[] vertices;
        /// <summary>
        /// Vertex index is column + row * NumHorizontal; because indices are stored as ushort, the
        /// grid can hold at most 65,536 vertices.
        /// </summary>
        readonly int NumHorizontal, NumVertical;        //no. of verts in each dimension - must be even numbers
        Vector3 size;

        /// <summary>
        /// Number of neighbour links: (H-1)*V horizontal plus H*(V-1) vertical, which equals 2HV -
        /// H - V; for a 4 x 3 grid that is 9 + 8 = 17.
        /// </summary>
        readonly int NumConstraints;                    //physical representation
        Constraint[] constraints;
        ushort[] indices;
        /// <summary>
        /// Positions from the previous step. Verlet keeps no explicit velocity, so the difference
        /// between a vertex's position and its oldPos acts as its velocity.
        /// </summary>
        Vector3[] oldPos;
        /// <summary>
        /// Pinned vertices: maps a vertex index to the local position it is snapped back to after
        /// every relaxation pass.
        /// </summary>
        Dictionary<int, Vector3> goalPostConstraints;

        Matrix world;
        public BoundingBox Bounds { get; private set; }

        public bool EnablePhysics { get; set; }


        /// <summary>
        /// Acceleration in the net's local space; the small +Z part adds a steady drift along the
        /// net's depth axis alongside the downward pull.
        /// </summary>
        Vector3 gravity = new Vector3(0, -9.8f, 0.1f);

        public GoalNet(Game game, int numHorizontal, int numVertical, Vector3 size, Matrix world) :
            base(game)
        {
            NumHorizontal = numHorizontal;
            NumVertical = numVertical;
            NumConstraints = NumHorizontal * NumVertical * 2 - NumHorizontal - NumVertical;
            oldPos = new Vector3[NumHorizontal * NumVertical];
            EnablePhysics = true;
            this.size = size;
            this.world = world;
        }

        public override void Initialize()  
        {
            // initialise physical representation of the goal net
            // positions and normals
            vertices = new VertexPositionNormalTexture[NumHorizontal * NumVertical];
            // Integer halving centres the grid on the local origin: with 20 columns of width 0.5
            // the first column sits at x = -10 * 0.5 = -5.
            Vector2 topCorner = -new Vector2(NumHorizontal/2 * size.X,NumVertical/2 * size.Y);
            for (int j = 0; j < NumHorizontal; ++j)
            {
                for (int k = 0; k < NumVertical; ++k)
                {
                    int index = j + k * NumHorizontal;
                    vertices[index].Position = new Vector3(j * size.X + topCorner.X, k * size.Y + topCorner.Y, 0);
                    // Coordinates alternate between 0 and 1 from one vertex to the next, so each
                    // cell shows the whole texture and neighbouring cells mirror it.
                    vertices[index].TextureCoordinate = new Vector2(j % 2 == 0 ? 0 : 1, k % 2 == 0 ? 0 : 1);
                    vertices[index].Normal = Vector3.Forward;
                    // Starting oldPos equal to the position gives every vertex zero initial
                    // velocity.
                    oldPos[index] = vertices[index].Position;
                }
            }
            // The box is built from the local grid extent with ±2 in Z, then both corners are
            // transformed into world space by the net's world matrix.
            Vector3 corner1 = Vector3.Transform(new Vector3(topCorner.X, topCorner.Y, -2), world);
            Vector3 corner2 = Vector3.Transform(new Vector3(-topCorner.X, -topCorner.Y, 2), world);
            Bounds = new BoundingBox(corner1, corner2);

            vb = new VertexBuffer(Game.GraphicsDevice, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.WriteOnly);
            vb.SetData<VertexPositionNormalTexture>(vertices);




            // Create our indices
            indices = new ushort[(NumHorizontal - 1) * (NumVertical - 1) * 6];
            int ind = 0;
            // Two triangles per grid cell, both sharing the cell's diagonal from indexNextX to
            // indexNextZ.
            for (int z = 0; z < NumVertical - 1; z++)
            {
                for (int x = 0; x < NumHorizontal - 1; x++)
                {
                    int index = x + z * NumHorizontal;
                    int indexNextX = x + 1 + z * NumHorizontal;
                    int indexNextZ = x + (z + 1) * NumHorizontal;
                    int indexNextXZ = x + 1 + (z + 1) * NumHorizontal;

                    indices[ind++] = (ushort)index;
                    indices[ind++] = (ushort)indexNextX;
                    indices[ind++] = (ushort)indexNextZ;

                    indices[ind++] = (ushort)indexNextX;
                    indices[ind++] = (ushort)indexNextXZ;
                    indices[ind++] = (ushort)indexNextZ;
                }
            }

            ib = new IndexBuffer(Game.GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            ib.SetData<ushort>(indices);



            // constriants for use in constraint verletIntegration: to keep the goal net together
            constraints = new Constraint[NumConstraints];
            int n = 0;
            // Each vertex is linked to its right neighbour and to the vertex in the next row where
            // those exist, which fills exactly NumConstraints entries.
            for (int j = 0; j < NumVertical; j++)
            {
                for (int i = 0; i < NumHorizontal; i++)
                {
                    if (i + 1 < NumHorizontal)
                    {
                        constraints[n] = new Constraint()
                        {
                            index0 = i + j * NumHorizontal,
                            index1 = i + 1 + j * NumHorizontal,
                            restLength = (vertices[i].Position - vertices[i + 1].Position).Length()
                        };
                        ++n;
                    }
                    if (j + 1 < NumVertical)
                    {
                        constraints[n] = new Constraint()
                        {
                            index0 = i + j * NumHorizontal,
                            index1 = i + NumHorizontal + j * NumHorizontal,
                            restLength = (vertices[i].Position - vertices[i + NumHorizontal].Position).Length()
                        };
                        ++n;
                    }
                }
            }

            // constraints to keep goal net in place
            goalPostConstraints = new Dictionary<int, Vector3>();

            // along top and bottom
            int bottom = NumHorizontal * (NumVertical - 1);
            // Pins every sixth column on the first and last rows at their starting local
            // positions. Dictionary assignment overwrites, so a vertex pinned by several loops
            // keeps a single entry.
            for (int i = 0; i < NumHorizontal; i += 6)
            {
                goalPostConstraints[i]
                    = new Vector3(i * size.X + topCorner.X, topCorner.Y, 0);
                goalPostConstraints[i + bottom]
                    = new Vector3(i * size.X + topCorner.X, (NumVertical - 1) * size.Y + topCorner.Y, 0);
            }
            // corners
            goalPostConstraints[NumHorizontal - 1]
            = new Vector3((NumHorizontal - 1) * size.X + topCorner.X, 0 * size.Y + topCorner.Y, 0);
            // The last column of the first and last rows is also pinned, since the step of 6
            // reaches it only when NumHorizontal - 1 is a multiple of 6.
            goalPostConstraints[bottom + NumHorizontal - 1]
                = new Vector3((NumHorizontal - 1) * size.X + topCorner.X, (NumVertical - 1) * size.Y + topCorner.Y, 0);

            // along the sides
            for (int i = 0; i < NumVertical; i += 3)
            {
                // Pins every third row at both the left and right edges.
                goalPostConstraints[i * NumHorizontal]
                    = new Vector3(topCorner.X, i * size.Y + topCorner.Y, 0);
                goalPostConstraints[i * NumHorizontal + NumHorizontal - 1]
                    = new Vector3((NumHorizontal - 1) * size.X + topCorner.X, i * size.Y + topCorner.Y, 0);

            }
            base.Initialize();
        }


        protected override void LoadContent()
        {
            // The "Net" texture is loaded through the game's content manager; the effect keeps the
            // net's world matrix until a draw call sets it again.
            texNet = Game.Content.Load<Texture2D>("Net");

            effect = new BasicEffect(GraphicsDevice);
            effect.EnableDefaultLighting();
            effect.TextureEnabled = true;
            effect.Texture = texNet;
            effect.World = world;
            base.LoadContent();
        }



        /// <summary>
        /// Each triangle's face normal is written to its three vertices, so a vertex shared by
        /// several triangles keeps the normal of the last one processed. The vectors are normalized
        /// only after all faces are done.
        /// </summary>
        void CalcNormals()
        {
            // normal-forward for 0,0
            for (int i = 0; i != indices.Length; i += 3)
            {
                Vector3 edge1 = vertices[indices[i + 1]].Position - vertices[indices[i]].Position;
                Vector3 edge2 = vertices[indices[i + 1]].Position - vertices[indices[i + 2]].Position;
                Vector3 normal1 = Vector3.Cross(edge1, edge2);
                vertices[indices[i]].Normal = normal1;
                vertices[indices[i + 1]].Normal = normal1;
                vertices[indices[i + 2]].Normal = normal1;

            }
            for (int i = 0; i != vertices.Length; ++i)
            {
                vertices[i].Normal.Normalize();
            }
        }

        void VerletIntegrate(float dt)
        {
            // Displacement from gravity for this step is a·dt². At 60 frames per second (dt ≈
            // 0.0167 s) the Y part is about -9.8 / 3600 ≈ -0.0027 units.
            Vector3 acceleration = gravity * dt * dt;

            int n = vertices.Length;
            for (int i = 0; i < n; i++)
            {
                Vector3 previousPosition = oldPos[i];
                oldPos[i] = vertices[i].Position;
                // Verlet step x' = 2x - x_old + a·dt², which is the current position plus last
                // step's movement plus gravity; oldPos is saved before the position is
                // overwritten.
                vertices[i].Position = 2 * vertices[i].Position - previousPosition + acceleration;
            }
        }


        void SatisfyConstraints()
        {
            // Ten relaxation passes. Correcting one link can stretch its neighbours, so repeating
            // the sweep brings all lengths closer to rest.
            for (int k = 0; k < 10; k++)
            {
                // update vertices
                for (int i = 0; i < NumConstraints; i++)
                {
                    Vector3 delta = vertices[constraints[i].index1].Position - vertices[constraints[i].index0].Position;
                    float deltaLength = (delta.Length());
                    // Each end moves half the error along the link. Example: rest 1 and current
                    // length 1.2 give diff = 0.2 / 1.2 = 1/6; translate has length 1.2 · 0.5 · 1/6
                    // = 0.1, and the two ends move 0.1 toward each other, restoring length 1.
                    float diff = (deltaLength - constraints[i].restLength) / deltaLength;
                    Vector3 translate = delta * 0.5f * diff;
                    vertices[constraints[i].index0].Position += translate;
                    vertices[constraints[i].index1].Position -= translate;
                }
                // Pins are reapplied after every pass so constraint corrections cannot drag fixed
                // vertices away.
                foreach (KeyValuePair<int, Vector3> pair in goalPostConstraints)
                {
                    vertices[pair.Key].Position = pair.Value;
                }
            }
        }

        /// <summary>
        /// Adding strength to the previous Z makes the next integration move the vertex by
        /// -strength along Z, since x' = 2x - (x_old + s) = x + (x - x_old) - s; neighbours follow
        /// through the constraints. A combined index outside the array is ignored.
        /// </summary>
        public void TakeShot(int x, int y, float strength)
        {
            int index = x + y * NumHorizontal;
            if (index >= 0 && index < oldPos.Length)
            {
                oldPos[index] = new Vector3(oldPos[index].X, oldPos[index].Y, oldPos[index].Z + strength);
            }
        }

        #region Update
        public override void Update(GameTime gameTime)
        {
            // update net physics
            if (EnablePhysics)
            {
                // Order matters: integrate, then enforce constraints and pins, then compute
                // normals from the final positions, then upload.
                float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
                VerletIntegrate(dt);
                SatisfyConstraints();
                CalcNormals();

                // The whole array is re-uploaded each frame. DrawVerts unbinds the vertex buffer
                // after drawing because XNA does not allow SetData on a buffer that is still set
                // on the device.
                vb.SetData<VertexPositionNormalTexture>(vertices);
            }

            base.Update(gameTime);
        }
        
        #endregion

        /// <summary>
        /// A link between two vertex indices that SatisfyConstraints pulls back toward restLength.
        /// </summary>
        struct Constraint
        {
            public int index0, index1;
            public float restLength;
        }
        #region Draw
        /// <summary>
        /// Renders the net again through shadowOffset with the ambient, material diffuse and light
        /// diffuse colours zeroed, so the net draws dark.
        /// </summary>
        public void DrawShadow(Camera camera, Matrix shadowOffset)
        {
            effect.World = world * shadowOffset;
            effect.View = camera.View;
            effect.Projection = camera.Projection;
            effect.AmbientLightColor = Vector3.Zero;
            effect.DiffuseColor = Vector3.Zero;
            effect.DirectionalLight0.DiffuseColor = Vector3.Zero;
            effect.DirectionalLight0.Direction = Game1.vLightDirection;
            effect.CurrentTechnique.Passes[0].Apply();
            DrawVerts();
        }
        /// <summary>
        /// This is not the DrawableGameComponent override, so the component's own Draw(GameTime)
        /// does not call it. It sets again every effect field that DrawShadow changes, so the two
        /// can be called in either order.
        /// </summary>
        public void Draw(Camera camera)
        {
            effect.World = world;
            effect.View = camera.View;
            effect.Projection = camera.Projection;
            effect.AmbientLightColor = Game1.vAmbient;
            effect.DiffuseColor = Game1.vDiffuse;
            effect.DirectionalLight0.DiffuseColor = Game1.vDiffuse;
            effect.DirectionalLight0.Direction = Game1.vLightDirection;
            effect.CurrentTechnique.Passes[0].Apply();
            DrawVerts();
        }

        private void DrawVerts()
        {
            // Culling is off so the net shows from both sides, and alpha blending lets the
            // texture's transparent parts show through. Both states stay set on the device after
            // this call.
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            GraphicsDevice.BlendState = BlendState.AlphaBlend;

            GraphicsDevice.SetVertexBuffer(vb);
            GraphicsDevice.Indices = ib;
            // The triangle count is the index count divided by three.
            Game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vb.VertexCount, 0, ib.IndexCount / 3);

            Game.GraphicsDevice.SetVertexBuffer(null);
        }
        #endregion
    }
}
