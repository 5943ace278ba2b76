/*
 * Adds helpers on engine types: testing whether the virtual mouse lies inside a UI element's
 * bounds, drawing a random point inside a box, testing a rectangle against a float vector, and
 * reading a gamepad button where analog inputs count as pressed once past a threshold. The methods
 * are independent and keep no state.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Lutas.GUI;

namespace Lutas
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Uses the virtual mouse's whole-pixel X and Y, so a point on the element's right or
        /// bottom edge counts as outside, as Rectangle.Contains treats those edges as exclusive.
        /// </summary>
        public static bool IsMouseOver(this VirtualMouse mouse, UIElement element)
        {
            return element.Bounds.Contains(mouse.X, mouse.Y);
        }

        public static Vector2 NextVector2(this Random rnd, float minX, float minY, float maxX, float maxY)
        {
            // NextDouble lies in [0, 1), so each coordinate falls in [min, max); for example min
            // 10, max 20 and a draw of 0.25 give 12.5. If max is below min the value falls between
            // max and min instead.
            float x = minX + (float)rnd.NextDouble() * (maxX - minX);
            float y = minY + (float)rnd.NextDouble() * (maxY - minY);
            return new Vector2(x, y);
        }

        public static bool Contains(this Rectangle rect, Vector2 vec)
        {
            // The casts truncate toward zero, so the vector (3.9, -0.5) is tested as the point (3,
            // 0).
            return rect.Contains(new Point((int)vec.X, (int)vec.Y));
        }

        /// <summary>
        /// perTolerance is the analog threshold from 0 to 1: a stick direction counts once its axis
        /// reaches it in that direction, and a trigger counts once its value reaches it.
        /// </summary>
        public static bool IsButtonDown(this GamePadState gamePadState, Buttons button, float perTolerance)
        {
            // The mask keeps only the digital buttons in the request, so the analog flags in
            // button take no part in this test.
            bool digitalDown = gamePadState.IsButtonDown(button & (Buttons.DPadUp |
                                                Buttons.DPadDown |
                                                Buttons.DPadLeft |
                                                Buttons.DPadRight |
                                                Buttons.Start |
                                                Buttons.Back |
                                                Buttons.LeftStick |
                                                Buttons.RightStick |
                                                Buttons.LeftShoulder |
                                                Buttons.RightShoulder |
                                                Buttons.BigButton |
                                                Buttons.A |
                                                Buttons.B |
                                                Buttons.X |
                                                Buttons.Y));
            // Counts the analog conditions requested and those met; the result needs the two
            // equal.
            int analogChecks = 0;
            int analogChecksMet = 0;

            // The else-if chain tests only the first analog flag found in this order, so at most
            // one analog condition is checked even if button combines several. Convert.ToInt32
            // turns each comparison into 1 or 0.
            if ((button & Buttons.LeftThumbstickLeft) == Buttons.LeftThumbstickLeft) 
            { 
                analogChecks++;
                analogChecksMet += Convert.ToInt32(gamePadState.ThumbSticks.Left.X <= -perTolerance);
            } 
            else 
            if ((button & Buttons.LeftThumbstickRight) == Buttons.LeftThumbstickRight)
            {
                analogChecks++;
                analogChecksMet += Convert.ToInt32(gamePadState.ThumbSticks.Left.X >= perTolerance);
            } 
            else 
            if ((button & Buttons.LeftThumbstickDown) == Buttons.LeftThumbstickDown) 
            { 
                analogChecks++;
                analogChecksMet += Convert.ToInt32(gamePadState.ThumbSticks.Left.Y <= -perTolerance);
            } 
            else 
            if ((button & Buttons.LeftThumbstickUp) == Buttons.LeftThumbstickUp)
            {
                analogChecks++;
                analogChecksMet += Convert.ToInt32(gamePadState.ThumbSticks.Left.Y >= perTolerance);
            } 
            else 
            if ((button & Buttons.RightThumbstickLeft) == Buttons.RightThumbstickLeft)
            {
                analogChecks++;
                analogChecksMet += Convert.ToInt32(gamePadState.ThumbSticks.Right.X <= -perTolerance);
            } 
            else 
            if ((button & Buttons.RightThumbstickRight) == Buttons.RightThumbstickRight)
            {
                analogChecks++;
                analogChecksMet += Convert.ToInt32(gamePadState.ThumbSticks.Right.X >= perTolerance);
            } 
            else 
            if ((button & Buttons.RightThumbstickDown) == Buttons.RightThumbstickDown)
            {
                analogChecks++;
                analogChecksMet += Convert.ToInt32(gamePadState.ThumbSticks.Right.Y <= -perTolerance);
            } 
            else 
            if ((button & Buttons.RightThumbstickUp) == Buttons.RightThumbstickUp)
            {
                analogChecks++;
                analogChecksMet += Convert.ToInt32(gamePadState.ThumbSticks.Right.Y >= perTolerance);
            } 
            else 
            if ((button & Buttons.LeftTrigger) == Buttons.LeftTrigger)
            {
                analogChecks++;
                analogChecksMet += Convert.ToInt32(gamePadState.Triggers.Left >= perTolerance);
            } 
            else 
            if ((button & Buttons.RightTrigger) == Buttons.RightTrigger)
            {
                analogChecks++;
                analogChecksMet += Convert.ToInt32(gamePadState.Triggers.Right >= perTolerance);
            }
           

            // Example: LeftTrigger with perTolerance 0.5 and the trigger at 0.7 gives one check
            // met out of one, so the result rests on digitalDown alone.
            return digitalDown && (analogChecks == analogChecksMet);
        }
    }
}
