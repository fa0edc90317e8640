using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Core;
using Garrora.Utilities;

namespace Garrora.CertificateBuilder.Core.Helpers
{
    /// <summary>
    /// The network steps of setup: where the config files are (c4Install.ini beside the
    /// executable, [Paths] ConfigXML=), the Windows share of the server's program data folder and
    /// the Access database paths that clients reach through that share.
    /// </summary>
    public static class SetupHelper
    {
        public class SetupHelperResult
        {
            public SetupHelperResult(bool ok, string message)
            {
                OK = ok;
                Message = message;
            }

            public bool OK { get; private set; }
            public string Message { get; private set; }
        }

        /// <summary>
        /// Asks the user for the config file and points c4Install.ini at its folder.
        /// </summary>
        public static SetupHelperResult BrowseConfigXML()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Select the config file on the server";
                dialog.Filter = "Config file (" + CoreSettings.System.CONFIG_FILE + ")|" + CoreSettings.System.CONFIG_FILE;

                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return new SetupHelperResult(false, "No config file was selected");
                }

                return SetConfigXML(Path.GetDirectoryName(dialog.FileName));
            }
        }

        /// <summary>
        /// Writes the config folder to c4Install.ini ([Paths] ConfigXML=), creating the ini when
        /// missing.
        /// </summary>
        public static SetupHelperResult SetConfigXML(string configXMLDirectory)
        {
            if (string.IsNullOrWhiteSpace(configXMLDirectory))
            {
                return new SetupHelperResult(false, "No config location was given");
            }

            try
            {
                WriteConfigXMLDirectory(configXMLDirectory);
                return new SetupHelperResult(true, string.Format("Config location set to {0}", configXMLDirectory));
            }
            catch (Exception ex)
            {
                return new SetupHelperResult(false, string.Format("Unable to write the config location to {0}: {1}", CoreSettings.System.INI_FILE, ex.Message));
            }
        }

        /// <summary>
        /// The config folder as c4Install.ini names it; after server setup this is the share.
        /// </summary>
        public static string GetShareDontConvertToUNC()
        {
            CoreSettings.System.ReadLocalStorage();
            return CoreSettings.System.ConfigXMLDirectoryFromINI;
        }

        /// <summary>
        /// The config folder as a UNC path: a mapped drive is turned into the server's share, and
        /// a local folder shared on this machine into \\machine\share.
        /// </summary>
        public static string GetShare()
        {
            string path = GetShareDontConvertToUNC();

            if (path.Length >= 2 && path[1] == ':')
            {
                StringBuilder remote = new StringBuilder(512);
                int length = remote.Capacity;
                if (WNetGetConnection(path.Substring(0, 2), remote, ref length) == 0)
                {
                    return remote.ToString().TrimEnd('\\') + path.Substring(2);
                }

                string share = FindShare(path);
                if (share != null)
                {
                    return share;
                }
            }

            return path;
        }

        /// <summary>
        /// Shares the program data folder named by c4Install.ini, with full control for
        /// everyone at share level (the folder's own permissions still apply). A folder already
        /// shared is left as it is.
        /// </summary>
        public static SetupHelperResult CreateShare(eMinorFlavour minorFlavour)
        {
            string folder = GetShareDontConvertToUNC();

            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new SetupHelperResult(false, "The program data folder has not been set up, so it cannot be shared");
            }

            string shareName = minorFlavour == eMinorFlavour.AecCertificationV2 ? "ELLATRA Cert Software 2" : "Garrora Cert Software 2";

            try
            {
                string existing = FindShare(folder);
                if (existing != null)
                {
                    return new SetupHelperResult(true, string.Format("{0} is already shared as {1}", folder, existing));
                }

                ManagementObject trustee = new ManagementClass("Win32_Trustee").CreateInstance();
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                byte[] sid = new byte[everyone.BinaryLength];
                everyone.GetBinaryForm(sid, 0);
                trustee["SID"] = sid;

                ManagementObject ace = new ManagementClass("Win32_ACE").CreateInstance();
                ace["AccessMask"] = 2032127; // full control
                ace["AceFlags"] = 3;         // object and container inherit
                ace["AceType"] = 0;          // allow
                ace["Trustee"] = trustee;

                ManagementObject descriptor = new ManagementClass("Win32_SecurityDescriptor").CreateInstance();
                descriptor["ControlFlags"] = 4; // DACL present
                descriptor["DACL"] = new object[] { ace };

                using (ManagementClass shares = new ManagementClass("Win32_Share"))
                {
                    ManagementBaseObject inParams = shares.GetMethodParameters("Create");
                    inParams["Path"] = folder;
                    inParams["Name"] = shareName;
                    inParams["Type"] = 0; // disk drive
                    inParams["Description"] = shareName;
                    inParams["Access"] = descriptor;

                    ManagementBaseObject outParams = shares.InvokeMethod("Create", inParams, null);
                    uint result = Convert.ToUInt32(outParams["ReturnValue"]);
                    if (result != 0)
                    {
                        return new SetupHelperResult(false, string.Format("Unable to share {0} as {1} (error {2})", folder, shareName, result));
                    }
                }

                return new SetupHelperResult(true, string.Format("{0} shared as \\\\{1}\\{2}", folder, Environment.MachineName, shareName));
            }
            catch (Exception ex)
            {
                return new SetupHelperResult(false, string.Format("Unable to share {0}: {1}", folder, ex.Message));
            }
        }

        /// <summary>
        /// Points the Access databases of the shared folder's config file, and c4Install.ini, at
        /// the share, so every computer reaches them by the same path. Each changed connection is
        /// flagged UpdateDatabaseFilePath for the program to pick up at its next start.
        /// </summary>
        public static SetupHelperResult AlterAccessPaths()
        {
            string folder = GetShareDontConvertToUNC();

            try
            {
                string share = FindShare(folder);
                if (share == null)
                {
                    return new SetupHelperResult(false, string.Format("{0} is not shared", folder));
                }

                int changed = 0;
                string configFile = Path.Combine(folder, CoreSettings.System.CONFIG_FILE);
                if (File.Exists(configFile))
                {
                    List<ConnectionSectionElement> connections = ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(configFile, false);
                    foreach (ConnectionSectionElement connection in connections)
                    {
                        if (connection.DatabaseType == eDatabaseType.Access && IsUnder(connection.FileLoc, folder))
                        {
                            connection.FileLoc = share + connection.FileLoc.Substring(folder.TrimEnd('\\').Length);
                            connection.UpdateDatabaseFilePath = true;
                            changed++;
                        }
                    }

                    if (changed > 0)
                    {
                        ConfigFile.WriteConnectionsToXMLConfigFile(connections);
                    }
                }

                WriteConfigXMLDirectory(share);
                return new SetupHelperResult(true, string.Format("{0} Access database path(s) and the config location now use {1}", changed, share));
            }
            catch (Exception ex)
            {
                return new SetupHelperResult(false, string.Format("Unable to update the access paths: {0}", ex.Message));
            }
        }

        private static void WriteConfigXMLDirectory(string configXMLDirectory)
        {
            if (!CoreSettings.System.INIFileExists)
            {
                File.WriteAllText(CoreSettings.System.INIFileName, "[Paths]");
            }

            new INIFile(CoreSettings.System.INIFileName).WriteParameter("Paths", "ConfigXML", configXMLDirectory);
            CoreSettings.System.ReadLocalStorage();
        }

        private static bool IsUnder(string path, string folder)
        {
            string root = folder.TrimEnd('\\');
            return !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(root) &&
                (path.Equals(root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The UNC path of a local folder through the disk share of this machine that holds it,
        /// or null when no share does.
        /// </summary>
        private static string FindShare(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, Path FROM Win32_Share WHERE Type = 0"))
            {
                foreach (ManagementObject share in searcher.Get())
                {
                    string sharePath = (share["Path"] as string ?? "").TrimEnd('\\');
                    if (IsUnder(folder, sharePath))
                    {
                        return string.Format("\\\\{0}\\{1}{2}", Environment.MachineName, share["Name"], folder.TrimEnd('\\').Substring(sharePath.Length));
                    }
                }
            }

            return null;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);
    }
}
