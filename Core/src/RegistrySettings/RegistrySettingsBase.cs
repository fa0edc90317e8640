namespace Core.RegistrySettings
{
    /// <summary>
    /// Base of the typed registry settings classes. Each value lives under
    /// Software\Garrora Ltd\&lt;section&gt; in the hive that AREA() names; the section "" means the
    /// default one, the folder the program runs from (Registry.RunDirForAppID).
    /// </summary>
    public abstract class RegistrySettingsBase
    {
        protected abstract Core.Registry.eRegistryArea AREA();

        private static string AppID(string section)
        {
            if (string.IsNullOrEmpty(section))
                return Core.Registry.SanitiseAppID(Core.Registry.RunDirForAppID());
            return Core.Registry.SanitiseAppID(section);
        }

        protected string ReadString(string name, string section)
        {
            return Core.Registry.ReadString(AppID(section), name, AREA());
        }

        protected void WriteString(string name, string value, string section)
        {
            Core.Registry.WriteString(AppID(section), name, value, AREA());
        }

        protected bool ReadBool(string name, string section)
        {
            return Core.Registry.ReadBool(AppID(section), name, AREA());
        }

        protected void WriteBool(string name, bool value, string section)
        {
            Core.Registry.WriteBool(AppID(section), name, value, AREA());
        }
    }
}
