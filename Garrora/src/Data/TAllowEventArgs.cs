/*
 * Event data pairing an object with an allow flag; the constructor sets both, and both stay
 * writable.
 */
using System;

namespace Garrora.Data
{
    public class TAllowEventArgs : EventArgs
    {
        public TAllowEventArgs(object current, bool allow)
        {
            Current = current;
            Allow = allow;
        }

        public object Current { get; set; }
        public bool Allow { get; set; }
    }
}
