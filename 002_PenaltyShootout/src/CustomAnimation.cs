/*
 * Groups three named integer animation constants (Kick 0, Walk 7, End 8) so callers can use names
 * instead of bare numbers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PenaltyShootout
{
    class CustomAnimation
    {
        public const int Kick = 0;
        public const int Walk = 7;
        public const int End = 8;
    }
}
