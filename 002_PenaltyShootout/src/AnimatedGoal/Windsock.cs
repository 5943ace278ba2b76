/*
 * Simulates and draws a striped cloth tube as a mesh of vertex rings, moved by Verlet integration
 * under gravity and a randomly gusting wind, with distance constraints keeping its shape.
 * Initialize builds the vertices, the triangle indices, the constraints and a set of pinned
 * vertices. Each Update shifts every vertex by the wind, integrates, relaxes the constraints,
 * re-pins, recomputes normals and uploads the vertex array again. Draw renders that buffer with a
 * lit, vertex-coloured BasicEffect, then draws the pole's buffer with the same effect. LoadContent
 * must run before Draw, because it creates both the effect and the pole.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using Lutas;
using Lutas.GUI;
using PenaltyShootout;

using Math = System.Math;

namespace AnimatedGoal
{
    public class Windsock : DrawableGameComponent
    {
        // doesn't bother sorting the indices, as we don't care about overdrawing.
        VertexBuffer vb;
        IndexBuffer ib;

        BasicEffect effect;

        VertexPositionNormalColor[] vertices;

        /// <summary>
        /// Distance link between two vertex indices; restLength is measured from the starting
        /// shape, and SatisfyConstraints pulls the pair back toward it.
        /// </summary>
        struct Constraint
        {
            public int index0;
            public int index1;
            public float restLength;
        }

        int numSegments;
        int numSections;
        int numConstraints;

        Constraint[] constraints;

        /// <summary>
        /// Positions from the previous step; Verlet takes each vertex's velocity from the
        /// difference between this and its current position.
        /// </summary>
        Vector3[] oldPos;

        ushort[] indices;

        /// <summary>
        /// Maps a vertex index to the fixed position that vertex is reset to after every constraint
        /// pass.
        /// </summary>
        Dictionary<int, Vector3> postConstraints;

        public Windsock(Game game, int numSections, int numSegments)
            : base(game)
            {
                this.numSections = numSections;
                this.numSegments = numSegments;
                // Sized as two slots per vertex plus two per section, e.g. 3 sections and 4
                // segments give 24 + 3 + 3 = 30.
                this.numConstraints = (numSegments * numSections * 2) + numSections + numSections;
            }
        int locx = 5;
        int locy = 5;

        Vector2 size = new Vector2(1, -1);
        float windStrength = 0.2f;
        
        public float WindStrength
        {
            get { return windStrength; }
            set { windStrength = value; }
        }

        Vector3 wind = new Vector3(0.215f, 0, 0);

        public Vector3 WindDirection
        {
            get { return wind; }
            set { wind = value; }
        }

        Vector3 gravity = new Vector3(0, -9.8f, -0.1f);

        float perSegmentHeight = 8;
        float segmentWidth = 10;
  
        Pole pole;

        /// <summary>
        /// Rings lie along +X, perSegmentHeight apart, each a circle in the Y-Z plane. The radius
        /// is width - segment / 2 + 1 with integer division, so it narrows by one every two rings:
        /// with width 10, segments 0 and 1 get radius 11 and segments 2 and 3 get 10.
        /// </summary>
        private Vector3 GetVert(int segment, int section, float width)
        {
            float angle = (((float)Math.PI * 2) / numSections) * section;

            Vector3 result = new Vector3();

            result.Z = (float)Math.Cos(angle) * (width - (segment / 2) + 1f);

            result.X = perSegmentHeight * segment;

            result.Y = (float)Math.Sin(angle) * (width - (segment/2) + 1f);

            return result;
        }

        Random rnd = new Random();

        public override void Initialize()
        {
            // Vertices are stored ring by ring, so (segment, section) sits at segment *
            // numSections + section; the index and constraint loops below depend on this layout.
            int NumVertices = numSections * numSegments;
            int i = 0;

            oldPos = new Vector3[NumVertices];
            vertices = new VertexPositionNormalColor[NumVertices];

            for (int segment = 0; segment < 2; segment++)
            {
                for (int section = 0; section < numSections; section++)
                {
                    // (segment / 2) % 2 swaps colour every two rings: segments 0–1 red, 2–3 white,
                    // 4–5 red, and so on.
                    vertices[i] = new VertexPositionNormalColor
                    {
                        Position = GetVert(segment, section, segmentWidth),
                        Color = (segment / 2) % 2 == 0 ? Color.DarkRed : Color.White
                    };
                    oldPos[i] = vertices[i].Position;
                    i++;
                }
            }

            // Continues from ring 2 with the same rules, so together the two loops fill every ring
            // in order.
            for (int segment = 2; segment < numSegments; segment++)
            {
                for (int section = 0; section < numSections; section++)
                {
                    vertices[i] = new VertexPositionNormalColor
                    {
                        Position = GetVert(segment, section, segmentWidth),
                        Color = (segment / 2) % 2 == 0 ? Color.DarkRed : Color.White
                    };
                    oldPos[i] = vertices[i].Position;
                    i++;
                }
            }
            
            // Six indices, two triangles, per quad between a ring and the next one; the last ring
            // has no ring after it, hence numSegments - 1. The ushort casts and sixteen-bit index
            // buffer limit the mesh to 65536 vertices.
            int numIndices = (numSegments - 1) * numSections * 6;
            indices = new ushort[numIndices];
            
            int index = 0;
            for (int segment = 0; segment < numSegments - 1; segment++)
            {
                int sectionStart = segment * numSections;

                for (int section = 0; section < numSections; section++)
                {
                    int curr = sectionStart + section;
                    int next = sectionStart + ((section + 1) % numSections); // wrap around the last vertex
                    
                    // The first triangle joins two neighbours on this ring to curr's partner on
                    // the next ring; the second completes the quad with next's partner.
                    indices[index++] = (ushort)curr;
                    indices[index++] = (ushort)next;
                    indices[index++] = (ushort)(curr + numSections);

                    indices[index++] = (ushort)(curr + numSections);
                    indices[index++] = (ushort)next;
                    indices[index++] = (ushort)(next + numSections);
                }
            }

            // Normals must be valid before the first upload, so they are computed here from the
            // rest shape.
            CalcNormals();

            // UpdateVerts uploads the whole vertex array into this buffer again every frame.
            vb = new VertexBuffer(Game.GraphicsDevice, typeof(VertexPositionNormalColor), vertices.Length, BufferUsage.WriteOnly);
            vb.SetData<VertexPositionNormalColor>(vertices);

            ib = new IndexBuffer(Game.GraphicsDevice, IndexElementSize.SixteenBits, numIndices, BufferUsage.WriteOnly);
            ib.SetData<ushort>(indices);

            constraints = new Constraint[numConstraints];

            // Each pass adds a link from a vertex to the same section on the next ring, and a link
            // to its neighbour on its own ring, wrapping the last section back to section 0.
            index = 0;
            for (int segment = 0; segment < numSegments - 1; segment++)
            {
                int sectionStart = segment * numSections;

                for (int section = 0; section < numSections; section++)
                {
                    int curr = sectionStart + section;
                    int next = sectionStart + numSections + section; // next is on the next segment, same section.

                    constraints[index] = new Constraint
                    {
                        index0 = curr,
                        index1 = next,
                        restLength = (vertices[curr].Position - vertices[next].Position).Length()
                    };
                    index++;

                    next = sectionStart + ((section + 1) % numSections);

                    constraints[index] = new Constraint
                    {
                        index0 = curr,
                        index1 = next,
                        restLength = (vertices[curr].Position - vertices[next].Position).Length()
                    };
                    index++;
                }
            }

            // Adds a further wrap-around neighbour link for each vertex of ring 1, indices
            // numSections to 2 * numSections - 1.
            for (int section = 0; section < numSections; section++)
            {
                int curr = numSections + section;
                int next = numSections + ((section + 1) % numSections);

                constraints[index] = new Constraint
                {
                    index0 = curr,
                    index1 = next,
                    restLength = (vertices[curr].Position - vertices[next].Position).Length()
                };
                index++;
            }

            // Links consecutive vertices of the last ring, from its first vertex to its
            // second-to-last, without wrapping.
            for (int vertex = vertices.Length - numSections; vertex < vertices.Length - 1; vertex++)
            {
                int curr = vertex;
                int next = vertex + 1;
                constraints[index] = new Constraint
                {
                    index0 = curr,
                    index1 = next,
                    restLength = (vertices[curr].Position - vertices[next].Position).Length()
                };
                index++;
            }

            // Pins sections 0, 3, 6 and so on of ring 0 to their rest positions; with 8 sections
            // that is 0, 3 and 6. These hold the open end in place while the rest of the tube
            // moves.
            postConstraints = new Dictionary<int, Vector3>();

            for (int section = 0; section < numSections; section  += 3)
            {
                postConstraints[section] = vertices[section].Position;
            }

            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Light values come from statics on Game1; the per-vertex colours supply the stripes.
            effect = new BasicEffect(Game.GraphicsDevice);

            effect.AmbientLightColor = Game1.vAmbient * 3;
            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.Direction = Game1.vLightDirection;
            effect.DirectionalLight0.DiffuseColor = Game1.vDiffuse;

            effect.PreferPerPixelLighting = false;
            effect.VertexColorEnabled = true;

            pole = new Pole();
            pole.Create(new Vector3(0, 12, 0), 2, 160, Game.GraphicsDevice);
            
            base.LoadContent();
        }

        /// <summary>
        /// Each vertex gets the unnormalised cross product of one triangle's edges. Triangles share
        /// vertices, so the last triangle that touches a vertex sets its normal; normals are not
        /// averaged. The second loop then scales every normal to unit length.
        /// </summary>
        private void CalcNormals()
        {
            for (int i = 0; i != indices.Length; i += 3)
            {
                Vector3 d1 = vertices[indices[i + 1]].Position - vertices[indices[i]].Position;
                Vector3 d2 = vertices[indices[i + 1]].Position - vertices[indices[i+2]].Position;
                Vector3 norm = Vector3.Cross(d1, d2);
                vertices[indices[i]].Normal = norm;
                vertices[indices[i + 1]].Normal = norm;
                vertices[indices[i + 2]].Normal = norm;
            }

            for (int i = 0; i != vertices.Length; i++)
            {
                vertices[i].Normal.Normalize();
            }
        }

        /// <summary>
        /// Position Verlet: new = 2 * current - previous + gravity * dt², i.e. the current position
        /// plus last step's displacement plus acceleration. The previous position is read before
        /// oldPos is overwritten. Example: previous X 0, current X 1, gravity 0 on X gives new X 2,
        /// and oldPos becomes 1.
        /// </summary>
        private void VerletIntegrate(float dt)
        {
            int count = vertices.Length;
            for (int id = 0; id < count; id++)
            {
                Vector3 previousPosition = oldPos[id];

                oldPos[id] = vertices[id].Position;
                vertices[id].Position = 2 * vertices[id].Position - previousPosition + gravity * dt * dt;
            }
        }

        /// <summary>
        /// One relaxation pass: each constraint moves both ends along their joining vector by half
        /// the length error. Example: rest 10 and length 12 give change 2/12; each end moves 1
        /// unit, restoring 10. Constraints run in sequence, so a later one can partly undo an
        /// earlier one.
        /// </summary>
        private void SatisfyConstraints()
        {
            for (int i = 0; i < 1; i++) // numIterations can be higher for finer spring simulations
            {
                for (int constID = 0; constID < numConstraints; constID++)
                {
                    Vector3 delta = vertices[constraints[constID].index1].Position - vertices[constraints[constID].index0].Position;
                    float length = delta.Length();

                    float change = (length - constraints[constID].restLength)/length;

                    vertices[constraints[constID].index0].Position = vertices[constraints[constID].index0].Position + delta * 0.5f * change;
                    vertices[constraints[constID].index1].Position = vertices[constraints[constID].index1].Position - delta * 0.5f * change;
                }

                // Pinned vertices are reset after all constraints, so no constraint can drag them
                // away.
                foreach (KeyValuePair<int, Vector3> kvp in postConstraints)
                {
                vertices[kvp.Key].Position =
                    kvp.Value;
                }
            }
        }

        private void UpdateVerts(GameTime gameTime)
        {
            // Gust factor between 1 and 1.5, shared by every vertex this frame.
            float modifier = 1 + (float)rnd.NextDouble() * 0.5f;

            for (int i = 0; i != vertices.Length; i++)
            {
                // Wind moves positions directly instead of acting as a force; because Verlet reads
                // velocity from position change, this shift also carries into the following steps.
                vertices[i].Position += wind * modifier;
            }

            // The simulation runs at three times real time.
            VerletIntegrate((float)gameTime.ElapsedGameTime.TotalSeconds * 3.0f);
            SatisfyConstraints();
            
            // Normals are recomputed after the shape moves, so the lighting follows the cloth.
            CalcNormals();
            
            // The buffer is unbound first because XNA does not allow SetData on a vertex buffer
            // that is currently set on the device.
            GraphicsDevice.SetVertexBuffer(null);
            vb.SetData<VertexPositionNormalColor>(vertices);
        }
        

        public override void Update(GameTime gameTime)
        {
            UpdateVerts(gameTime);
            
            base.Update(gameTime);
        }

        public void Draw(Camera camera, Matrix world)
        {
            effect.World = world;
            effect.View = camera.View;
            effect.Projection = camera.Projection;

            effect.CurrentTechnique.Passes[0].Apply();
            // Culling is off so both the outside and the inside of the tube are visible.
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.BlendState = BlendState.Opaque;

            GraphicsDevice.SetVertexBuffer(vb);
            GraphicsDevice.Indices = ib;
            
            effect.CurrentTechnique.Passes[0].Apply();
                        
            Game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vb.VertexCount, 0, ib.IndexCount / 3);

            // The pole reuses the effect pass already applied, so it gets the same world matrix
            // and lighting; its buffer is drawn as an unindexed triangle list.
            GraphicsDevice.SetVertexBuffer(pole.VertexBuffer);
            Game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, pole.VertexBuffer.VertexCount / 3);
    
            }
        }
    }
