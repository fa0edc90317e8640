/*
 * Builds the list of sync server hosts for the running application flavour and exposes the
 * currently chosen server address. CreateSknetURLList stores the list in settings and turns on
 * randomized selection, and SkynetURL, used by Request for every call, returns whatever address
 * the settings hold.
 */
using Garrora.Data;
using System.Collections.Generic;
using System.Timers;
using Core;

namespace Garrora.Skynet
{
    public class Url
    {
        public static void CreateSknetURLList()
        {
            eWhatAppAmI whatAppAmI = eWhatAppAmI.Unknown;

            if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.GARRORA)
                whatAppAmI = eWhatAppAmI.GarroraDesktop;
            else if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.NIC)
            {
                whatAppAmI = eWhatAppAmI.NICDesktop;

                // Field mode is chosen only when the local-config check exists and returns true.
                if (Core.CoreSettings.System.UseLocalConfigFunc != null && Core.CoreSettings.System.UseLocalConfigFunc())
                    whatAppAmI = eWhatAppAmI.NICFieldMode;
            }

            List<string> test = new List<string>();

            // With sync V5 on, any flavour except field mode gets the 16 lettered hosts, 'a'
            // through 'p'.
            if (whatAppAmI != eWhatAppAmI.NICFieldMode && Settings.Skynet.Garrora4.SyncV5)
                for (var a = 'a'; a <= 'p'; a++)
                    test.Add(a.ToString() + "-skynet.sync-host.example");
            else
                switch (whatAppAmI)
                {
                    case eWhatAppAmI.Unknown:
                    case eWhatAppAmI.GarroraDesktop:
                        for (var a = 'a'; a <= 'p'; a++)
                            test.Add(a.ToString() + "-skynet.sync-host.example");
                        break;

                    case eWhatAppAmI.NICDesktop:
                        test.Add("a-desktop-nic-skynet.sync-host.example");
                        break;

                    case eWhatAppAmI.NICFieldMode:
                        test.Add("a-fieldmode-nic-skynet.sync-host.example");
                        break;
                }

            // Replaces the previous list outright; randomized selection is enabled every time.
            Settings.Skynet.URLs = test;

            Settings.Skynet.AllowRandomizedURL = true;
        }

        // all Garrora and NIC areas
        public string SkynetURL
        {
            // Returns the settings value, not the REST constant read just before it.
            get
            {
                string test = TConst.REST.URL.Skynet;
                return Settings.Skynet.URL;
            }
        }

        public enum eWhatAppAmI
        {
            Unknown,
            GarroraDesktop,
            NICDesktop,
            NICFieldMode,
        }
    }
}
