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
            try
            {
                using (Game1 game = new Game1())
                {
                    game.Run();
                }
            }
            catch (Exception e)
            {
                using (CrashDebugGame game1 = new CrashDebugGame(e))
                {
                    game1.Run();
                }
            }
        }
    }
}
