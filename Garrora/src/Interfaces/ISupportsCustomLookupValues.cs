/*
 * Reads and writes custom lookup values as strings, keyed by name.
 */
using System;

namespace Garrora.Interfaces
{
    public interface ISupportsCustomLookupValues
    {
        String GetCustomLookupValue(String name);
        void SetCustomLookupValue(String name, String value);
    }
}
