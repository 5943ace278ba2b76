/*
 * Converts metre values to yards for display, optionally moving the pitch Z origin first.
 */
using Microsoft.Xna.Framework;

namespace PenaltyShootout
{
    public class Statistics
    {
        private static float MetresToYardsConversion = 1.093610f;

        public static float MetresToYards(float metres)
        {
            return metres * MetresToYardsConversion;
        }

        /// <summary>
        /// Z of -50 maps to 0 yards, and Z of 0 becomes 50 × 1.09361 ≈ 54.68 yards.
        /// </summary>
        public static Vector3 PitchLocationInYards (Vector3 pos)
        {
            // change reference so 0 yards is edge of goal, not centre of goal
            pos.Z += 50f;

            // convert
            return pos * MetresToYardsConversion;
        }
    }
}
