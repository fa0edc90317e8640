/*
 * Declares a plain data class holding one settable Name string.
 */
using Garrora.Data;

namespace Garrora.Import
{
    public class TV4Property
    {
        public string Name { get; set; }
    }
}
