using System;

namespace WelviMex.Utilities.GarroraEventArgs
{
    /// <summary>
    /// Carries a count, such as the number of notifications shown after a change.
    /// </summary>
    public class CountEventArgs : EventArgs
    {
        public int Count { get; set; }
    }
}
