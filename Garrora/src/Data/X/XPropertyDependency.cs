/*
 * Attributes that declare, on a property, which other object it depends on and which of that
 * object's sub-properties it needs; several may sit on one property. Each passes the depended-on
 * name and the sub-property list to the XAttribute base as a PropertyDependency attribute,
 * optionally limited to one permitted database type. Two subclasses carry extra data: a global
 * setting section, key and two flags, or a contact method.
 */
using System;
using System.Linq;
namespace Garrora.Data.X
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class XPropertyDependency : XAttribute
    {
        /// <summary>
        /// requiredSubProperties becomes a list, and with no sub-properties passed it is an empty
        /// list, not null.
        /// </summary>
        public XPropertyDependency(string dependedOnObjectName, params string[] requiredSubProperties) : base("", null,eXAttributeType.PropertyDependency, dependedOnObjectName, requiredSubProperties.ToList(),"",null,eXPrecachedSpecialType.NONE) {}
        /// <summary>
        /// This overload wraps the single database type in a one-element array, where the first
        /// overload passes null.
        /// </summary>
        public XPropertyDependency(Core.eDatabaseType permittedDatabaseType, string dependedOnObjectName, params string[] requiredSubProperties) : base("", null, eXAttributeType.PropertyDependency, dependedOnObjectName, requiredSubProperties.ToList(),"", new Core.eDatabaseType[] { permittedDatabaseType },eXPrecachedSpecialType.NONE) {}
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class XGlobalSettingDependentPropertyDependency : XPropertyDependency
    {
        /// <summary>
        /// These four values are stored as given, while the dependency parts go to the base
        /// constructors unchanged.
        /// </summary>
        public string SettingSection { get; private set; }
        public string SettingKey { get; private set; }
        public bool ONvalue { get; private set; }
        public bool DefaultValue { get; private set; }

        public XGlobalSettingDependentPropertyDependency(string settingSection, string settingKey, bool onvalue, bool defaultValue, string dependedOnObjectName, params string[] requiredSubProperties) : base(dependedOnObjectName, requiredSubProperties) { SettingSection = settingSection; SettingKey = settingKey; ONvalue = onvalue; DefaultValue = defaultValue; }
        public XGlobalSettingDependentPropertyDependency(string settingSection, string settingKey, bool onvalue, bool defaultValue, Core.eDatabaseType permittedDatabaseType, string dependedOnObjectName, params string[] requiredSubProperties) : base(permittedDatabaseType, dependedOnObjectName, requiredSubProperties) { SettingSection = settingSection; SettingKey = settingKey; ONvalue = onvalue; DefaultValue = defaultValue; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class XContactItemPropertyDependency : XPropertyDependency
    {
        /// <summary>
        /// Stored alongside the dependency; both constructors pass the remaining arguments to the
        /// matching base overload.
        /// </summary>
        public eContactMethod ContactMethod { get; private set; }

        public XContactItemPropertyDependency(eContactMethod contactMethod, string dependedOnObjectName, params string[] requiredSubProperties) : base(dependedOnObjectName, requiredSubProperties) { ContactMethod = contactMethod; }
        public XContactItemPropertyDependency(eContactMethod contactMethod, Core.eDatabaseType permittedDatabaseType, string dependedOnObjectName, params string[] requiredSubProperties) : base(permittedDatabaseType, dependedOnObjectName, requiredSubProperties) { ContactMethod = contactMethod; }
    }
}
