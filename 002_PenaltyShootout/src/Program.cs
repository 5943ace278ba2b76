using System;

namespace PenaltyShootout
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // MonoGame keeps a few GL entry points from the first window for the process's life;
            // holding the GL library keeps them valid in the crash screen's window.
            System.Runtime.InteropServices.NativeLibrary.TryLoad("libGL.so.1", out _);
            try
            {
                using (Game1 game = new Game1())
                {
                    game.Run();
                }
            }
            catch (Exception e)
            {
                using (CrashDebugGame crashGame = new CrashDebugGame(e))
                {
                    crashGame.Run();
                }
            }
        }
    }
}
