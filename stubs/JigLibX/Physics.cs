/*
 * Stand-in for the JigLibX physics library (not on NuGet), which hands the dynamics and collision
 * on to Jitter2: bodies, controllers and the physics system, with the members the game calls. This
 * layer keeps JigLibX's API, its XNA (row-vector) math, its skin callbacks and its activity flags.
 */
using System;
using System.Collections.Generic;
using Jitter2;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using JigLibX.Collision;
using Microsoft.Xna.Framework;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace JigLibX.Physics
{
    public class PhysicsSystem
    {
        /// <summary>The longest Jitter2 step, and the most steps one Integrate may take.</summary>
        private const float MaxStep = 1f / 60f;
        private const int MaxSlices = 32;

        /// <summary>Contacts closing slower than this (m/s) do not bounce, so stacks settle.</summary>
        private const float BounceThreshold = 2f;

        internal readonly World World = new World();
        private readonly List<Body> bodies = new List<Body>();
        private readonly List<Controller> controllers = new List<Controller>();
        private readonly List<Action> deferred = new List<Action>();
        private readonly Dictionary<(int, int), bool> pairResults = new Dictionary<(int, int), bool>();
        private CollisionSystem collisionSystem;
        private bool stepping;

        /// <summary>Set by the constructor; bodies and controllers register with it.</summary>
        public static PhysicsSystem CurrentPhysicsSystem { get; set; }

        public PhysicsSystem()
        {
            CurrentPhysicsSystem = this;
            World.NarrowPhaseFilter = new SkinPairFilter(this, World.NarrowPhaseFilter);
            World.SubstepCount = 2;
            Gravity = new Vector3(0, -10, 0);
            CollisionSystem = new CollisionSystem();
        }

        public CollisionSystem CollisionSystem
        {
            get => collisionSystem;
            set
            {
                if (collisionSystem == value)
                    return;
                collisionSystem?.Detach();
                collisionSystem = value;
                collisionSystem?.Attach(this);
            }
        }

        public Vector3 Gravity { get => JitterConvert.ToXna(World.Gravity); set => World.Gravity = JitterConvert.ToJ(value); }

        /// <summary>Whether bodies at rest go inactive (JigLibX's freezing); on from the start here.</summary>
        public bool EnableFreezing { get => World.AllowDeactivation; set => World.AllowDeactivation = value; }

        public void AddBody(Body body) => Run(() =>
        {
            if (bodies.Contains(body))
                return;
            bodies.Add(body);
            body.Attach(this);
            if (body.CollisionSkin != null)
                collisionSystem?.AddCollisionSkin(body.CollisionSkin);
        });

        public void RemoveBody(Body body) => Run(() =>
        {
            if (!bodies.Remove(body))
                return;
            if (body.CollisionSkin != null)
                collisionSystem?.RemoveCollisionSkin(body.CollisionSkin);
            body.Detach();
        });

        public void AddController(Controller controller)
        {
            if (!controllers.Contains(controller))
                controllers.Add(controller);
            controller.IsControllerEnabled = true;
        }

        public void RemoveController(Controller controller)
        {
            controllers.Remove(controller);
            controller.IsControllerEnabled = false;
        }

        /// <summary>
        /// Advances the world by dt: runs the controllers, turns the forces gathered since the last
        /// call into velocity changes of the active bodies, then steps Jitter2 in slices short enough
        /// (at most 1/60 s, less for fast bodies) that nothing passes through thin triangles. Skin
        /// callbacks run once per touching pair per call.
        /// </summary>
        public void Integrate(float dt)
        {
            if (!(dt > 0f))
                return;
            foreach (Controller controller in controllers.ToArray())
                controller.UpdateController(dt);
            int slices = (int)MathF.Ceiling(dt / MaxStep - 1e-3f);
            foreach (Body body in bodies)
                slices = System.Math.Max(slices, body.ApplyForces(dt));
            slices = System.Math.Clamp(slices, 1, MaxSlices);
            pairResults.Clear();
            for (int i = 0; i < slices; i++)
            {
                stepping = true;
                World.Step(dt / slices, false);
                stepping = false;
                foreach (Body body in bodies)
                    body.AfterStep(dt / slices);
                deferred.ForEach(action => action());
                deferred.Clear();
            }
        }

        /// <summary>Runs a change now, or after the current Jitter2 step when called from a collision callback.</summary>
        internal static void Run(Action action)
        {
            PhysicsSystem system = CurrentPhysicsSystem;
            if (system != null && system.stepping)
                system.deferred.Add(action);
            else
                action();
        }

        /// <summary>Calls both skins' callbacks once per pair and Integrate; false from either suppresses the contact.</summary>
        private bool PairResponds(CollisionSkin a, CollisionSkin b)
        {
            var key = a.Id < b.Id ? (a.Id, b.Id) : (b.Id, a.Id);
            if (pairResults.TryGetValue(key, out bool result))
                return result;
            if (a.Owner == null && b.Owner != null)
                (a, b) = (b, a);
            return pairResults[key] = a.OnCollisionEvent(a, b) & b.OnCollisionEvent(b, a);
        }

        private sealed class SkinPairFilter : INarrowPhaseFilter
        {
            private readonly PhysicsSystem system;
            private readonly INarrowPhaseFilter next;

            public SkinPairFilter(PhysicsSystem system, INarrowPhaseFilter next) => (this.system, this.next) = (system, next);

            public bool Filter(RigidBodyShape shapeA, RigidBodyShape shapeB, ref JVector pointA, ref JVector pointB,
                ref JVector normal, ref float penetration)
            {
                RigidBody bodyA = shapeA.RigidBody, bodyB = shapeB.RigidBody;
                if (bodyA?.Tag is CollisionSkin a && bodyB?.Tag is CollisionSkin b)
                {
                    if (a.Owner == null)
                        a.LastContact = JitterConvert.ToXna(pointA);
                    if (b.Owner == null)
                        b.LastContact = JitterConvert.ToXna(pointB);
                    if (!system.PairResponds(a, b))
                        return false;
                    // A new Jitter2 contact takes the larger of the two bodies' values, while JigLibX
                    // multiplies the two materials: so both bodies get the pair's values just before.
                    MaterialProperties ma = a.Material, mb = b.Material;
                    JVector closing = bodyB.Velocity + JVector.Cross(bodyB.AngularVelocity, pointB - bodyB.Position)
                        - bodyA.Velocity - JVector.Cross(bodyA.AngularVelocity, pointA - bodyA.Position);
                    bodyA.Restitution = bodyB.Restitution = MathF.Abs(JVector.Dot(closing, normal)) < BounceThreshold
                        ? 0f : MathHelper.Clamp(ma.Elasticity * mb.Elasticity, 0f, 1f);
                    bodyA.Friction = bodyB.Friction = MathF.Max(0f,
                        0.5f * (ma.StaticRoughness * mb.StaticRoughness + ma.DynamicRoughness * mb.DynamicRoughness));
                }
                return next == null || next.Filter(shapeA, shapeB, ref pointA, ref pointB, ref normal, ref penetration);
            }
        }
    }

    /// <summary>
    /// A rigid body. Position is its origin, which is also its centre of rotation (as in JigLibX); the
    /// primitives sit at their own offsets from it. While enabled it is backed by a Jitter2 body.
    /// </summary>
    public class Body
    {
        private const float AngVelMax = 50f;
        private const float SettleSpeed = 1f;

        private PhysicsSystem system;
        private CollisionSkin skin;
        private Vector3 position, velocity, angularVelocity, force, torque;
        private Matrix orientation = Matrix.Identity, bodyInertia = Matrix.Identity;
        private float mass = 1f, thickness = float.PositiveInfinity;
        private bool immovable, applyGravity = true, active = true;

        internal RigidBody Rigid { get; private set; }
        public bool IsBodyEnabled { get; private set; }
        public bool IsActive => active;

        public CollisionSkin CollisionSkin
        {
            get => skin;
            set => PhysicsSystem.Run(() => { skin = value; RebuildShapes(); });
        }

        public Vector3 Position
        {
            get => Rigid != null ? JitterConvert.ToXna(Rigid.Position) : position;
            set => PhysicsSystem.Run(() =>
            {
                position = value;
                if (Rigid != null)
                    Rigid.Position = JitterConvert.ToJ(value);
            });
        }

        public Matrix Orientation => Rigid != null ? JitterConvert.ToMatrix(Rigid.Orientation) : orientation;

        public Vector3 Velocity => Rigid != null ? JitterConvert.ToXna(Rigid.Velocity) : velocity;

        /// <summary>The torque gathered (world frame) since the last Integrate.</summary>
        public Vector3 Torque { get => torque; set => torque = value; }
        public float Mass { get => mass; set { mass = value; UpdateMass(); } }

        /// <summary>The inertia tensor about the body origin, in body axes.</summary>
        public Matrix BodyInertia { get => bodyInertia; set { bodyInertia = value; UpdateMass(); } }

        public bool ApplyGravity
        {
            get => applyGravity;
            set
            {
                applyGravity = value;
                if (Rigid != null)
                    Rigid.AffectedByGravity = value;
            }
        }

        /// <summary>An immovable body is static: forces and contacts do not move it, and it is never active.</summary>
        public bool Immovable
        {
            get => immovable;
            set => PhysicsSystem.Run(() =>
            {
                immovable = value;
                if (Rigid != null)
                    Rigid.MotionType = value ? MotionType.Static : MotionType.Dynamic;
            });
        }

        /// <summary>Registers with PhysicsSystem.CurrentPhysicsSystem.</summary>
        public void EnableBody() => PhysicsSystem.CurrentPhysicsSystem?.AddBody(this);

        public void DisableBody() => system?.RemoveBody(this);

        /// <summary>Places the body and stops it; an enabled, inactive body is woken.</summary>
        public void MoveTo(Vector3 pos, Matrix orient) => PhysicsSystem.Run(() =>
        {
            if (IsBodyEnabled && !active)
                SetActive();
            (position, orientation, velocity, angularVelocity) = (pos, orient, Vector3.Zero, Vector3.Zero);
            if (Rigid == null)
                return;
            Rigid.Position = JitterConvert.ToJ(pos);
            Rigid.Orientation = JitterConvert.ToJQ(orient);
            if (!immovable)
                Rigid.Velocity = Rigid.AngularVelocity = JVector.Zero;
        });

        public void SetOrientation(Matrix orient) => PhysicsSystem.Run(() =>
        {
            orientation = orient;
            if (Rigid != null)
                Rigid.Orientation = JitterConvert.ToJQ(orient);
        });

        public void SetActive() => PhysicsSystem.Run(() =>
        {
            active = true;
            if (Rigid != null && !immovable)
                Rigid.SetActivationState(true);
        });

        /// <summary>Puts the body to sleep, if freezing is enabled.</summary>
        public void SetInactive() => PhysicsSystem.Run(() =>
        {
            if (PhysicsSystem.CurrentPhysicsSystem?.EnableFreezing == false)
                return;
            active = false;
            Rigid?.SetActivationState(false);
        });

        /// <summary>A force and its point of application, both in body space.</summary>
        public void AddBodyForce(Vector3 f, Vector3 p)
        {
            if (immovable || !IsBodyEnabled)
                return;
            Matrix orient = Orientation;
            Vector3 worldForce = Vector3.TransformNormal(f, orient);
            force += worldForce;
            torque += Vector3.Cross(Vector3.TransformNormal(p, orient), worldForce);
        }

        /// <summary>A torque in body space.</summary>
        public void AddBodyTorque(Vector3 t)
        {
            if (!immovable && IsBodyEnabled)
                torque += Vector3.TransformNormal(t, Orientation);
        }

        public void AddWorldForce(Vector3 f)
        {
            if (!immovable && IsBodyEnabled)
                force += f;
        }

        public void ClearForces() => force = torque = Vector3.Zero;

        /// <summary>Nothing to clear: Jitter2 tracks velocity changes itself.</summary>
        public void ClearVelChanged() { }

        /// <summary>Scales the angular velocity down so that no component exceeds 50 rad/s.</summary>
        public void LimitAngVel()
        {
            if (Rigid == null)
                return;
            JVector w = Rigid.AngularVelocity;
            float max = MathF.Max(MathF.Abs(w.X), MathF.Max(MathF.Abs(w.Y), MathF.Abs(w.Z)));
            if (max > AngVelMax)
                Rigid.AngularVelocity = w * (AngVelMax / max);
        }

        internal void Attach(PhysicsSystem physics)
        {
            system = physics;
            IsBodyEnabled = true;
            Rigid = physics.World.CreateRigidBody();
            Rigid.Position = JitterConvert.ToJ(position);
            Rigid.Orientation = JitterConvert.ToJQ(orientation);
            Rigid.AffectedByGravity = applyGravity;
            Rigid.Damping = (0f, 0f);
            Rigid.DeactivationThreshold = (MathHelper.ToRadians(20f), 0.5f);
            UpdateMass();
            RebuildShapes();
            Rigid.MotionType = immovable ? MotionType.Static : MotionType.Dynamic;
            if (immovable)
                return;
            Rigid.Velocity = JitterConvert.ToJ(velocity);
            Rigid.AngularVelocity = JitterConvert.ToJ(angularVelocity);
            if (!active)
                Rigid.SetActivationState(false);
        }

        internal void Detach()
        {
            if (Rigid == null)
                return;
            (position, orientation, velocity) = (Position, Orientation, Velocity);
            angularVelocity = JitterConvert.ToXna(Rigid.AngularVelocity);
            system.World.Remove(Rigid);
            Rigid = null;
            IsBodyEnabled = false;
        }

        /// <summary>Gives the Jitter2 body the skin's shapes while the skin is in a collision system.</summary>
        internal void RebuildShapes()
        {
            if (Rigid == null)
                return;
            Rigid.Tag = skin;
            Rigid.ClearShapes(MassInertiaUpdateMode.Preserve);
            thickness = float.PositiveInfinity;
            if (skin?.Host == null)
                return;
            Rigid.AddShapes(skin.CreateShapes(), MassInertiaUpdateMode.Preserve);
            thickness = skin.Thickness;
        }

        /// <summary>
        /// Applies the gathered force and torque over dt (ignored while inactive or immovable) and clears
        /// them; returns how many steps dt needs for the body to move at most a quarter of its thinnest
        /// primitive per step.
        /// </summary>
        internal int ApplyForces(float dt)
        {
            (Vector3 f, Vector3 t) = (force, torque);
            ClearForces();
            if (Rigid == null || !active || immovable)
                return 1;
            if (f != Vector3.Zero || t != Vector3.Zero)
            {
                Matrix rot = Orientation;
                (Matrix inertia, float m) = MassProperties();
                if (!Rigid.IsActive)
                    Rigid.SetActivationState(true);
                // Written to the raw data: the Velocity setters would also restart the sleep timer.
                ref RigidBodyData data = ref Rigid.Data;
                data.Velocity += JitterConvert.ToJ(f * (dt / m));
                data.AngularVelocity += JitterConvert.ToJ(
                    Vector3.TransformNormal(t * dt, Matrix.Transpose(rot) * Matrix.Invert(inertia) * rot));
            }
            float reach = Velocity.Length() * dt;
            return reach > 0f && thickness < float.PositiveInfinity ? (int)MathF.Ceiling(reach / (0.25f * thickness)) : 1;
        }

        /// <summary>
        /// Reads back the activity flag and damps a touching body: its spin by 1% per 1/60 s (as JigLibX
        /// does), and all its motion by 5% per 1/60 s once its surface moves slower than 1 m/s, so that
        /// it settles and sleeps.
        /// </summary>
        internal void AfterStep(float dt)
        {
            if (Rigid == null)
                return;
            active = !immovable && Rigid.IsActive;
            if (!active || Rigid.Contacts.Count == 0)
                return;
            ref RigidBodyData data = ref Rigid.Data;
            float spin = MathF.Pow(0.99f, dt * 60f);
            if (data.Velocity.Length() + data.AngularVelocity.Length() * 0.5f * thickness < SettleSpeed)
            {
                float settle = MathF.Pow(0.95f, dt * 60f);
                data.Velocity *= settle;
                spin *= settle;
            }
            data.AngularVelocity *= spin;
        }

        /// <summary>The 3×3 inertia (M44 = 1) and the mass, or identity and 1 if the values set are unusable.</summary>
        private (Matrix, float) MassProperties()
        {
            Matrix b = bodyInertia;
            var inertia = new Matrix(b.M11, b.M12, b.M13, 0, b.M21, b.M22, b.M23, 0, b.M31, b.M32, b.M33, 0, 0, 0, 0, 1);
            return mass > 0f && float.IsFinite(mass) && MathF.Abs(inertia.Determinant()) > 1e-30f
                ? (inertia, mass) : (Matrix.Identity, 1f);
        }

        private void UpdateMass()
        {
            if (Rigid == null)
                return;
            (Matrix i, float m) = MassProperties();
            Rigid.SetMassInertia(new JSymmetricMatrix(i.M11, i.M12, i.M13, i.M22, i.M23, i.M33), m, false);
        }
    }

    /// <summary>Acts on bodies once per Integrate, before the step.</summary>
    public abstract class Controller
    {
        public bool IsControllerEnabled { get; internal set; }

        public abstract void UpdateController(float dt);

        /// <summary>Registers with PhysicsSystem.CurrentPhysicsSystem, which must already exist.</summary>
        public void EnableController()
        {
            if (!IsControllerEnabled)
                PhysicsSystem.CurrentPhysicsSystem?.AddController(this);
        }

        public void DisableController()
        {
            if (IsControllerEnabled)
                PhysicsSystem.CurrentPhysicsSystem?.RemoveController(this);
        }
    }

    /// <summary>XNA (row vectors) to Jitter2 (column vectors) and back.</summary>
    internal static class JitterConvert
    {
        public static JVector ToJ(Vector3 v) => new JVector(v.X, v.Y, v.Z);
        public static Vector3 ToXna(JVector v) => new Vector3(v.X, v.Y, v.Z);

        public static JQuaternion ToJQ(Matrix m)
        {
            Quaternion q = Quaternion.Normalize(Quaternion.CreateFromRotationMatrix(m));
            return new JQuaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Matrix ToMatrix(JQuaternion q) => Matrix.CreateFromQuaternion(new Quaternion(q.X, q.Y, q.Z, q.W));

        /// <summary>The XNA rows (the images of the local axes) become Jitter2's columns.</summary>
        public static JMatrix ToJMatrix(Matrix m) => new JMatrix(m.M11, m.M21, m.M31, m.M12, m.M22, m.M32, m.M13, m.M23, m.M33);
    }
}
