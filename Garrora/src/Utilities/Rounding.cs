using System;

namespace Garrora.Utilities
{
    /// <summary>
    /// The one rounding rule for money, tax and quantities: a value half way between two
    /// results goes away from zero (2.165 gives 2.17), as an invoice is expected to read,
    /// not to the even neighbour that Math.Round picks by default.
    /// </summary>
    public static class Rounding
    {
        public static decimal Round(decimal value, int decimalPlaces = 2)
        {
            return Math.Round(value, decimalPlaces, MidpointRounding.AwayFromZero);
        }
    }
}
