#region File Description
//-----------------------------------------------------------------------------
// Pole.cs
//
// Pole for AnimatedGoal
// Use HelperClasses to generate 
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using AnimatedGoal;
#endregion

namespace AnimatedGoal
{
    /// <summary>
    /// Builds a six-sided open tube as a flat-shaded triangle list and keeps it in a vertex buffer;
    /// Create must run before VertexBuffer is read, because until then the property returns null.
    /// </summary>
    public class Pole
    {
        public VertexBuffer VertexBuffer
        {
            get { return vb; }
        }

        VertexBuffer vb;
        int numSections = 6;   // number of sides in cylinder
        int numSegments = 1;   // number of sections in length of cylinder
        /// <summary>
        /// Triangle count, set in Create as two per side per segment: 6 * 2 * 1 = 12, so the buffer
        /// holds 36 vertices.
        /// </summary>
        int numPrimitives;
        float width, height;

        public void Create(Vector3 position, float width, float height, GraphicsDevice graphicsDevice)
        {
            this.width = width;
            this.height = height;
            numPrimitives = numSections * 2 * numSegments;
            // Each side spans 2π/6 radians (60°); angle1 and angle2 are the two edges of the
            // current side, and c1/s1 hold the far edge's point on a circle of radius width.
            float sectionAngle = MathHelper.TwoPi / (float)numSections;
            float angle1 = 0;
            float angle2 = angle1 + sectionAngle;
            float c1 = (float)Math.Cos(angle2) * width;
            float s1 = (float)Math.Sin(angle2) * width;
            float sectionHeight = height;  // track altitude (z-axis)
            int index = 0;

            Color color = Color.Silver;
            VertexPositionNormalColor[] vertices = new VertexPositionNormalColor[numPrimitives * 3];
            for (int j = 0; j < numSegments; j++)
            {
                // With numSegments at 1, j is only 0, so the tube's top is at position.Y and its
                // bottom at position.Y - height: the pole extends downward from position.
                float rectHeight = sectionHeight * j;
                for (int i = 0; i < numSections; i++)
                {
                    float c0 = (float)Math.Cos(angle1) * width;
                    float s0 = (float)Math.Sin(angle1) * width;
                    // Each side is a quad split into two triangles: (near top, near bottom, far
                    // top) and (far top, near bottom, far bottom). Only sides are emitted, so both
                    // ends stay open.
                    vertices[index++] = new VertexPositionNormalColor
                    {
                        Position = position + new Vector3(c0, rectHeight, s0),
                        Color = color
                    };
                    vertices[index++] = new VertexPositionNormalColor
                    {
                        Position = position + new Vector3(c0, rectHeight - sectionHeight, s0),
                        Color = color
                    };
                    vertices[index++] = new VertexPositionNormalColor
                    {
                        Position = position + new Vector3(c1, rectHeight, s1),
                        Color = color
                    };
                    vertices[index++] = new VertexPositionNormalColor
                    {
                        Position = position + new Vector3(c1, rectHeight, s1),
                        Color = color
                    };
                    vertices[index++] = new VertexPositionNormalColor
                    {
                        Position = position + new Vector3(c0, rectHeight - sectionHeight, s0),
                        Color = color
                    };
                    vertices[index++] = new VertexPositionNormalColor
                        {
                            Position = position + new Vector3(c1, rectHeight - sectionHeight, s1),
                            Color = color
                        };

                    // The far edge becomes the next side's near edge and a new far edge is
                    // computed; after six sides angle2 has gone round the full circle.
                    angle1 = angle2;
                    angle2 += sectionAngle;
                    c1 = (float)Math.Cos(angle2) * width;
                    s1 = (float)Math.Sin(angle2) * width;
                }
            }
            // Each consecutive three vertices form one triangle, and stepping by 3 lands exactly
            // on the end because the array length is numPrimitives * 3.
            for (int i = 0; i != vertices.Length; i += 3)
            {
                Vector3 edge1 = vertices[i + 1].Position - vertices[i].Position;
                Vector3 edge2 = vertices[i + 1].Position - vertices[i + 2].Position;
                // cross(v1 - v0, v1 - v2) gives the face normal; all three corners receive the
                // same value, so lighting is flat per side rather than smooth round the tube.
                Vector3 normal = Vector3.Cross(edge1, edge2);
                normal.Normalize();
                vertices[i].Normal = normal;
                vertices[i + 1].Normal = normal;
                vertices[i + 2].Normal = normal;
            }
            // The buffer is write-only: vertex data is uploaded once here, and the local array
            // goes out of scope when Create returns.
            vb = new VertexBuffer(graphicsDevice,
                typeof(VertexPositionNormalColor), numPrimitives * 3, BufferUsage.WriteOnly);
            vb.SetData<VertexPositionNormalColor>(vertices);

        }
    }
}
