/*
 * Event data for a highlighted paint: an invert flag that starts false and a list of names that
 * starts null.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data
{
    public class HighlightedPaintEventArgs : EventArgs
    {
        public bool Invert { get; set; }
        public List<string> Names { get; set; }

        public HighlightedPaintEventArgs()
        {
            Invert = false;
            Names = null;
        }
    }
}
