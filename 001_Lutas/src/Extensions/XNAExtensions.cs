/*
 * Extension helpers for System.Random and XNA types: random colours, floats and vectors drawn from
 * ranges, per-component clamping of a Vector3, and uniform scaling of a model. The ranged helpers
 * build on NextFloat, which turns NextDouble into a float in [0, 1).
 */
namespace Lutas.Extensions
{
    using System;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public static class XNAExtensions
    {
        public static Color RandomColour(this Random rnd)
        {
            // Random.Next excludes its upper bound, so each channel falls in 0 to 254; alpha stays
            // opaque.
            return new Color(rnd.Next(0, 255), rnd.Next(0, 255), rnd.Next(0, 255));
        }

        public static float NextFloat(this Random rnd)
        {
            return (float)rnd.NextDouble();
        }

        public static float NextFloat(this Random rnd, float min, float max)
        {
            // Maps [0, 1) linearly onto [min, max); for example 0.25 with min 2 and max 10 gives
            // 4.
            return rnd.NextFloat() * (max - min) + min;
        }

        public static Vector3 NextVector3(this Random rnd)
        {
            return new Vector3(rnd.NextFloat(), rnd.NextFloat(), rnd.NextFloat());
        }

        public static Vector3 NextVector3(this Random rnd, float minX, float maxX, float minY, float maxY, float minZ, float maxZ) 
        {
            return new Vector3(rnd.NextFloat(minX, maxX), rnd.NextFloat(minY, maxY), rnd.NextFloat(minZ, maxZ));
        }

        public static Vector3 Clamp(this Vector3 value, float min, float max)
        {
            value.X = MathHelper.Clamp(value.X, min, max);
            value.Y = MathHelper.Clamp(value.Y, min, max);
            value.Z = MathHelper.Clamp(value.Z, min, max);
            return value;
        }

        public static void RescaleMesh(this Model model, float scale)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyBoneTransformsTo(transforms);

            Matrix scaleMatrix = Matrix.CreateScale(scale);

            for (int i = 0; i < transforms.Length; i++)
            {
                // Only root bones get the scale; children inherit it through their parent
                // transforms, so scaling them as well would compound it.
                if (model.Bones[i].Parent == null)
                    transforms[i] *= scaleMatrix;
            }

            model.CopyBoneTransformsFrom(transforms);
        }
    }
}
