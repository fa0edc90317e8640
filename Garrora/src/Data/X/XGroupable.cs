/*
 * Marker attribute with no data, allowed once per property.
 */
using System;

namespace Garrora.Data.X
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class XGroupable : Attribute
    {
        public XGroupable()
        {
            
        }
    }
}
