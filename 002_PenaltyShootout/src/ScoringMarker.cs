/*
 * Wraps a glow cylinder that marks a scoring target; the constructor adds it to the game's
 * components, and Dispose removes and disposes it. The MarkerValue passed in fixes colour,
 * multiplier, position and resting size. Update grows the cylinder's height while a player
 * position is inside it, up to a cap scaled by the caller, and shrinks it toward a 0.4 floor
 * otherwise. Contains and Draw pass straight through to the cylinder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Math;
using Lutas;

namespace PenaltyShootout
{
    /// <summary>
    /// The ScoringMarker class displays a particular goal, to show which goals are great
    /// It also detects when a position lies within the scoring area
    /// </summary>
    public class ScoringMarker : IDisposable
    {
        private GlowCylinder cylinder;
        private Game game;
        private MarkerValue markerValue;

        public Vector3 Position { get { return cylinder.Position; } set { cylinder.Position = value; } }
        /// <summary>
        /// Half the current height above Position, so this point rises and falls as Update resizes
        /// the cylinder.
        /// </summary>
        public Vector3 TopCentre { get { return cylinder.Position + new Vector3(0, cylinder.Size.Y / 2, 0); } }

        /// <summary>
        /// Integer constants nested in a struct, naming the marker tiers 0, 1 and 2.
        /// </summary>
        public struct Type
        {
            public const int Normal = 0;
            public const int Gold = 1;
            public const int Platinum = 2;
        }

        public struct MarkerValue
        {
            public Color color;
            public Vector3 size;
            public int multiplier;
            public Vector3 position;
        }

        /// <summary>
        /// Indicates the points value
        /// </summary>
        public int MultiplierValue { get { return markerValue.multiplier; } }

        /// <summary>
        /// Creates a new ScoringMarker around the given position
        /// </summary>
        public ScoringMarker(MarkerValue value, Game game, Camera camera)
        {
            this.markerValue = value;

            this.cylinder = new GlowCylinder(game, camera, 24, 1) { Size = value.size, TintColour = value.color };
            this.cylinder.Position =  value.position;

            this.game = game;
            // Dispose removes the cylinder from Components again before disposing it.
            game.Components.Add(cylinder);
        }

        public void Dispose()
        {
            game.Components.Remove(cylinder);
            cylinder.Dispose();
        }

        /// <summary>
        /// Returns true if this position is contained within the scoring area.
        /// </summary>
        public bool Contains(Vector3 position)
        {
            return cylinder.Contains(position);
        }

        public void Update(Vector3 playerPosition, float yMultiplier)
        {
            float height = cylinder.Size.Y;
            if (cylinder.Contains(playerPosition))
            {
                // Once the height reaches size.Y * yMultiplier it is held there; with size.Y 2 and
                // yMultiplier 1.5 the cap is 3.
                if (height >= (markerValue.size.Y * yMultiplier))
                {
                    height = markerValue.size.Y * yMultiplier;

                }
                else
                {
                    // Growth is 0.6 times the height-to-size ratio, so it speeds up as the
                    // cylinder grows: with size.Y 2, a height of 1 becomes 1.3, then 1.69.
                    float heightMult = 0.6f * (height / markerValue.size.Y);
                    height += heightMult;
                }
            }
            else if (height > 0.4f)
            {
                // Outside, the height shrinks by the same proportional step: at height 1 with
                // size.Y 2 it drops by 0.3 to 0.7.
                float heightMult = 0.6f * (height / markerValue.size.Y);
                height -= heightMult;
            }
            else
            {
                // At or below 0.4 the height snaps to 0.4, lifting it back if the last shrink went
                // below: with size.Y 2, 0.5 shrinks to 0.35, then snaps to 0.4 and stays there.
                height = 0.4f;                
            }
            // Only the height varies; X and Z are reset to the configured size on every call.
            cylinder.Size = new Vector3(markerValue.size.X, height, markerValue.size.Z);
        }

        public void Draw(GameTime gameTime)
        {
            cylinder.Draw(gameTime);
        }

    }
}
