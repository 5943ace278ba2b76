/*
 * Groups per-direction move timers, a pause timer and a buy-game timer, the MoveTimeWait constant
 * of 300, and flags for waiting on Advance and Back releases and for rotate presses, all in one
 * value type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Content;
using Lutas.Extensions;
using Lutas.GUI;
using Lutas;

namespace PenaltyShootout
{
    public struct MoveTimers
    {
        /// <summary>
        /// Zeroes the left, right, down and pause timers and clears all four flags, while MoveUp
        /// and BuyGame keep their values; called on a copy of the struct, it leaves the original
        /// unchanged.
        /// </summary>
        private void Reset()
        {
            MoveLeft = 0;
            MoveRight = 0;
            MoveDown = 0;
            Paused = 0;
            WaitOnReleaseAdvance = false;
            WaitOnReleaseBack = false;
            RotateLeftPressed = false;
            RotateRightPressed = false;
        }
        public const double MoveTimeWait = 300;
        public double MoveLeft;
        public double MoveRight;
        public double MoveUp;
        public double MoveDown;
        
        public double Paused;

        public double BuyGame;

        public bool WaitOnReleaseAdvance;
        public bool WaitOnReleaseBack;
        public bool RotateLeftPressed;
        public bool RotateRightPressed;

    }
}
