/*
 * Turns model meshes into JigLibX collision triangles and pushes a ball's body with queued forces.
 * AddPhysics strips "physics_" from a mesh's name. For box, plane or mesh, it gathers every mesh
 * part through ConvertToPhysicsMesh into one shared vertex list and triangle list, then builds a
 * single TriangleMesh on the skin. BallController is filled through its public fields and applies
 * them in UpdateController at each physics step, once Initialize has given it a body.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;

using Lutas.Extensions;

namespace PenaltyShootout
{
    public class BallController : Controller
    {
        Body body0;

        /// <summary>
        /// force0 is applied once at position and then cleared; torque0 is applied every step until
        /// the caller sets it back to zero.
        /// </summary>
        public Vector3 force0 = Vector3.Zero;
        public Vector3 position = Vector3.Zero;
        public Vector3 torque0 = Vector3.Zero;

        public BallController()
        {
        }

        /// <summary>
        /// Until this runs, body0 is null and UpdateController does nothing.
        /// </summary>
        public void Initialize(Body body0)
        {
            EnableController();

            this.body0 = body0;
        }

        public override void UpdateController(float dt)
        {
            if (this.body0 == null)
            {
                return;
            }

            // The torque is limited to the range -0.01 to 0.01 by the Clamp extension and the
            // angular velocity is capped every step, before any new force or torque is added.
            this.body0.Torque = this.body0.Torque.Clamp(-0.01f, 0.01f);
            this.body0.LimitAngVel();

            if (force0 != Vector3.Zero)
            {
                this.body0.AddBodyForce(force0, position);

                // A body that has gone to sleep is woken so that the force changes its motion.
                if (!this.body0.IsActive)
                {
                    body0.SetActive();
                }

                this.force0 = Vector3.Zero;
            }

            if (torque0 != Vector3.Zero)
            {
                this.body0.AddBodyTorque(torque0);

                if (!this.body0.IsActive)
                {
                    body0.SetActive();
                }
            }
        }
    }


    public static class PhysicsHelpers
    {
        public static void AddPhysics(this CollisionSkin collision, ModelMesh mesh,
            ref Matrix transform, int matID)
        {
            // The prefix is removed and the rest lowercased, so "physics_Box" becomes "box". Names
            // other than box, plane and mesh add nothing to the skin.
            string objtype = mesh.Name.Replace("physics_", "").ToLower();

            PhysicsMeshDetails details = new PhysicsMeshDetails(mesh, transform);

            // Add a new body to the physics world for this mesh
            switch (objtype)
            {
                case "box":
                case "plane":
                case "mesh":
                    {
                        // All parts share these lists, so the triangles of later parts point past
                        // the vertices of earlier ones.
                        List<Vector3> lstVerts = new List<Vector3>();
                        List<TriangleVertexIndices> lstIndices = new List<TriangleVertexIndices>();
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            ConvertToPhysicsMesh(part, ref transform, ref lstVerts, ref lstIndices, false);
                        }

                        TriangleMesh triMesh = new TriangleMesh();
                        triMesh.CreateMesh(lstVerts, lstIndices, 24, 1.0f);
                        collision.AddPrimitive(triMesh, matID);
                        break;
                    }
            }
        }

        /// <summary>
        /// Converts a VertexBuffer and IndexBuffer into a format suitable for JigLib
        /// </summary>
        /// <param name="part"></param>
        /// <param name="transform"></param>
        /// <param name="lstVerts"></param>
        /// <param name="lstIndices"></param>
        public static void ConvertToPhysicsMesh(ModelMeshPart part, ref Matrix transform,
            ref List<Vector3> lstVerts, ref List<TriangleVertexIndices> lstIndices, bool flip)
        {
            // Vertices are read as VertexPositionNormalTexture, starting VertexOffset vertices
            // into the buffer, so the byte offset is VertexOffset times the buffer's stride.
            VertexPositionNormalTexture[] vertList = new VertexPositionNormalTexture[part.NumVertices];
            part.VertexBuffer.GetData<VertexPositionNormalTexture>(
                part.VertexOffset * part.VertexBuffer.VertexDeclaration.VertexStride,
                vertList,
                0,
                part.NumVertices,
                VertexPositionNormalTexture.VertexDeclaration.VertexStride);

            // This part's indices count from its own first vertex, which follows the earlier parts'.
            int firstVertex = lstVerts.Count;
            lstVerts.Capacity += part.NumVertices;

            foreach (VertexPositionNormalTexture vert in vertList)
            {
                // Vertices are stored after applying transform, so the collision triangles are
                // built in the space that transform maps to.
                Vector3 position = Vector3.Transform(vert.Position, transform);
                lstVerts.Add(position);
            }

            // Get the index buffer
            short[] indices = new short[part.PrimitiveCount * 3];
            // Indices are read as 16-bit values, so the start offset in bytes is StartIndex * 2; a
            // StartIndex of 30 begins at byte 60. Each triangle takes three indices.
            part.IndexBuffer.GetData<short>(part.StartIndex * 2,
                indices,
                0,
                part.PrimitiveCount * 3);
            // Reserves one more entry per triangle, since each triangle becomes a single
            // TriangleVertexIndices.
            lstIndices.Capacity += part.PrimitiveCount;

            for (int i = 0; i < indices.Length; i += 3)
            {
                TriangleVertexIndices tvi = new TriangleVertexIndices();
                // With flip false the order is reversed: indices 0, 1, 2 of a part whose first
                // vertex is 10 become I0 = 12, I1 = 11, I2 = 10. With flip true they stay 10, 11,
                // 12. AddPhysics always passes false.
                if (flip)
                {
                    tvi.I0 = firstVertex + indices[i + 0];
                    tvi.I1 = firstVertex + indices[i + 1];
                    tvi.I2 = firstVertex + indices[i + 2];
                }
                else
                {
                    tvi.I0 = firstVertex + indices[i + 2];
                    tvi.I1 = firstVertex + indices[i + 1];
                    tvi.I2 = firstVertex + indices[i + 0];
                }
                lstIndices.Add(tvi);
            }
        }

        /// <summary>
        /// Collects a mesh's bounding box from its raw vertices and takes its centre from the
        /// transform's translation.
        /// </summary>
        private class PhysicsMeshDetails
        {
            public Vector3 min = Vector3.Zero, max = Vector3.Zero;
            public Vector3 centre;

            public PhysicsMeshDetails(ModelMesh mesh, Matrix transform)
            {
                // Starting min at MaxValue and max at MinValue lets the first vertex set both; a
                // mesh with no vertices keeps these extremes.
                min.X = min.Y = min.Z = float.MaxValue;
                max.X = max.Y = max.Z = float.MinValue;

                centre = transform.Translation;

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    VertexPositionNormalTexture[] vertList = new VertexPositionNormalTexture[part.NumVertices];
                    part.VertexBuffer.GetData<VertexPositionNormalTexture>(
                        part.VertexOffset * part.VertexBuffer.VertexDeclaration.VertexStride,
                        vertList,
                        0,
                        part.NumVertices,
                        VertexPositionNormalTexture.VertexDeclaration.VertexStride);
                    GetExtents(ref vertList);
                }

                // The extents of all parts are gathered in the mesh's own space first; only these
                // two corners are then transformed.
                min = Vector3.Transform(min, transform);
                max = Vector3.Transform(max, transform);
            }

            /// <summary>
            /// Widens min and max with each vertex and never resets them, so calling it for every
            /// part yields the box around all parts.
            /// </summary>
            public void GetExtents(ref VertexPositionNormalTexture[] verts)
            {
                foreach (VertexPositionNormalTexture vert in verts)
                {
                    Vector3 pos = vert.Position;
                    // Min
                    if (pos.X < min.X) min.X = pos.X;
                    if (pos.Y < min.Y) min.Y = pos.Y;
                    if (pos.Z < min.Z) min.Z = pos.Z;

                    // Max
                    if (pos.X > max.X) max.X = pos.X;
                    if (pos.Y > max.Y) max.Y = pos.Y;
                    if (pos.Z > max.Z) max.Z = pos.Z;
                }
            }
        }
    }
}
