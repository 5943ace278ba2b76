/*
 * Stand-in for the JigLibX physics library (not on NuGet), which hands on to Jitter2: collision
 * skins, the collision system and materials. A skin with an owner gives its owner's Jitter2 body
 * its shapes; an owner-less skin becomes a static Jitter2 body once added to the collision system.
 */
using System.Collections.Generic;
using System.Linq;
using Jitter2.Dynamics;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using JShapes = Jitter2.Collision.Shapes;

namespace JigLibX.Collision
{
    /// <summary>Called as (own skin, other skin) for each touching pair; false means the pair gets no contact response.</summary>
    public delegate bool CollisionCallbackFn(CollisionSkin skin0, CollisionSkin skin1);

    public struct MaterialProperties
    {
        public float Elasticity, StaticRoughness, DynamicRoughness;

        public MaterialProperties(float elasticity, float staticRoughness, float dynamicRoughness) =>
            (Elasticity, StaticRoughness, DynamicRoughness) = (elasticity, staticRoughness, dynamicRoughness);
    }

    /// <summary>JigLibX's built-in materials.</summary>
    public class MaterialTable
    {
        public enum MaterialID
        {
            Unset, UserDefined, NotBouncySmooth, NotBouncyNormal, NotBouncyRough, NormalSmooth, NormalNormal,
            NormalRough, BouncySmooth, BouncyNormal, BouncyRough, NumMaterialTypes
        }

        private static readonly MaterialProperties[] table =
        {
            new MaterialProperties(0f, 0f, 0f), new MaterialProperties(0f, 0f, 0f), new MaterialProperties(0f, 0f, 0f),
            new MaterialProperties(0f, 0.5f, 0.3f), new MaterialProperties(0f, 0.3f, 0.3f),
            new MaterialProperties(0.3f, 0f, 1f), new MaterialProperties(0.3f, 0.5f, 0.3f), new MaterialProperties(0.3f, 0.5f, 0.3f),
            new MaterialProperties(1f, 0f, 0f), new MaterialProperties(1f, 0.5f, 0.3f), new MaterialProperties(1f, 0.5f, 0.3f)
        };

        internal static MaterialProperties Lookup(int id) => id >= 0 && id < table.Length ? table[id] : table[0];
    }

    public class CollisionSkin
    {
        private static int nextId;
        internal readonly int Id = nextId++;
        private readonly List<Primitive> primitives = new List<Primitive>();
        private readonly List<MaterialProperties> materials = new List<MaterialProperties>();

        /// <summary>The collision system holding this skin, if any.</summary>
        internal CollisionSystem Host;

        /// <summary>The Jitter2 body of an owner-less skin while it is in a collision system.</summary>
        internal RigidBody StaticBody;

        /// <summary>World point of the latest contact on an owner-less skin.</summary>
        internal Vector3 LastContact;

        public CollisionSkin() { }
        public CollisionSkin(Body owner) => Owner = owner;

        public event CollisionCallbackFn callbackFn;
        public string Name { get; set; }
        public Body Owner { get; set; }

        /// <summary>The owner's position; for an owner-less skin, where it was last touched.</summary>
        public Vector3 NewPosition => Owner != null ? Owner.Position : LastContact;

        public int AddPrimitive(Primitive prim, MaterialProperties matProps)
        {
            primitives.Add(prim);
            materials.Add(matProps);
            Changed();
            return primitives.Count - 1;
        }

        public int AddPrimitive(Primitive prim, int matID) => AddPrimitive(prim, MaterialTable.Lookup(matID));

        public void RemoveAllPrimitives()
        {
            primitives.Clear();
            materials.Clear();
            Changed();
        }

        public Primitive GetPrimitiveLocal(int prim) => primitives[prim];

        public bool OnCollisionEvent(CollisionSkin skin0, CollisionSkin skin1) => callbackFn?.Invoke(skin0, skin1) ?? true;

