using Garrora.Data;
using Core;
using System;
using System.Windows.Forms;

namespace Garrora.Utilities
{
    public class GarroraCover
    {
        public static bool CheckGarroraCover(Core.eMajorFlavour major, TCCExpired expired, TCCExpiresSoon soon, ref bool firstRunSupportDenyCheck)
        {
            Settings.System.SupportDenied_LastCheck = DateTime.Now;
            firstRunSupportDenyCheck = false;
            Update u = new Update();
            if (u.LastestVersion(major).Version != "0.0.0.0")
            {
                Settings.System.SupportDenied = !u.OkayToDownload;
                if (u.GarroraCoverExpiryDate.HasValue)
                {
                    Settings.System.SupportDenied_ExpiryDate = u.GarroraCoverExpiryDate.Value;
                }
                else
                {
                    // With no expiry date, the database's minimum date is stored instead.
                    Settings.System.SupportDenied_ExpiryDate = TContext.Current.DbConfig.CurrDb.MinDate();
                }
                Settings.System.SupportDenied_AccountManager = u.AccountManager;

                if(u.GarroraCoverExpiryDate.HasValue)
                {
                    // Compares whole days only: expiry today is not expired, and 0 to 30 days left
                    // calls soon.
                    if (DateTime.Today.Date > u.GarroraCoverExpiryDate.Value.Date)
                    {
                        expired?.Invoke(u);
                    }
                    else if ((u.GarroraCoverExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30)
                    {
                        soon?.Invoke(u);
                    }
                }
            }
            return u.OkayToDownload;
        }

        public delegate void TCCExpired(Update u);
        public delegate void TCCExpiresSoon(Update u);
    }
}
