using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace Garrora.Data.X
{
    /// <summary>
    /// Looks up the properties of the X classes by name, once per type and name.
    /// </summary>
    public static class XPropertyInfoManager
    {
        private static readonly ConcurrentDictionary<Tuple<Type, string>, PropertyInfo> cache = new ConcurrentDictionary<Tuple<Type, string>, PropertyInfo>();

        public static PropertyInfo GetPropertyInfo(Type type, string propertyName)
        {
            return cache.GetOrAdd(Tuple.Create(type, propertyName), key => key.Item1.GetProperty(key.Item2));
        }
    }
}
