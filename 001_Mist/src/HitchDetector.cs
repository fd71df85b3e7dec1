/*
 * Measures time from construction to Check with a Stopwatch. The threshold in milliseconds, 16 by
 * default, is stored in Ms.
 */
using System.Diagnostics;

namespace Mist
{
    public class HitchDetector
    {
        int Ms;

        Stopwatch Timer = new Stopwatch();

        public HitchDetector() : this(16)
        {
        }

        public HitchDetector(int milliseconds)
        {
            Timer.Start();
            Ms = milliseconds;
        }

        /// <summary>
        /// While Left Shift is held, the call returns early and the timer keeps running. Otherwise
        /// the timer stops and the elapsed milliseconds are read.
        /// </summary>
        public void Check()
        {
            if (Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftShift))
            {
                return;
            }

            Timer.Stop();
            long t = Timer.ElapsedMilliseconds;
        }
    }
}
