/*
 * Hands out server IDs by counting down from the stored CURRENT_SERVER_ID setting, e.g. 100 is
 * stored and returned as 99.
 */
using Garrora;
using System.DirectoryServices;
using System.Security.Principal;

namespace NorvaRo.Helpers
{
    public static class DeviceIDHelper
    {
        public static int GetNextServerID()
        {
            int currentServerIDPool = Settings.Certification.Device.CURRENT_SERVER_ID;
            // Each call lowers the pool by one and stores the new value before returning it.
            int nextId = currentServerIDPool - 1;

            Settings.Certification.Device.CURRENT_SERVER_ID = nextId;

            return nextId;
        }
    }
}
