using System;
using Garrora.Data;

namespace Garrora
{
    /// <summary>
    /// Asks the vendor's update service for the latest version of a product and, with it, the
    /// support cover of this installation: whether it may download updates, when its cover
    /// expires, its account manager and any message for it. A call that fails leaves version
    /// 0.0.0.0 and no permission to download.
    /// </summary>
    public class Update
    {
        public string SpecialMessage { get; private set; } = "";
        public bool OkayToDownload { get; private set; }
        public DateTime? GarroraCoverExpiryDate { get; private set; }
        public string AccountManager { get; private set; } = "";

        public VersionInfo LastestVersion(Core.eMajorFlavour major)
        {
            bool okayToDownload = false;
            string message = "";
            DateTime? coverExpiry = null;
            string accountManager = "";
            string version;
            try
            {
                using (Garrora.Soap.Update.Update srv = new Garrora.Soap.Update.Update())
                {
                    srv.Url = TConst.UpdateSoap.Url;
                    Core.Licensing.Activation activation = TContext.Current.ActivationInfo;
                    version = srv.LatestVersion3(TConst.UpdateSoap.Key, ref okayToDownload, ref message,
                        activation?.CompanyName ?? "", activation?.ActivationCode ?? "", TContext.Current.ApplicationVersion ?? "",
                        (Garrora.Soap.Update.eMajorFlavour)(int)major, System.Diagnostics.Debugger.IsAttached,
                        ref coverExpiry, ref accountManager);
                }
            }
            catch (Exception e)
            {
                TDebug.Write("Update.LastestVersion: " + e.Message);
                version = null;
                okayToDownload = false;
                message = "";
                coverExpiry = null;
                accountManager = "";
            }
            SpecialMessage = message ?? "";
            OkayToDownload = okayToDownload;
            GarroraCoverExpiryDate = coverExpiry;
            AccountManager = accountManager ?? "";
            return new VersionInfo(version);
        }

        /// <summary>
        /// True when the service offers a later version of the product than the one running.
        /// </summary>
        public bool UpdateAvailable(Core.eMajorFlavour major)
        {
            VersionInfo latest = LastestVersion(major);
            return latest.CompareTo(new VersionInfo(TContext.Current.ApplicationVersion)) > 0;
        }

        /// <summary>
        /// A version number as major.minor.build.revision; missing or unreadable parts count as 0.
        /// </summary>
        public class VersionInfo : IComparable<VersionInfo>
        {
            public VersionInfo(string version)
            {
                string[] parts = (version ?? "").Trim().Split('.');
                int[] numbers = new int[4];
                for (int i = 0; i < 4 && i < parts.Length; i++)
                {
                    int.TryParse(parts[i], out numbers[i]);
                }
                Major = numbers[0];
                Minor = numbers[1];
                Build = numbers[2];
                Revision = numbers[3];
            }

            public int Major { get; private set; }
            public int Minor { get; private set; }
            public int Build { get; private set; }
            public int Revision { get; private set; }

            public string Version
            {
                get { return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision); }
            }

            public int CompareTo(VersionInfo other)
            {
                if (Major != other.Major) return Major.CompareTo(other.Major);
                if (Minor != other.Minor) return Minor.CompareTo(other.Minor);
                if (Build != other.Build) return Build.CompareTo(other.Build);
                return Revision.CompareTo(other.Revision);
            }

            public override string ToString()
            {
                return Version;
            }
        }
    }
}
