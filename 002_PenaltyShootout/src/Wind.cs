using System;
using System.Linq;
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Math;
using Lutas;
using Lutas.Extensions;

namespace PenaltyShootout
{
    public class Wind : Controller
    {
        const double MPStoMPH = 2.23693629;   // metres per second to miles per hour
        const int gameplayFactor = 2;         // To adjust for gameplay
        private Body body0;
        private Vector3 force0;
        private Random rnd = new Random();

        public Vector3 Direction { get { return force0; } }
        public float Speed { get { return force0.Length(); } }
        public int SpeedMPH
        {
            get
            {
                double metresPerSecond = force0.Length() * 60;
                return (int)(metresPerSecond * MPStoMPH * gameplayFactor);
            }
            set
            {
                float metresPerSecond = value / (float)gameplayFactor;
                // Convert from miles per hour
                metresPerSecond /= (float)MPStoMPH;
                metresPerSecond /= 60f;
                force0.X = metresPerSecond;
            }
        }
        public Wind(Body body)
        {
            this.body0 = body;

            this.EnableController();
            this.Reset(0.1f);

        }
        /// <summary>
        /// Resets the wind to a new random value
        /// </summary>
        /// <param name="speedRange">The max speed of the wind</param>
        public void Reset(float speedRange)
        {
            this.force0 = rnd.NextVector3(-speedRange, speedRange, 0.0f, 0.0f, 0.0f, 0.0f)/ 10;
        }
        /// <summary>
        /// Multiplies the windspeed by the multiple.
        /// </summary>
        /// <param name="multiple">The multiple.</param>
        public void MultiplySpeed(float multiple)
        {
            force0 *= multiple;
            if ((force0.Length() == 0) && (multiple != 0))
            {
                // We went from 0 to nearly 0, and wind should be changed
                this.SpeedMPH = 1;
            }
        }
        public override void UpdateController(float dt)
        {
            if (body0 == null)
                return;

            if (force0 != Vector3.Zero)
                body0.AddWorldForce(force0);
        }
    }
}
