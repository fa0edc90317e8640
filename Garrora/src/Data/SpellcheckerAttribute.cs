/*
 * Declares a marker attribute that has no members beyond a parameterless constructor.
 */
using System;

namespace Garrora.Data
{
    internal class SpellcheckerAttribute : Attribute
    {
        public SpellcheckerAttribute()
        {
        }
    }
}
