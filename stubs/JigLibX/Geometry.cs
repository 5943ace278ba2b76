/*
 * Stand-in for the JigLibX physics library (not on NuGet), which hands on to Jitter2: the
 * primitives (Box, Capsule, Sphere, TriangleMesh) with JigLibX's placement rules and mass
 * properties, each turned into Jitter2 shapes in its body's frame.
 */
using System;
using System.Collections.Generic;
using Jitter2.LinearMath;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using MathHelper = Microsoft.Xna.Framework.MathHelper;
using JShapes = Jitter2.Collision.Shapes;

namespace JigLibX.Math
{
    /// <summary>A position and an orientation (XNA row-vector convention).</summary>
    public struct Transform
    {
        public Vector3 Position;
        public Matrix Orientation;

        public Transform(Vector3 position, Matrix orientation) => (Position, Orientation) = (position, orientation);
    }
}

namespace JigLibX.Geometry
{
    using JigLibX.Math;

    public struct PrimitiveProperties
    {
        public enum MassDistributionEnum { Solid, Shell }
        public enum MassTypeEnum { Mass, Density }

        public MassDistributionEnum MassDistribution;
        public MassTypeEnum MassType;
        public float MassOrDensity;

        public PrimitiveProperties(MassDistributionEnum massDistribution, MassTypeEnum massType, float massOrDensity) =>
            (MassDistribution, MassType, MassOrDensity) = (massDistribution, massType, massOrDensity);
    }

    public struct TriangleVertexIndices
    {
        public int I0, I1, I2;

        public TriangleVertexIndices(int i0, int i1, int i2) => (I0, I1, I2) = (i0, i1, i2);
    }

    /// <summary>A shape placed in its skin's (body's) frame by Transform.</summary>
    public abstract class Primitive
    {
        protected Transform transform = new Transform(Vector3.Zero, Matrix.Identity);

        public virtual Transform Transform { get => transform; set => transform = value; }

        public abstract float GetVolume();
        public abstract float GetSurfaceArea();

        /// <summary>Centre of mass in the primitive's own frame.</summary>
        internal virtual Vector3 LocalCentre => Vector3.Zero;

        /// <summary>Principal moments about the centre of mass, in the primitive's own axes.</summary>
        internal abstract Vector3 LocalInertia(float mass);

        /// <summary>The smallest width across the primitive (infinite for triangle meshes).</summary>
        internal virtual float Thickness => float.PositiveInfinity;

        internal abstract IEnumerable<JShapes.RigidBodyShape> CreateShapes();

        /// <summary>Mass, centre of mass (skin frame) and inertia tensor about the skin origin.</summary>
        public void GetMassProperties(PrimitiveProperties props, out float mass, out Vector3 centerOfMass,
            out Matrix inertiaTensor)
        {
            mass = props.MassOrDensity;
            if (props.MassType == PrimitiveProperties.MassTypeEnum.Density)
                mass *= props.MassDistribution == PrimitiveProperties.MassDistributionEnum.Solid
                    ? GetVolume() : GetSurfaceArea();
            Matrix rot = Rotation;
            centerOfMass = Centre;
            Vector3 d = LocalInertia(mass);
            inertiaTensor = Inertia.Add(Matrix.Transpose(rot) * Inertia.Diagonal(d) * rot,
                Inertia.Offset(mass, centerOfMass), 1f);
        }

        /// <summary>The orientation without translation.</summary>
        protected Matrix Rotation => Matrix.CreateFromQuaternion(Quaternion.CreateFromRotationMatrix(transform.Orientation));

        /// <summary>The centre of mass in the skin frame.</summary>
        protected Vector3 Centre => transform.Position + Vector3.TransformNormal(LocalCentre, Rotation);

        /// <summary>Wraps a centred Jitter2 shape so it sits at centre, turned by rotation (XNA), in the body frame.</summary>
        protected static JShapes.RigidBodyShape Place(JShapes.RigidBodyShape shape, Vector3 centre, Matrix rotation) =>
            centre == Vector3.Zero && rotation == Matrix.Identity ? shape
                : new JShapes.TransformedShape(shape, JitterConvert.ToJ(centre), JitterConvert.ToJMatrix(rotation));
    }

    /// <summary>A box with one corner at Position and its full side lengths along the orientation's axes.</summary>
    public class Box : Primitive
    {
        public Vector3 SideLengths;

        public Box(Vector3 pos, Matrix orient, Vector3 sideLengths) =>
            (transform, SideLengths) = (new Transform(pos, orient), sideLengths);

        public override float GetVolume() => SideLengths.X * SideLengths.Y * SideLengths.Z;
        public override float GetSurfaceArea() =>
            2f * (SideLengths.X * SideLengths.Y + SideLengths.X * SideLengths.Z + SideLengths.Y * SideLengths.Z);
        internal override Vector3 LocalCentre => SideLengths * 0.5f;
        internal override float Thickness => MathF.Min(SideLengths.X, MathF.Min(SideLengths.Y, SideLengths.Z));

        internal override Vector3 LocalInertia(float mass)
        {
            Vector3 s = SideLengths * SideLengths;
            return mass / 12f * new Vector3(s.Y + s.Z, s.X + s.Z, s.X + s.Y);
        }