        /// <summary>
        /// Totals over the primitives: mass, centre of mass, and inertia about the skin origin and about
        /// the centre of mass (skin frame). With MassTypeEnum.Mass the mass is shared out by volume or area.
        /// </summary>
        public void GetMassProperties(PrimitiveProperties primitiveProperties, out float mass, out Vector3 centerOfMass,
            out Matrix inertiaTensor, out Matrix inertiaTensorCoM)
        {
            bool solid = primitiveProperties.MassDistribution == PrimitiveProperties.MassDistributionEnum.Solid;
            float total = primitives.Sum(p => solid ? p.GetVolume() : p.GetSurfaceArea());
            mass = 0f;
            centerOfMass = Vector3.Zero;
            inertiaTensor = Inertia.Diagonal(Vector3.Zero);
            foreach (Primitive p in primitives)
            {
                PrimitiveProperties props = primitiveProperties;
                if (props.MassType == PrimitiveProperties.MassTypeEnum.Mass)
                    props.MassOrDensity *= total > 0f ? (solid ? p.GetVolume() : p.GetSurfaceArea()) / total : 0f;
                p.GetMassProperties(props, out float m, out Vector3 com, out Matrix it);
                mass += m;
                centerOfMass += m * com;
                inertiaTensor = Inertia.Add(inertiaTensor, it, 1f);
            }
            inertiaTensorCoM = Matrix.Identity;
            if (mass > 0f)
            {
                centerOfMass /= mass;
                inertiaTensorCoM = Inertia.Add(inertiaTensor, Inertia.Offset(mass, centerOfMass), -1f);
            }
        }

        /// <summary>The first primitive's material (JigLibX's default one if there is none).</summary>
        internal MaterialProperties Material =>
            materials.Count > 0 ? materials[0] : MaterialTable.Lookup((int)MaterialTable.MaterialID.NormalNormal);

        internal float Thickness => primitives.Select(p => p.Thickness).DefaultIfEmpty(float.PositiveInfinity).Min();

        internal List<JShapes.RigidBodyShape> CreateShapes() => primitives.SelectMany(p => p.CreateShapes()).ToList();

        private void Changed() => PhysicsSystem.Run(() =>
        {
            if (StaticBody != null)
                Host.Realize(this);
            else
                Owner?.RebuildShapes();
        });
    }

    /// <summary>Holds the skins that take part in collisions.</summary>
    public class CollisionSystem
    {
        private readonly List<CollisionSkin> skins = new List<CollisionSkin>();
        internal PhysicsSystem Physics;

        public void AddCollisionSkin(CollisionSkin skin) => PhysicsSystem.Run(() =>
        {
            if (skins.Contains(skin))
                return;
            skin.Host?.RemoveCollisionSkin(skin);
            skins.Add(skin);
            skin.Host = this;
            Realize(skin);
        });

        public void RemoveCollisionSkin(CollisionSkin skin) => PhysicsSystem.Run(() =>
        {
            if (!skins.Remove(skin))
                return;
            skin.Host = null;
            DropStaticBody(skin);
            skin.Owner?.RebuildShapes();
        });

        internal void Attach(PhysicsSystem physics)
        {
            Physics = physics;
            skins.ForEach(Realize);
        }

        internal void Detach()
        {
            skins.ForEach(DropStaticBody);
            Physics = null;
        }

        private void DropStaticBody(CollisionSkin skin)
        {
            if (skin.StaticBody != null)
                Physics.World.Remove(skin.StaticBody);
            skin.StaticBody = null;
        }

        /// <summary>Gives the skin its Jitter2 shapes: on its owner's body, or on a static body of its own.</summary>
        internal void Realize(CollisionSkin skin)
        {
            if (skin.Owner != null)
            {
                skin.Owner.RebuildShapes();
                return;
            }
            if (Physics == null)
                return;
            if (skin.StaticBody == null)
            {
                skin.StaticBody = Physics.World.CreateRigidBody();
                skin.StaticBody.MotionType = MotionType.Static;
                skin.StaticBody.Tag = skin;
            }
            skin.StaticBody.ClearShapes(MassInertiaUpdateMode.Preserve);
            skin.StaticBody.AddShapes(skin.CreateShapes(), MassInertiaUpdateMode.Preserve);
        }
    }
}
