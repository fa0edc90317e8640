/*
 * Holds a property name for case-insensitive matching against other names.
 */
using System;

namespace Garrora
{
    public class TPropertyDescriptor
    {
        public TPropertyDescriptor(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }

        /// <summary>
        /// Upper-cases both sides before comparing, and null never matches; this is an overload,
        /// not an override of object.Equals.
        /// </summary>
        public bool Equals(string propertyName)
        {
            if (propertyName == null)
            {
                return false;
            }
            return (PropertyName.ToUpper() == propertyName.ToUpper());
        }
    }
}
