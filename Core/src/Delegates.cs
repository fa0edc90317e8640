/*
 * Declares two delegate types: a parameterless one returning bool, and one taking a count of
 * seconds.
 */
using System;

namespace Core
{
    public class Delegates
    {
        public delegate bool method();
        public delegate void setMainFormTimer(Int32 seconds);
    }
}
