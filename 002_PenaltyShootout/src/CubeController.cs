/*
 * Collects a force and a torque set from outside and feeds them to one physics body on each
 * update. The force is applied together with the offset in position and is then cleared, so each
 * assignment acts as a single push. The torque is not cleared and is reapplied on every update
 * until it is changed. Nothing happens until Initialize has supplied a body.
 */
using JigLibX.Physics;
using Microsoft.Xna.Framework;

namespace PenaltyShootout
{
    /// <summary>
    /// Controller to handle the objects
    /// </summary>
    public class CubeController : Controller
    {
        /// <summary>
        /// the body for the cube controller
        /// </summary>
        private Body body0;

        /// <summary>
        /// Force to apply to the body
        /// </summary>
        public Vector3 force0 = new Vector3();

        /// <summary>
        /// Torque to apply to the body
        /// </summary>
        public Vector3 torque0 = new Vector3();

        /// <summary>
        /// Offset passed along with force0 to AddBodyForce; unlike the force it is never reset.
        /// </summary>
        public Vector3 position = new Vector3();

        /// <summary>
        /// this represents the cube that will update the controller
        /// </summary>
        private Cube cube;

        /// <summary>
        /// sets the cube that this cube controller should handle
        /// </summary>
        /// <param name="cube">The cube for this controller</param>
        public CubeController(Cube cube)
        {
            this.cube = cube;
        }

        /// <summary>
        /// Enables the controller and stores the body; until this runs, UpdateController returns at
        /// once because body0 is null.
        /// </summary>
        public void Initialize(Body body0)
        {
            this.EnableController();
            this.body0 = body0; // the body to use for the controller
        }

        /// <summary>
        /// Update the controller for the cube object
        /// </summary>
        /// <param name="dt">The deltatime</param>
        public override void UpdateController(float dt)
        {
            // checks to see if body hasnt been set
            if (null == body0)
            {
                return;
            }

            // checks to see if we have force to 
            //apply to the body
            if (this.force0 != Vector3.Zero)
            {
                // Applies the pending force once; the body is then woken if asleep so it reacts to
                // the push.
                body0.AddBodyForce(force0, position);
                // activates the body if it is not currently
                if (!body0.IsActive)
                {
                    body0.SetActive();
                }

                // null the values
                this.force0 = Vector3.Zero;
            }
            // check to see if we have torque to 
            //apply to the body
            if (this.torque0 != Vector3.Zero)
            {
                // Unlike the force, the torque stays set afterwards, so it keeps acting every
                // update.
                body0.AddBodyTorque(this.torque0);
                // activate the body
                if (!body0.IsActive)
                {
                    body0.SetActive();
                }

            }
        }
    }
}