        internal override IEnumerable<JShapes.RigidBodyShape> CreateShapes() =>
            new[] { Place(new JShapes.BoxShape(JitterConvert.ToJ(SideLengths)), Centre, Rotation) };
    }

    /// <summary>
    /// A capsule whose axis runs from Position along the orientation's Backward (+Z) axis for Length
    /// (the cylinder part), with hemispheres of Radius at both ends.
    /// </summary>
    public class Capsule : Primitive
    {
        public float Radius;
        public float Length;

        public Capsule(Vector3 pos, Matrix orient, float radius, float length) =>
            (transform, Radius, Length) = (new Transform(pos, orient), radius, length);

        public override float GetVolume() => MathHelper.Pi * Radius * Radius * (4f / 3f * Radius + Length);
        public override float GetSurfaceArea() => 2f * MathHelper.Pi * Radius * (2f * Radius + Length);
        internal override Vector3 LocalCentre => new Vector3(0, 0, 0.5f * Length);
        internal override float Thickness => 2f * Radius;

        internal override Vector3 LocalInertia(float mass)
        {
            float r2 = Radius * Radius, volume = GetVolume();
            float cylinder = volume > 0f ? mass * MathHelper.Pi * r2 * Length / volume : 0f, ends = mass - cylinder;
            float across = cylinder * (0.25f * r2 + Length * Length / 12f) + ends * (0.4f * r2 + 0.25f * Length * Length);
            return new Vector3(across, across, 0.5f * cylinder * r2 + 0.4f * ends * r2);
        }

        // Jitter2 capsules run along their local Y axis: turn Y onto Z, then apply the orientation.
        internal override IEnumerable<JShapes.RigidBodyShape> CreateShapes() => new[]
        {
            Place(new JShapes.CapsuleShape(Radius, Length), Centre, Matrix.CreateRotationX(MathHelper.PiOver2) * Rotation)
        };
    }

    public class Sphere : Primitive
    {
        public float Radius;

        public Sphere(Vector3 pos, float radius) => (transform, Radius) = (new Transform(pos, Matrix.Identity), radius);

        public override float GetVolume() => 4f / 3f * MathHelper.Pi * Radius * Radius * Radius;
        public override float GetSurfaceArea() => 4f * MathHelper.Pi * Radius * Radius;
        internal override float Thickness => 2f * Radius;
        internal override Vector3 LocalInertia(float mass) => new Vector3(0.4f * mass * Radius * Radius);

        internal override IEnumerable<JShapes.RigidBodyShape> CreateShapes() =>
            new[] { Place(new JShapes.SphereShape(Radius), transform.Position, Matrix.Identity) };
    }

    /// <summary>A massless triangle soup, meant for static (owner-less) skins; triangles collide on both faces.</summary>
    public class TriangleMesh : Primitive
    {
        private Vector3[] vertices = new Vector3[0];
        private int[] indices = new int[0];

        /// <summary>Keeps the triangles; the cell arguments (JigLibX's octree tuning) are not needed.</summary>
        public void CreateMesh(List<Vector3> vertices, List<TriangleVertexIndices> triangleVertexIndices,
            int maxTrianglesPerCell, float minCellSize)
        {
            this.vertices = vertices.ToArray();
            indices = new int[triangleVertexIndices.Count * 3];
            for (int i = 0; i < triangleVertexIndices.Count; i++)
                (indices[3 * i], indices[3 * i + 1], indices[3 * i + 2]) =
                    (triangleVertexIndices[i].I0, triangleVertexIndices[i].I1, triangleVertexIndices[i].I2);
        }

        public override float GetVolume() => 0f;
        public override float GetSurfaceArea() => 0f;
        internal override Vector3 LocalInertia(float mass) => Vector3.Zero;

        internal override IEnumerable<JShapes.RigidBodyShape> CreateShapes()
        {
            if (indices.Length == 0)
                return new JShapes.RigidBodyShape[0];
            var placed = new JVector[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
                placed[i] = JitterConvert.ToJ(Vector3.Transform(vertices[i], transform.Orientation) + transform.Position);
            return JShapes.TriangleShape.CreateAllShapes(new JShapes.TriangleMesh(placed, indices, true));
        }
    }

    /// <summary>3×3 inertia tensors held in XNA matrices (M44 kept at 1).</summary>
    internal static class Inertia
    {
        public static Matrix Diagonal(Vector3 d) => new Matrix(d.X, 0, 0, 0, 0, d.Y, 0, 0, 0, 0, d.Z, 0, 0, 0, 0, 1);

        /// <summary>The parallel-axis term of a point mass m at c.</summary>
        public static Matrix Offset(float m, Vector3 c) => new Matrix(
            m * (c.Y * c.Y + c.Z * c.Z), -m * c.X * c.Y, -m * c.X * c.Z, 0,
            -m * c.X * c.Y, m * (c.X * c.X + c.Z * c.Z), -m * c.Y * c.Z, 0,
            -m * c.X * c.Z, -m * c.Y * c.Z, m * (c.X * c.X + c.Y * c.Y), 0,
            0, 0, 0, 1);

        /// <summary>a + sign·b on the 3×3 part.</summary>
        public static Matrix Add(Matrix a, Matrix b, float sign)
        {
            Matrix r = a + b * sign;
            r.M44 = 1;
            return r;
        }
    }
}
