/*
 * Holds three standalone routines. One opens the machine-wide registry key Software\Garrora Ltd
 * for writing and creates it when it is missing. serverAll initialises sync for one sync type,
 * resets sync status for syncable objects, then records the current database name and creation
 * date in system settings. ADS_registerTEST sends a fixed registration request and prints the
 * desktop and tablet licence codes that come back.
 */
using Garrora.CertificateBuilder.Core.Network;
using Garrora.Skynet;
using System;
using Garrora;
using Garrora.Data;
using Garrora.Data_Classes.DBModels;
using WelviMex.Models;

namespace WelviMex
{
    public class ADStest
    {


        public void One()
        {
            string keyName = @"Software\Garrora Ltd";
            Microsoft.Win32.RegistryKey rKey = null;
            rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName, true);
            try
            {
                // OpenSubKey returns null rather than throwing when the key does not exist, so
                // null is the cue to create it; exceptions inside the try are only written to the
                // console.
                if (rKey == null)
                {
                    rKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keyName);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }


        }

        private void serverAll()
        {
            Sync _sync = new Sync(Sync.eSync.ELLATRACertificates);
            _sync.InitialiseSkynet(false);
            _sync.ResetSyncStatusForAllSyncableObjects();

            Garrora.Settings.System.AccessFilename = TContext.Current.DbConfig.DbName;
            Garrora.Settings.System.AccessCreationDate = Utils.DatabaseCreationDate();
        }

        private RegistationResult ADS_registerTEST()
        {
            var requestObj = new RegistrationDetails
            {

                Garrora4ID = 123,
                NICNumber = "12345",
                CompanyName = "Sample Tester",
                DesktopLicences = 10,
                TabletLicences = 5
            };
            var regresult = RestHelper.GetInstance().CreateRegistration(requestObj);
            Console.WriteLine("Desktop Licence: " + regresult.DesktopLicenceCode);
            Console.WriteLine("Field Licence: " + regresult.TabletLicenceCode);

            return regresult;
        }

    }
}
