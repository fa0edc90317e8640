/*
 * Marker attribute with no data, placed at most once on a class or property.
 */
using System;

namespace Garrora.Data.X
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
    public class XPrivateStaffDataAttribute : Attribute
    {
        public XPrivateStaffDataAttribute() { }
    }
}
