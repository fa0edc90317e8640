/*
 * Attribute that marks a class, at most once, with one name string set by its constructor.
 */
using System;

namespace Garrora.HubSpot
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PropertyNameAttribute : Attribute
    {
        public string Name { get; private set; }
        public PropertyNameAttribute(string name)
        {
            Name = name;
        }
    }
}
