/*
 * An enumerator that keeps advancing while fewer than WaitTime seconds have passed since
 * construction. Current reports the elapsed seconds. GetEnumerator returns the same object so
 * foreach can iterate it directly. Reset restarts the timer. Dispose stops it, which freezes both
 * Current and MoveNext.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Mist
{
    public class Seconds : IEnumerator<float>
    {
        public readonly float WaitTime;

        public Seconds GetEnumerator()
        {
            return this;
        }

        public Seconds(float seconds)
        {
            WaitTime = seconds;
            Timer.Start();
        }

        Stopwatch Timer = new Stopwatch();

        #region IEnumerator<float> Members

        public float Current
        {
            get { return (float)Timer.Elapsed.TotalSeconds; }
        }

        public void Dispose()
        {
            Timer.Stop();
        }

        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            // With WaitTime 2, this returns true at 1.5 s and false from 2 s on.
            return Timer.Elapsed.TotalSeconds < WaitTime;
        }

        public void Reset()
        {
            Timer.Restart();
        }

        #endregion
    }
}
