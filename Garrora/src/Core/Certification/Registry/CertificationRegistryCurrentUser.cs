/*
 * Exposes one per-user true/false setting by overriding AREA to pick the current-user registry
 * area, then reading and writing through the base class's boolean helpers.
 */
using System;

namespace Core.Certification.Registry
{
    public class CertificationRegistryCurrentUser : Core.RegistrySettings.RegistrySettingsBase
    {
        protected override Core.Registry.eRegistryArea AREA()
        {
            return Core.Registry.eRegistryArea.CURRENT_USER;
        }

        public Boolean DeviceModeAvailable
        {
            // Get and set pass the same value name and section argument, so both reach the same
            // stored value.
            get { return ReadBool("DeviceModeAvailable", ""); }
            set { WriteBool("DeviceModeAvailable", value, ""); }
        }
    }
}
