/*
 * Two extension helpers. One tests whether a sprite font can render every character of a string.
 * The other treats a Buttons value as a combined condition: its masked digital part must be down,
 * and each thumbstick direction or trigger flag it contains must pass an analog threshold chosen
 * by the caller. The analog results are tallied, so the condition holds only when every requested
 * check succeeds.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PenaltyShootout
{
    public static class ExtensionMethods 
    {
        /// <summary>
        /// Null or empty strings return false; otherwise the scan stops with false at the first
        /// character missing from the font's Characters list.
        /// </summary>
        public static bool Contains(this SpriteFont font, string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return false;
            }

            for (int i = 0; i < str.Length; i++)
            {
                if (!font.Characters.Contains(str[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Example: with perTolerance 0.5 and a button value containing LeftThumbstickLeft, a left
        /// stick X of -0.6 passes that check and -0.3 fails it.
        /// </summary>
        public static bool IsButtonDown(this GamePadState gamePadState, Buttons button, float perTolerance)
        {
            // without directional dims
            Buttons regularButton = button & (Buttons)(0xFBFF);
            // The mask clears one bit before this call; any other flags still set, including stick
            // or trigger flags, are tested here by the pad's own IsButtonDown as well as by the
            // threshold checks below.
            bool regularButtonDown = gamePadState.IsButtonDown(regularButton);

            // Counts requested analog checks and how many passed; equal counts mean all passed,
            // and when none are requested the result rests on the digital test alone.
            int directionCheckCount = 0;
            int directionCheckSuccess = 0;

            // Direction checking

            // Left X
            if (((int)button & (int)Buttons.LeftThumbstickLeft) == (int)Buttons.LeftThumbstickLeft)
            {
                directionCheckCount++;
                directionCheckSuccess += Convert.ToInt32(
                    gamePadState.ThumbSticks.Left.X <= -perTolerance);
            }
            else if (((int)button & (int)Buttons.LeftThumbstickRight) == (int)Buttons.LeftThumbstickRight)
            {
                // Reached only when the left flag is absent, so a value naming both directions on
                // one axis tests only the negative side; the other three axes follow the same
                // pattern.
                directionCheckCount++;
                directionCheckSuccess += Convert.ToInt32(
                    gamePadState.ThumbSticks.Left.X >= perTolerance);
            }
            // Left Y
            if (((int)button & (int)Buttons.LeftThumbstickDown) == (int)Buttons.LeftThumbstickDown)
            {
                directionCheckCount++;
                directionCheckSuccess += Convert.ToInt32(
                    gamePadState.ThumbSticks.Left.Y <= -perTolerance);
            }
            else if (((int)button & (int)Buttons.LeftThumbstickUp) == (int)Buttons.LeftThumbstickUp)
            {
                directionCheckCount++;
                directionCheckSuccess += Convert.ToInt32(
                    gamePadState.ThumbSticks.Left.Y >= perTolerance);
            }
            // Right X
            if (((int)button & (int)Buttons.RightThumbstickLeft) == (int)Buttons.RightThumbstickLeft)
            {
                directionCheckCount++;
                directionCheckSuccess += Convert.ToInt32(
                    gamePadState.ThumbSticks.Right.X <= -perTolerance);
            }
            else if (((int)button & (int)Buttons.RightThumbstickRight) == (int)Buttons.RightThumbstickRight)
            {
                directionCheckCount++;
                directionCheckSuccess += Convert.ToInt32(
                    gamePadState.ThumbSticks.Right.X >= perTolerance);
            }
            // Right Y
            if (((int)button & (int)Buttons.RightThumbstickDown) == (int)Buttons.RightThumbstickDown)
            {
                directionCheckCount++;
                directionCheckSuccess += Convert.ToInt32(
                    gamePadState.ThumbSticks.Right.Y <= -perTolerance);
            }
            else if (((int)button & (int)Buttons.RightThumbstickUp) == (int)Buttons.RightThumbstickUp)
            {
                directionCheckCount++;
                directionCheckSuccess += Convert.ToInt32(
                    gamePadState.ThumbSticks.Right.Y >= perTolerance);
            }
            // Left trigger
            if (((int)button & (int)Buttons.LeftTrigger) == (int)Buttons.LeftTrigger)
            {
                // Trigger values are compared against the positive threshold only, with no
                // negative side.
                directionCheckCount++;
                directionCheckSuccess += Convert.ToInt32(
                    gamePadState.Triggers.Left >= perTolerance);
            }
            // Right trigger
            if (((int)button & (int)Buttons.RightTrigger) == (int)Buttons.RightTrigger)
            {
                directionCheckCount++;
                directionCheckSuccess += Convert.ToInt32(
                    gamePadState.Triggers.Right >= perTolerance);
            }

            // Both parts must hold: a single failed threshold check makes the whole combination
            // false even when the digital buttons are down.
            return regularButtonDown && (directionCheckCount == directionCheckSuccess);
        }
    }
}
