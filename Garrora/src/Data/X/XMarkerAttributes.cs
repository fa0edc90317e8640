using System;

namespace Garrora.Data.X
{
    /// <summary>The stored setting key an eXPrecachedSpecialType member stands for.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PrecachedVariableTypeMatch : Attribute
    {
        public string Key { get; private set; }

        public PrecachedVariableTypeMatch(string key)
        {
            Key = key;
        }
    }

    /// <summary>The table a read option matches rows in ("UNKNOWN" for none in particular).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOptionTableMatch : Attribute
    {
        public string Table { get; private set; }

        public ReadOptionTableMatch(string table)
        {
            Table = table;
        }
    }

    /// <summary>The name and database table or view an X class reads.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XClassMapping : Attribute
    {
        public string TypeName { get; set; }
        public string DatabaseTable { get; set; }
    }
}
