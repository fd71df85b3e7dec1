using System;

namespace Mist
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Disposing the game when Run returns releases its resources on exit.
            using (MistGame game = new MistGame(false))
            {
                game.Run();
            }
        }
    }
}
