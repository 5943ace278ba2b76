/*
 * Checks three helpers directly, with no game: a random vector's bounds, a negative number's text
 * and a pulse after Reset.
 */
using System;
using Lutas;
using Lutas.GUI;
using Lutas.Helpers;
using Microsoft.Xna.Framework;
using Xunit;

namespace PenaltyShootout.Tests
{
    /// <summary>The library's rules that need no running game.</summary>
    public class LibraryTests
    {
        [Fact]
        public void ARandomVectorStaysBetweenItsMinimumAndMaximum()
        {
            Random random = new Random(1);
            for (int i = 0; i < 1000; i++)
            {
                // Seed 1 repeats the same 1000 draws each run; the asserts read the arguments as
                // least X, least Y, greatest X, greatest Y.
                Vector2 vector = random.NextVector2(0, -5, 10, 1.5f);
                Assert.InRange(vector.X, 0, 10);
                Assert.InRange(vector.Y, -5, 1.5f);
            }
        }

        [Fact]
        public void ANegativeNumberAboveMinusOneKeepsItsSign()
        {
            NoAllocString text = new NoAllocString();
            text.AppendNumber(-0.5f, 2);
            Assert.Equal("-0.50", text.ToString());
        }

        [Fact]
        public void APulseResetRunsAgainFromItsStart()
        {
            Pulse pulse = new Pulse(0);
            pulse.AddAction(Pulse.ActionType.SmoothStep, 100, 10);
            pulse.Update(150);
            Assert.True(pulse.Completed);
            pulse.Reset();
            pulse.Update(50);
            // SmoothStep to 10 over 100: at 50, half the time, 3(0.5)² − 2(0.5)³ = 0.5 of the way
            // gives 5, which shows Reset restarted from the start value 0.
            Assert.Equal(5, pulse.Value, 3);
        }
    }
}
