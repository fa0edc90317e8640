using Core;
using System;

namespace Garrora.Remote
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class RemoteExtraDtColumnPropertiesAttribute : Attribute
    {
        /// <summary>
        /// Set only through the constructor, so one usage reads the same in every place.
        /// </summary>
        public bool Abbreviate { get; private set; }
        public string ClassName { get; private set; }
        public bool HideFromCustomiser { get; private set; }

        /// <summary>
        /// Attribute to annotate extra dt columns
        /// </summary>
        /// <param name="abbreviate">Whether to abbreviate the content in the remote list or not</param>
        /// <param name="className">Explicit name (css) to use rather than property name</param>
        /// <param name="hideFromCustomiser">Whether this field should be hidden in the list customiser dialog</param>
        public RemoteExtraDtColumnPropertiesAttribute(bool abbreviate, string className = null, bool hideFromCustomiser = false)
        {
            this.Abbreviate = abbreviate;
            this.ClassName = className;
            this.HideFromCustomiser = hideFromCustomiser;
        }
    }
}
