/*
 * Keeps a system identifier string in the local-machine registry area by overriding AREA and
 * routing the property through the base class's string helpers.
 */
using System;

namespace Core.Certification.Registry
{
    public class CertificationRegistryLocalMachine : Core.RegistrySettings.RegistrySettingsBase
    {
        protected override Core.Registry.eRegistryArea AREA()
        {
            return Core.Registry.eRegistryArea.LOCAL_MACHINE;
        }

        public String SystemGUID
        {
            // Reads and writes share the same name and the CERTIFICATION section, so a written
            // value is the one read back.
            get { return ReadString("SystemGUID", "CERTIFICATION"); }
            set { WriteString("SystemGUID", value, "CERTIFICATION"); }
        }


    }

}
