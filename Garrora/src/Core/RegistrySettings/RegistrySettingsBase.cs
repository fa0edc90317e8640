using System;

namespace Core.RegistrySettings
{
    /// <summary>
    /// Base of the registry-backed settings classes. A subclass names its hive through AREA and
    /// exposes each value as a property that reads and writes it by value name and section. A named
    /// section is a key of its own under the company key, shared by every install on the hive; an
    /// empty section means this install's own key, named after the folder it runs from.
    /// </summary>
    public abstract class RegistrySettingsBase
    {
        protected abstract Core.Registry.eRegistryArea AREA();

        protected String ReadString(String valueName, String section)
        {
            return Core.Registry.ReadString(AppID(section), valueName, AREA());
        }

        protected void WriteString(String valueName, String value, String section)
        {
            Core.Registry.WriteString(AppID(section), valueName, value, AREA());
        }

        protected Boolean ReadBool(String valueName, String section)
        {
            return Core.Registry.ReadBool(AppID(section), valueName, AREA());
        }

        protected void WriteBool(String valueName, Boolean value, String section)
        {
            Core.Registry.WriteBool(AppID(section), valueName, value, AREA());
        }

        private static String AppID(String section)
        {
            if (String.IsNullOrEmpty(section))
                return Core.Registry.SanitiseAppID(Core.Registry.RunDirForAppID());
            return Core.Registry.SanitiseAppID(section);
        }
    }
}
