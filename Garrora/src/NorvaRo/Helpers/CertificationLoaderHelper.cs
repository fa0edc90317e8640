/*
 * Prepares the disk setup for the certification software. It resolves a per-flavour, per-mode data
 * folder under the machine's common application data, creates it, grants Modify rights to given
 * SIDs, and records the path in an INI file beside the executable. It also adds a default Access
 * connection to the XML config. DefaultProgramDataDir serves SetProgramData when no preferred
 * directory is given, and DefaultConfigFileLocation decides where the default .mdb file goes. The
 * config helpers read the whole connection list, change it and write all of it back.
 */
using Garrora;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Garrora.Utilities;
using System.Runtime.InteropServices;
using Core;
using Core.Exceptions;

namespace NorvaRo.Helpers
{
    public static class CertificationLoaderHelper
    {
        /// <summary>
        /// The shell's identifier for the all-users application data folder.
        /// </summary>
        const Int32 CSIDL_COMMON_APPDATA = 0x0023;

        [DllImport("shell32.dll")]
        extern static Int32 SHGetFolderPath(IntPtr hwndOwner, Int32 nFolder, IntPtr hToken, UInt32 dwFlags, [Out] StringBuilder pszPath);

        /// <summary>
        /// Builds the per-flavour, per-mode data folder under common application data, e.g.
        /// "...\Garrora Software\Garrora Cert Software 2\Server".
        /// </summary>
        public static string DefaultProgramDataDir(Core.eMinorFlavour minorFlavour, eApplicationRunningMode mode)
        {
            // Capacity of 260 matches the Windows MAX_PATH buffer size that SHGetFolderPath writes
            // into.
            StringBuilder path = new StringBuilder(260);
            SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_APPDATA, IntPtr.Zero, 0, path);

            string prodsDir = "";

            // AecCertificationV2 gets its own product folder; every other flavour shares the
            // default one.
            if (minorFlavour == Core.eMinorFlavour.AecCertificationV2)
            {
                prodsDir = "Garrora Software\\ELLATRA Cert Software 2";
            }
            else
            {
                prodsDir = "Garrora Software\\Garrora Cert Software 2";
            }

            string versionDir = "";

            // A mode not listed leaves versionDir empty, and Path.Combine then returns the product
            // folder itself.
            switch (mode)
            {
                case eApplicationRunningMode.Client:
                    versionDir = "Client";
                    break;
                case eApplicationRunningMode.Field:
                    versionDir = "Field";
                    break;
                case eApplicationRunningMode.Server:
                    versionDir = "Server";
                    break;
                case eApplicationRunningMode.Standalone:
                    versionDir = "Standalone";
                    break;
            }

            return Path.Combine(path.ToString(), prodsDir, versionDir);
        }

        public static string SetProgramData(Core.eMinorFlavour minorFlavour, eApplicationRunningMode mode, string preferredDirectory, List<string> SIDs)
        {
            string dir = "";

            if (String.IsNullOrEmpty(preferredDirectory))
            {
                dir = DefaultProgramDataDir(minorFlavour, mode);
            }
            else
            {
                dir = preferredDirectory;
            }

            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            DirectoryInfo di = new DirectoryInfo(dir);
            DirectorySecurity ds = di.GetAccessControl();

            // An empty SID list leaves the folder's permissions as they were. A malformed SID
            // string makes the SecurityIdentifier constructor throw, which stops the loop after
            // the rules already written.
            foreach (String s in SIDs)
            {
                SecurityIdentifier sid = new SecurityIdentifier(s);

                // ContainerInherit | ObjectInherit with NoPropagateInherit means the rule applies
                // to the folder and its direct child files and folders, but not to deeper levels.
                ds.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(sid,
                    FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.NoPropagateInherit,
                    AccessControlType.Allow));

                // The security object gathers each new rule, so each write applies all rules added
                // so far.
                di.SetAccessControl(ds);
            }

            return dir;
        }

        public static void SetINI(string programDataPath)
        {
            string iniFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "c4Install.ini");

            // A new file is seeded with just the Paths section header before the parameters are
            // written.
            if (!File.Exists(iniFilePath))
            {
                string contents = "[Paths]";

                File.WriteAllText(iniFilePath, contents);
            }

            INIFile ini = new INIFile(iniFilePath);

            // Both config keys point at the same data folder.
            ini.WriteParameter("Paths", "ConfigXML", programDataPath);
            ini.WriteParameter("Paths", "LocalConfigXML", programDataPath);
        }

        public static string DefaultConfigFileLocation
        {
            get
            {
                // A configured config-file path wins; otherwise the executable's own folder is
                // used.
                if (!string.IsNullOrEmpty(Core.CoreSettings.System.PathForConfigFiles))
                {
                    return Core.CoreSettings.System.PathForConfigFiles;
                }
                else
                {
                    return AppDomain.CurrentDomain.BaseDirectory;
                }
            }
        }

        public static void CreateDefaultCertificationConfigXML(bool setEveryoneFullControl, bool deviceMode)
        {
            // The new connection is appended to the existing list without checking for one with
            // the same name.
            var connections = ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(false);
            var path = DefaultConfigFileLocation;

            var connection = new ConnectionSectionElement();
            connection.DatabaseType = Core.eDatabaseType.Access;

            // Field (device) mode gets a separate database file and the IsDevice flag, so it never
            // shares cert.mdb with the normal connection.
            if (deviceMode)
            {
                connection.Name = "Default Field Mode Connection";
                connection.FileLoc = Path.Combine(path, "cert_device.mdb");
                connection.IsDevice = true;
            }
            else
            {
                connection.Name = "Default Connection";
                connection.FileLoc = Path.Combine(path, "cert.mdb");
            }

            connections.Add(connection);

            // A ConfigException from the write is swallowed, so the method goes on to the
            // permission step even if the connection was not saved.
            try
            {
                ConfigFile.WriteConnectionsToXMLConfigFile(connections);
            }
            catch (ConfigException) { }

            if (setEveryoneFullControl)
            {
                FileInfo fileInfo = new FileInfo(Core.CoreSettings.System.ConfigFile);
                FileSecurity fileSecurity = fileInfo.GetAccessControl();
                // WorldSid is the well-known Everyone group.
                SecurityIdentifier everyoneIdentity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                fileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(everyoneIdentity, FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                fileInfo.SetAccessControl(fileSecurity);
            }
        }

        /// <summary>
        /// Clears UpdateDatabaseFilePath on each connection with the given name, then writes the
        /// full list back even when nothing matched.
        /// </summary>
        public static void RemoveUpdateDatabaseFilLocAttribute(string connectionName)
        {
            var connections = ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(false);

            foreach (var c in connections)
            {
                if (c.Name == connectionName && c.UpdateDatabaseFilePath)
                {
                    c.UpdateDatabaseFilePath = false;
                }
            }

            ConfigFile.WriteConnectionsToXMLConfigFile(connections);
        }
    }
}
