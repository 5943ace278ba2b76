/*
 * Camera implementation that always returns 0 from both GetX and GetY.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lutas
{
    public class StaticCamera:ICamera2D
    {
        public int GetX()
        {
            return 0;
        }

        public int GetY()
        {
            return 0;
        }
    }
}
