/*
 * Vertex layout holding position, colour and normal for lit, coloured geometry. The declaration
 * tells the graphics device where each field sits in memory.
 */
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace AnimatedGoal
{
    public struct VertexPositionNormalColor : IVertexType
    {
        public Vector3 Position;
        public Color Color;
        public Vector3 Normal;

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }

        /// <summary>
        /// Offsets follow the field order: Vector3 takes 12 bytes, so Color starts at 12 and takes
        /// 4, putting Normal at 16 for a 28-byte vertex.
        /// </summary>
        public static VertexElement[] VertexElements =
        {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
        };

        public readonly static VertexDeclaration VertexDeclaration =
            new VertexDeclaration(VertexElements);

    }
}
