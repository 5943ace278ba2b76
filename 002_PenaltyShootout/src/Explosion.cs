/*
 * Builds a one-off spherical trigger at a point. Whenever the collision system reports another
 * body touching it, the trigger wakes that body and pushes it straight away from the centre. The
 * push is scaled by how far the body's centre is from the blast centre. Update flags the blast as
 * spent, and Remove takes its body and skin out of the physics system.
 */
using System;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;

namespace PenaltyShootout
{
    public class Explosion
    {
        Vector3 position;
        float force;
        float radius;

        Body body;
        CollisionSkin skin;

        public bool wasted;

        public Explosion(Vector3 pos, float force, float radius)
        {
            this.position = pos;
            this.force = force;
            this.radius = radius;

            body = new Body();

            skin = new CollisionSkin(body);
            skin.Name = "Explosion";
            body.CollisionSkin = skin;

            var sphere = new Sphere(Vector3.Zero, radius);

            skin.AddPrimitive(sphere, (int)MaterialTable.MaterialID.NormalNormal);

            skin.callbackFn += HandleCollisionDetection;

            body.MoveTo(pos, Matrix.Identity);

            body.EnableBody();
        }

        bool HandleCollisionDetection(CollisionSkin owner, CollisionSkin collidee)
        {
            if (collidee.Owner != null)
            {
                Vector3 dir = Vector3.Normalize(collidee.Owner.Position - this.position);

                float dist = Vector3.Distance(collidee.Owner.Position, this.position);

                // Sleeping bodies are woken so the pushing force takes effect this step.
                collidee.Owner.SetActive();

                // Example with radius 10 and force 500, for a body 4 away: 500 × (1 − 4/10) = 300
                // along the outward direction; a body whose centre lies beyond the radius gets none.
                collidee.Owner.AddWorldForce(dir * force * (float)Math.Max(0d, 1d - dist/radius));
            }

            return false;
        }

        public void Update()
        {
            wasted = true;
        }

        public void Remove()
        {
            body.DisableBody();
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.RemoveCollisionSkin(skin);
        }
    }
}
