/*
 * Static helpers used across the application. They build diagnostic reports on the process, the
 * operating system, antivirus, the database server and the build date. They create business
 * objects from table names and IDs, and they handle record-lock failures interactively. They also
 * do small conversions for dates, number bases, currencies, strings and arrays. Most database
 * helpers branch on the configured database type and query SQL Server system views only for
 * SQLServer. LockMessage builds its prompts with GetModifiedUser, GetModifiedDate and
 * FriendlyTimePeriod, and it returns the outcome through e.Cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Management;
using System.Text;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Linq;

using Garrora;
using Garrora.Data;
using Core;
using Garrora.Printing;
using Core.Exceptions;

namespace Garrora
{
    #region Class - Utils

    /// <summary>
    /// Stateless container: every member is static or a nested type, so nothing is shared between
    /// calls except the process-wide context, settings and the default web proxy it touches.
    /// </summary>
    public class Utils
    {
        #region Exception - RemotelyLogException
        /// <summary>
        /// Reports an exception remotely with the number of open WinForms forms, then records a
        /// metric. Out-of-memory exceptions get an extra debug note and a second, separate metric
        /// entry.
        /// </summary>
        public static void RemotelyLogException(Exception ex)
        {
            // The -1 survives only when counting the forms throws, so a -1 in the remote record
            // means the count could not be taken.
            int NumberOpenForms = -1;

            try {
                // Any exception while enumerating Application.OpenForms is swallowed, so that
                // failure alone never stops the exception from being logged.
                NumberOpenForms = (from Form f in Application.OpenForms select f).Count();
            }
            catch { }


            TAudit.RemoteWrite(ex, NumberOpenForms);

            // ex.ToString() begins with the exception's own type name, so this matches only when
            // ex itself is an OutOfMemoryException, not when it is wrapped as an inner exception.
            if (ex.ToString().StartsWith("System.OutOfMemoryException"))
            {
                Data.TAudit.RemoteDebug("TfrmException [manual]");
            }

            // also log to the metrics system
            Metrics.Log("Exception", Metrics.eMetrics.Version);

            // Same prefix test as above, repeated so the OOM metric comes after the general one.
            if (ex.ToString().StartsWith("System.OutOfMemoryException"))
            {
                // also send to metrics system so we can see where the OOMs may occur
                Metrics.Log("Exception (OOM)", Metrics.eMetrics.Version);
            }
        }
        #endregion

        #region Method - AVName
        /// <summary>
        /// Queries the WMI SecurityCenter2 namespace for registered antivirus products and returns
        /// them as "name [state], " entries in one string. An empty string means the query ran but
        /// found no products.
        /// </summary>
        public static string AVName()
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher("root\\SecurityCenter2", "SELECT * FROM AntiVirusProduct");

                foreach (ManagementObject queryObj in Searcher.Get())
                {
                    // This placeholder stays when productState is missing or cannot be converted
                    // to an int, because the inner catch swallows that failure.
                    string productState = "??????";
                    try
                    {
                        // productState is tested as a bit field. Bit 0x1000 set is read as enabled
                        // (dfp), and bit 0x0010 set is read as out of date.
                        int _productState = Convert.ToInt32(queryObj["productState"]);
                        bool dfp = (_productState & 0x1000) == 0x1000;
                        bool is_out_of_date = (_productState & 0x0010) == 0x0010;

                        // Worked example: 0x061000 gives "061000". 0x061010 gives "061010 (out of
                        // date)". 0x060000 gives "060000 (disabled)". X6 pads the hex to six
                        // digits.
                        productState = _productState.ToString("X6") + (dfp ? "" : " (disabled)") + (is_out_of_date ? " (out of date)" : "");
                    }
                    catch { }

                    // Every entry, including the last, ends with ", ", so callers receive a
                    // trailing separator.
                    sb.Append(string.Format("{0} [{1}], ", queryObj["displayName"], productState));
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // On any failure, the exception type and whatever entries were already appended
                // are returned as text instead of propagating.
                return string.Format("Unknown ({0}) [{1}]", ex.GetType(), sb.ToString());
            }
        }
        #endregion

        #region Methods - GetOsVer, getObj
        /// <summary>
        /// Returns the first non-null instance of the named WMI class, or null when it has none.
        /// WMI exceptions propagate to the caller, which is GetOsVer here.
        /// </summary>
        private static ManagementObject getObj(string key)
        {
            ManagementClass wmi = new ManagementClass(key);
            foreach (ManagementObject obj in wmi.GetInstances())
            {
                if (obj != null)
                {
                    return obj;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the version from GetOsVer. Major above 10, or major 10 with build 22000 or higher,
        /// counts as Windows 11 or later. Example: "10.0.22631" gives Major 10 and Build 22631, so
        /// true. "10.0.19045" gives false.
        /// </summary>
        public static bool IsOSWindows11OrHigher() {
            bool wareOnWin11or12 = false;
            
            // can we check the OS name ?
            if (Version.TryParse(GetOsVer(), out var w12)) {
                // win 12?
                if (w12.Major > 10) {
                    wareOnWin11or12 = true;
                }
                // Win 11 || w10 but later than 22000, mm. shouldnt happen
                else if (w12.Major == 10 && w12.Build >= 22000) {
                    wareOnWin11or12 = true;
                }

            }
            return wareOnWin11or12;
        }

        /// <summary>
        /// Prefers the WMI Win32_OperatingSystem Version string, for example "10.0.19045". If WMI
        /// throws or finds no instance, the "Default: " text built from Environment.OSVersion is
        /// returned instead.
        /// </summary>
        public static string GetOsVer()
        {
            string os = "Default: " + Environment.OSVersion.ToString();

            try
            {
                ManagementObject mo = getObj("Win32_OperatingSystem");
                if (mo != null)
                {
                    os = mo["Version"] as string;
                }
            }
            catch (Exception)
            {
            }

            return os;
        }
        #endregion

        #region Threads
        /// <summary>
        /// Summarises the current process's OS threads as "Threads: N [State = count ...]",
        /// grouping them by the name of each ProcessThread.ThreadState.
        /// </summary>
        public static string ThreadDetails()
        {
            // get the counts, grouped into a dictionary by their status
            Dictionary<string, int> counter = new Dictionary<string, int>();
            // Each thread's state name is the dictionary key, so for example five Running threads
            // and twelve Wait threads give two entries.
            foreach (ProcessThread thread in System.Diagnostics.Process.GetCurrentProcess().Threads)
            {
                if (counter.ContainsKey(thread.ThreadState.ToString()))
                {
                    counter[thread.ThreadState.ToString()]++;
                }
                else
                {
                    counter.Add(thread.ThreadState.ToString(), 1);
                }
            }

            // write these out to a string which can be saved off
            StringBuilder sb = new StringBuilder();
            // The process is queried again here, so the total is a fresh snapshot and can differ
            // from the sum of the grouped counts if threads start or end in between.
            sb.Append( string.Format("Threads: {0} [", System.Diagnostics.Process.GetCurrentProcess().Threads.Count));
            foreach (KeyValuePair<string, int> entry in counter)
            {
                sb.Append(string.Format("{0} = {1} ", entry.Key, entry.Value));
            }
            sb.Append("]");

            return sb.ToString();
        }
        #endregion

        #region Method - MemoryAllocated
        /// <summary>
        /// Builds one line of managed and OS memory figures for the current process. Each figure is
        /// truncated to whole megabytes by integer division, e.g. 1,572,863 bytes gives 1.
        /// </summary>
        public static string MemoryDetails()
        {
            // Passing true makes GC.GetTotalMemory force a full collection before measuring, so
            // this call can pause the process noticeably.
            long AllocatedMB = GC.GetTotalMemory(true) / 1024 / 1024;

            System.Diagnostics.Process ourProcess = System.Diagnostics.Process.GetCurrentProcess();

            // private bytes  - exclusively for this app
            long PrivateMB = ourProcess.PrivateMemorySize64 / 1024 / 1024;

            // memory in physical ram
            long WorkingMB = ourProcess.WorkingSet64 / 1024 / 1024;

            // commit 
            long VirtualMB = ourProcess.VirtualMemorySize64 / 1024 / 1024;

            // peaks of commit
            long PeakPagedMB = ourProcess.PeakPagedMemorySize64 / 1024 / 1024;
            long PeakVirtualMB = ourProcess.PeakVirtualMemorySize64 / 1024 / 1024;
            long PeakWorkingMB = ourProcess.PeakWorkingSet64 / 1024 / 1024;

            // Output shape example: "Mem (MB): Allocated 12. Private 80. Working 95. Virtual 400.
            // Peaks [Paged 90. Working 110. Virtual 420] ".
            return
                string.Format("Mem (MB): Allocated {0}. ", AllocatedMB) +
                string.Format("Private {0}. Working {1}. Virtual {2}. ", PrivateMB, WorkingMB, VirtualMB) +
                string.Format("Peaks [Paged {0}. Working {1}. Virtual {2}] ", PeakPagedMB, PeakWorkingMB, PeakVirtualMB);
        }
        #endregion

        /// <summary>
        /// Reads SerialNumber from the singleton Win32_OperatingSystem WMI instance. Unlike
        /// GetOsVer, WMI errors are not caught here and reach the caller.
        /// </summary>
        public static string WindowsSerialNumber()
        {
            ManagementObject wmi = new ManagementObject("Win32_OperatingSystem=@");
            return (string)wmi["SerialNumber"];
        }

        #region Method - GetColourForType
        /// <summary>
        /// Maps a business object type to a fixed display colour. Only exact type equality matches,
        /// so a subclass of a listed type falls through to White, as does any unlisted type.
        /// </summary>
        public static Color GetColourForType(Type type)
        {
            if (type == typeof(TInvoice))
            {
                return Color.FromArgb(110, 180, 0);
            }
            else if (type == typeof(TJob))
            {
                return Color.FromArgb(60, 150, 210);
            }
            else if (type == typeof(TIncidentItem))
            {
                return Color.Yellow;
            }
            else if (type == typeof(TSalesOrder))
            {
                return Color.FromArgb(250, 110, 0);
            }
            else if (type == typeof(TQuote))
            {
                return Color.FromArgb(250, 65, 0);
            }
            else if (type == typeof(TProject))
            {
                return Color.FromArgb(0, 170, 150);
            }
            else if (type == typeof(TCompany))
            {
                return Color.FromArgb(243, 112, 33);
            }
            else if (type == typeof(TPurchaseOrder))
            {
                return Color.FromArgb(128, 0, 128);
            }
            else if (type == typeof(TPurchaseInvoice))
            {
                return Color.FromArgb(167, 56, 60);
            }
            else if (type == typeof(TServiceIncident))
            {
                return Color.FromArgb(220, 20, 60);
            }
            else if (type == typeof(TCredit))
            {
                return Color.Brown;
            }
            else if (type == typeof(TDiary))
            {
                return Color.Green;
            }
            else
            {
                return Color.White;
            }
        }
        #endregion

        #region Method - GetBuildDateTime
        /// <summary>
        /// Reads the link timestamp from the executing assembly's PE file header and converts it to
        /// local time. Returns default(DateTime) when the assembly's Location is not an existing
        /// file.
        /// </summary>
        public static DateTime GetBuildDateTime()
        {
            DateTime built = new DateTime();

            built = default(DateTime);
            string path = Assembly.GetExecutingAssembly().Location;
            if (System.IO.File.Exists(path))
            {
                // In the PE format, offset 60 of the DOS header holds the 4-byte file offset of
                // the "PE\0\0" signature.
                const int PE_HEADER_OFFSET = 60;

                // The buffer is sized to the marshalled COFF header struct (20 bytes) but is at
                // least 4 bytes, so it can also take the offset read and the signature read.
                var buffer = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];

                using (var file = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    file.Position = PE_HEADER_OFFSET;
                    file.Read(buffer, 0, 4);

                    // Jumps to the signature. Those 4 bytes are read and discarded so that the
                    // next read fills the buffer with the COFF file header.
                    file.Position = BitConverter.ToUInt32(buffer, 0); // COFF header offset
                    file.Read(buffer, 0, 4); // "PE\0\0"
                    file.Read(buffer, 0, buffer.Length);
                }
                // Pinning keeps the GC from moving the buffer while PtrToStructure copies it into
                // the struct. The finally frees the handle even if marshalling throws.
                var pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    var coffHeader = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(pinnedBuffer.AddrOfPinnedObject(), typeof(_IMAGE_FILE_HEADER));
                    // TimeDateStamp counts seconds since the Unix epoch. It is converted to ticks
                    // and added to the epoch, then passed through
                    // TimeZone.CurrentTimeZone.ToLocalTime.
                    built = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1) + new TimeSpan(coffHeader.TimeDateStamp * TimeSpan.TicksPerSecond));
                }
                finally
                {
                    pinnedBuffer.Free();
                }
            }

            return built;
        }
        #endregion

        /// <summary>
        /// The number of seconds the local time is ahead of the database server's time
        /// </summary>
        /// <returns></returns>
        public static double TimeOutBy()
        {
            double td = 0;


            // DatabaseServerDateTime updates and then rereads a settings row, so each call costs a
            // database write and a read.
            DateTime dts = DatabaseServerDateTime();
            // Positive when the local clock is ahead. For example, local 10:00:30 against server
            // 10:00:00 gives 30. Only the upper side is clamped to 100000; large negative
            // differences pass through unchanged.
            td = (DateTime.Now - dts).TotalSeconds;

            // 100,000 seconds somehow should never be surpassed...
            if (td > 100000)
            {
                td = 100000;
            }

            return td;
        }

        #region Method - DatabaseServerMACAddress

        /// <summary>
        /// On SQL Server, derives the server host's MAC address from a NEWSEQUENTIALID value. Other
        /// database types, or any error, return the twelve-zero default, which unlike a real result
        /// has no hyphens.
        /// </summary>
        public static string DatabaseServerMACAddress() // mac address lives as 000000000000 if there is no mac address
        {
            const string def = "000000000000";
            string Statement = "";
            string MAC = def;

            try
            {
                if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
                {
                    // mac address only really appears to be stored in the newsequentialid of sql server's guids...so this is a pretty accurate method of getting it
                    Statement = @"
declare @t table
(
   i uniqueidentifier default newsequentialid(),
    m as cast(i as char(36))
)

insert into @t default values;

select
        substring(m,25,2) + '-' + 
        substring(m,27,2) + '-' + 
        substring(m,29,2) + '-' +
        substring(m,31,2) + '-' +
        substring(m,33,2) + '-' +
        substring(m,35,2) AS MacAddress
    FROM @t
";
                    // Any exception from executing the batch is swallowed by the empty catch
                    // below, leaving MAC at the default.
                    MAC = Garrora.Data.Sql.ExecuteSQLGetFirstValueS(TContext.Current, Statement, true);
                }
            }
            catch { }


            return MAC;
        }

        #endregion

        #region Method - GetDescriptionAttr

        /// <summary>
        /// Returns the [Description] text on the field named by source.ToString(), falling back to
        /// that name when the field has none. source must format as the name of a field of its
        /// type, such as a single named enum member; otherwise fieldInfo is null.
        /// </summary>
        public static string GetDescriptionAttr<T>(T source)
        {
            // GetField is case-sensitive and finds only public fields, which suits enum members;
            // for a combined flags value, ToString returns a comma list that names no field.
            System.Reflection.FieldInfo fieldInfo = source.GetType().GetField(source.ToString());

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if ( (attributes != null) && (attributes.Length > 0) )
            {
                return attributes[0].Description;
            }
            else
            {
                return source.ToString();
            }
        }

        #endregion

        #region Method - DatabaseTempDBGUID

        /// <summary>
        /// SQL Server only: reads tempdb's service_broker_guid from sys.databases. Other database
        /// types get a fixed explanatory string rather than an exception.
        /// </summary>
        public static string DatabaseTempDBGUID()
        {
            if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
            {
                return Garrora.Data.Sql.ExecuteSQLGetFirstValueS("select service_broker_guid from sys.databases where name = 'tempdb'");
            }
            else
            {
                return "Only available in SQL Server";
            }
        }
        #endregion

        #region Method - DatabaseCreationDate
        /// <summary>
        /// Returns SQL Server's create_date for the current database, the file creation time of an
        /// Access database file, or a fixed constant date for any other type.
        /// </summary>
        public static DateTime DatabaseCreationDate()
        {
            if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
            {
                // Single quotes are doubled so the name stays one T-SQL string literal, e.g.
                // O'Brien becomes O''Brien. A null name becomes an empty string.
                string cmd = string.Format("select create_date from sys.databases where name = '{0}'", (TContext.Current.DbConfig.DbNameSimple ?? "").Replace("'", "''"));
                return Garrora.Data.Sql.ExecuteSQLGetFirstValueDateTime( cmd);
            }
            else if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
            {
                return System.IO.File.GetCreationTime(TContext.Current.DbConfig.FileLoc);
            }
            else
            {
                // Fixed constant returned for database types that have neither a creation query
                // nor a file path.
                return new DateTime(1969, 07, 26);
            }
        }
        #endregion

        #region Method - DatabaseServerName()
        /// <summary>
        /// SQL Server returns SERVERPROPERTY('ServerName'), which is the machine name plus
        /// \instance for a named instance. Other types return the enum name of the database type.
        /// "UNKNOWN" survives any exception.
        /// </summary>
        public static string DatabaseServerName()
        {
            string name = "UNKNOWN";

            try
            {
                if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
                {
                    name = Garrora.Data.Sql.ExecuteSQLGetFirstValueS("select SERVERPROPERTY('ServerName')");
                }
                else
                {
                    name = TContext.Current.DbConfig.CurrDb.DatabaseType.ToString();
                }
            }
            catch
            {
                // fail - return default
            }


            return name;
        }
        #endregion

        #region Method - DatabaseServerDateTime()
        /// <summary>
        /// Reads the database server's clock. It has the server stamp DateModified on a dedicated
        /// settings row with its own GetDate() or Now(), then reads the row back, so no local time
        /// is involved.
        /// </summary>
        public static DateTime DatabaseServerDateTime()
        {
            // Gives the ID of the SYSTEM/TIMECHECK setting row that serves as the clock probe for
            // the update below.
            int ID = new TGlobalSetting("SYSTEM", "TIMECHECK", true, "I like cheese", "Used for getting the DB server time").ID;

            if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
            {
                // The timestamp comes from the server's GetDate(), and VersionNumber is
                // incremented with it, so version checks see this row as changed.
                Sql.Execute( string.Format("update [GlobalSetting] set [DateModified] = GetDate(), VersionNumber = VersionNumber + 1 where id = {0}", ID));
            }
            else if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.Access)
            {
                Sql.Execute( string.Format("update [GlobalSetting] set [DateModified] = Now(), VersionNumber = VersionNumber + 1 where id = {0}", ID));
            }

            // For database types other than SQL Server and Access, no update runs, so the value
            // read back is whatever DateModified the row already held.
            TGlobalSetting libSrv = new TGlobalSetting(ID, TBase.eReadOptions.Active);

            return libSrv.DateModified;
        }
        #endregion

        #region Method - ObjectFromTable
        /// <summary>
        /// Finds the type whose metadata DatabaseTable equals tableName and constructs it through
        /// its (int, eReadOptions) constructor. Returns null when no type matches.
        /// </summary>
        public static TBase ObjectFromTable(string tableName, int id, TBase.eReadOptions readOptions)
        {
            Type type = null;
            TBase retVal = null;

            // find this object in our library
            foreach (KeyValuePair<Type, TConst.ObjectDescription> Entry in TConst.ObjectMetadata)
            {
                // There is no break, so if several registered types share a table name, the last
                // one enumerated wins.
                if (Entry.Value.DatabaseTable == tableName) { type = Entry.Key; }
            }


            if (type != null)
            {
                try
                {
                    // Reflection wraps exceptions thrown inside the constructor in
                    // TargetInvocationException. Every such failure, not only a missing record, is
                    // therefore reported as RecordNotFoundException.
                    retVal = (TBase)Activator.CreateInstance(type, id, readOptions);
                }
                catch (TargetInvocationException)
                {
                    throw new RecordNotFoundException();
                }
                catch (RecordNotFoundException)
                {
                    throw new RecordNotFoundException();
                }
            }

            return retVal;
        }
        #endregion

        #region Method - GetForeignObject(foreignTable, int foreignID)

        /// <summary>
        /// Loads a company, contact or job from a foreign table name and ID, reading regardless of
        /// record status (Any_USE_WITH_CARE). Any other table name returns null.
        /// </summary>
        public static TBase GetForeignObject(string foreignTable, int foreignID)
        {
            TBase retVal = null;

            if (foreignTable == TCompany.DatabaseTableName) { retVal = new TCompany(foreignID, TBase.eReadOptions.Any_USE_WITH_CARE); }
            else if (foreignTable == TContact.DatabaseTableName) { retVal = new TContact(foreignID, TBase.eReadOptions.Any_USE_WITH_CARE); }
            if (foreignTable == TJob.DatabaseTableName) { retVal = new TJob(foreignID, TBase.eReadOptions.Any_USE_WITH_CARE); }

            return retVal;
        }
        #endregion

        #region Method - GetContactFromUser
        /// <summary>
        /// Only a user whose ForeignTable is the contact table maps to a contact. A null user, any
        /// other link, or a missing contact record returns null.
        /// </summary>
        public static TContact GetContactFromUser(TUser user)
        {
            TContact contact = null;


            if (user != null)
            {
                if (user.ForeignTable == TContact.DatabaseTableName)
                {
                    try
                    {
                        contact = new TContact(user.ForeignID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    }
                    catch (RecordNotFoundException) { }
                }
            }

            return contact;
        }

        /// <summary>
        /// Returns 0 when the user has no linked contact, so callers must treat 0 as "none".
        /// </summary>
        public static int GetContactIDFromUser(TUser user)
        {
            TContact contact = GetContactFromUser(user);

            if (contact == null)
            {
                return 0;
            }
            else
            {
                return contact.ID;
            }
        }

        /// <summary>
        /// Reads the user with Archived read options. A missing user or a missing contact gives -1,
        /// unlike GetContactIDFromUser, which returns 0 for "none".
        /// </summary>
        public static int GetContactIDFromUserID(int userID)
        {
            try {
                TUser user = new TUser(userID, TBase.eReadOptions.Archived);
                if (user != null)
                {
                    TContact contact = GetContactFromUser(user);
                    if (contact != null)
                    {
                        return contact.ID;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }

            catch (RecordNotFoundException)
            {
                return -1;
            }
        }
        #endregion

        #region Method - BiggestTableInfo
        /// <summary>
        /// SQL Server only. Lists the first numberOfTables entries from DatabaseSizeInfo, which is
        /// already ordered largest first, one per line.
        /// </summary>
        public static string BiggestTableInfo(int numberOfTables, bool HTML)
        {
            if (TContext.Current.DbConfig.DatabaseType != eDatabaseType.SQLServer)
            {
                return "Table size only calculated in SQL Server";
            }

            string result = "";

            List<TableInfo> Tables = DatabaseSizeInfo();


            // Stops at whichever is smaller, the table count or numberOfTables. Each line looks
            // like "Audit 1,234.50 MB" followed by "<br/>" or a newline.
            for (int k = 0; k < Tables.Count && k < numberOfTables; k++)
            {
                result += string.Format("{0} {1} MB", Tables[k].Table, Tables[k].TotalMBytes.ToString("#,##0.00"));
                if (HTML)
                {
                    result += "<br/>";
                }
                else
                {
                    result += Environment.NewLine;
                }
            }

            return result;
        }
        #endregion

        #region Method - BiggestDocumentsInfo
        /// <summary>
        /// Describes the largest embedded documents, one line each, with optional IDs and status
        /// flags. Returns a fixed message when nothing was written.
        /// </summary>
        public static string BiggestDocumentsInfo(int numberToShow, bool displayIDs, bool HTML)
        {
            string result = "";
            // The list is then sorted ascending by EmbeddedFileSize and reversed, so index 0 holds
            // the largest document.
            List<TDocument> list = TDocument.GetListOfBiggest();

            // sort
            list = (from TDocument o in list orderby o.EmbeddedFileSize select o).Reverse().ToList();

            for (int k = 0; k < list.Count && k < numberToShow; k++)
            {
                if (displayIDs)
                {
                    result += string.Format("ID {0}: ", list[k].ID);
                }

                // Example line: Job "J1001" has a 5.2 MB document called spec.pdf. When no foreign
                // object loads, "unknown object" is written instead of the name and type.
                result += string.Format("{0} {1} has a {2} MB document called {3}",
                    (list[k].ForeignObject != null ? list[k].ForeignObject._objectFriendlyName : "unknown"),
                    (list[k].ForeignObject != null ? $"\"{list[k].ForeignObject.ToString()}\"" : "object"),
                    (list[k].EmbeddedFileSize / 1024 / 1024).ToString("#,##0.0"),
                    list[k].Filename);

                // With no loaded owner, the raw ForeignTable and ForeignID are appended so the
                // document can still be traced.
                if (list[k].ForeignObject == null)
                {
                    result += string.Format(" - ForeignTable: {0}, ForeignID: {1}", list[k].ForeignTable, list[k].ForeignID);
                }

                if (list[k].IsDraft)
                {
                    result += " DRAFT";
                }
                if (list[k].Deleted)
                {
                    result += " DELETED";
                }
                if (list[k].Archived)
                {
                    result += " ARCHIVED";
                }

                if (HTML)
                {
                    result += "<br/>";
                }
                else
                {
                    result += Environment.NewLine;
                }
            }

            // The result is empty when the list is empty or numberToShow is zero or less; both
            // cases produce this message.
            if (result == "")
            {
                result = "There are no embedded documents";
            }

            return result;
        }
        #endregion

        #region Class - TableInfo
        /// <summary>
        /// One row of sp_spaceused output. Sizes are kept as the raw "reserved" text and parsed
        /// every time TotalKBytes or TotalMBytes is read.
        /// </summary>
        public class TableInfo
        {
            /// <summary>
            /// Table name as passed to sp_spaceused.
            /// </summary>
            public string Table;
            public double Rows;
            /// <summary>
            /// Raw reserved size text, such as "2048 KB", or "0" for a table reported missing.
            /// </summary>
            public string sTotalBytes;

            private double _TotalKBytes;

            public double TotalMBytes { get { return this.TotalKBytes / (double)1024; } }
            public double TotalKBytes
            {
                get
                {
                    // reset
                    this._TotalKBytes = 0;

                    // The backing field is reset first, so a value from an earlier read never
                    // leaks into a string that matches neither suffix.
                    if (this.sTotalBytes.Contains(" KB"))
                    {
                        this._TotalKBytes = Convert.ToDouble(sTotalBytes.Replace(" KB", ""));
                    }
                    else if (this.sTotalBytes.Contains(" MB"))
                    {
                        this._TotalKBytes = Convert.ToDouble(sTotalBytes.Replace(" MB", ""));
                        this._TotalKBytes *= (double)1024;
                    }

                    return this._TotalKBytes;
                }
            }
        }
        #endregion

        #region Method - DatabaseSizeInfo
        /// <summary>
        /// SQL Server only. Runs sp_spaceused once per table, collects rows and reserved size, and
        /// returns the entries sorted largest first by TotalMBytes. Other database types get an
        /// empty list.
        /// </summary>
        public static List<TableInfo> DatabaseSizeInfo()
        {
            List<TableInfo> retVal = new List<TableInfo>();

            if (TContext.Current.DbConfig.DatabaseType != eDatabaseType.SQLServer)
            {
                return retVal;
            }

            // The false argument is passed straight to GetListOfTables; each returned name is
            // queried separately below.
            string[] Tables = Sql.GetListOfTables(false);
            string SQL;

            // ExecuteSQLGetDR fills conn through ref, and conn is closed after each table's
            // reader, so it is reused across iterations.
            DbConnection conn = null;

            foreach (string id in Tables)
            {
                // Quotes in the table name are doubled so it stays inside the procedure's string
                // argument.
                SQL = "EXEC sp_spaceused '" + id.Replace("'", "''") + "'";

                try
                {
                    DbDataReader dr = Sql.ExecuteSQLGetDR(ref conn, SQL);
                    try
                    {
                        // read the data
                        while (dr.Read())
                        {
                            retVal.Add(new TableInfo());
                            retVal[retVal.Count - 1].Table = id;
                            retVal[retVal.Count - 1].Rows = Convert.ToDouble(dr["rows"]);
                            retVal[retVal.Count - 1].sTotalBytes = dr["reserved"].ToString();
                        }
                    }
                    finally
                    {
                        dr.Close();
                        conn.Close();
                    }
                }
                catch (System.Data.SqlClient.SqlException x)
                {
                    // 15009 is the only SQL error tolerated: that table gets a zero-size entry and
                    // the loop continues. Any other SqlException is rethrown and aborts the whole
                    // listing.
                    if (x.Number == 15009)
                    {
                        // table does not exist!
                        retVal.Add(new TableInfo() { Table = id, Rows = 0, sTotalBytes = "0" });
                    }
                    else
                    {
                        throw x;
                    }
                }
            }


            // sort
            retVal = (from TableInfo o in retVal orderby o.TotalMBytes select o).Reverse().ToList();


            return retVal;
        }
        #endregion

        /// <summary>
        /// Compares this assembly's four-part version string with the maximum CoreVersion stored in
        /// Audit. A null maximum, as with no rows, counts as current.
        /// </summary>
        public static bool AmIRunningMostRecentCore
        {
            get
            {
                bool AmICurrent = true;
                string MostRecent = LastestCoreVersionInDatabase;
                if (MostRecent != null)
                {
                    AmICurrent = (MostRecent == CoreVersion);
                }
                return AmICurrent;
            }
        }

        public static string LastestCoreVersionInDatabase
        {
            get
            {
                return Garrora.Data.Sql.ExecuteSQLGetFirstValueS("select max(CoreVersion) from Audit");
            }
        }

        public static string CoreVersion
        {
            // want revision too - not just Major/Minor/Build
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        #region Method - DebugGetter
        /// <summary>
        /// Writes one standard debug line saying whether propertyName for record id came from cache
        /// or from the database.
        /// </summary>
        public static void DebugGetter(bool cached, int id, string propertyName)
        {
            // prints out whether the value was cached or read from the db
            if (cached)
            {
                TDebug.Write(eDebugType.Standard, propertyName + " is cached [ID: " + id + "]");
            }
            else
            {
                TDebug.Write(eDebugType.Standard, propertyName + " is reading from database [ID: " + id + "]");
            }
        }
        #endregion

        #region Method - DebuSQLEnd
        /// <summary>
        /// Pairs with DebugSQL: pass the DateTime it returned as start. In Light mode only
        /// statements at or over ThresholdForLoggingSlowSQLms are logged, as SLOW SQL. In every
        /// other mode each end is logged with its duration.
        /// </summary>
        public static void DebugSQLEnd(string SQL, string methodName, DateTime start)
        {
            TimeSpan diff = DateTime.Now.Subtract(start);
            // Example: start 250 ms ago with a 200 ms threshold in Light mode logs "SLOW SQL:
            // (250.0000ms): ...". At 150 ms nothing is written.
            double td = diff.TotalMilliseconds;

            // check the threshold

            if (TDbConfig.Debug.DebugLevel == eDebugType.Light && td >= TDbConfig.Debug.ThresholdForLoggingSlowSQLms)
            {
                TDebug.Write(eDebugType.Full, $"SLOW SQL: ({td.ToString("0.0000")}ms): {SQL}", "", methodName, 0);
            }

            // log all
            if (TDbConfig.Debug.DebugLevel != eDebugType.Light)
            {
                TDebug.Write(eDebugType.Full, $"END ({td.ToString("0.0000")}ms): {SQL}", "", methodName, 0);
            }
        }
        #endregion
        #region Method - DebugSQL
        public static DateTime DebugSQL(string SQL, string methodName)
        {
            return DebugSQL(SQL, methodName, TraceEventType.Information);
        }

        /// <summary>
        /// In Super mode, SELECT statements are skipped entirely, and Light mode writes nothing
        /// here. Either way, the current time is returned as the start mark for DebugSQLEnd.
        /// </summary>
        public static DateTime DebugSQL(string SQL, string methodName, TraceEventType traceLevel)
        {
            // general exclusion 
            if (SQL.ToLower().StartsWith("select") && TDbConfig.Debug.DebugLevel == eDebugType.Super)
            {
                return DateTime.Now;
            }

            // Do not log if we are using Light(SuperQuiet) debugging
            if (TDbConfig.Debug.DebugLevel != eDebugType.Light)
            {
                TDebug.Write(eDebugType.Sql, SQL, "", methodName, 0);
            }

            return DateTime.Now;
        }
        #endregion


        #region Method - IsTextHTML
        /// <summary>
        /// Null gives false. The second condition accepts any text holding both angle brackets, so
        /// "x &lt; 3 and y &gt; 2" counts as HTML.
        /// </summary>
        public static bool IsTextHTML(string text)
        {
            if (text != null)
            {
                return (text.ToLower().Contains("<body>") || (text.Contains("<") && text.Contains(">")) || text.ToLower().Contains("<!DOCTYPE"));
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Method - GetStringInBetween2Strings
        /// <summary>
        /// Returns the text between "&lt;body" and "&lt;/body&gt;". The result therefore starts
        /// with the rest of the opening tag: "&lt;body&gt;Hi&lt;/body&gt;" gives "&gt;Hi".
        /// </summary>
        public static string GetSnippetInsteadOfAnEntireHtmlPage(string fullHTML)
        {

            int start = "<body".Length;
            // Trace for "<body>Hi</body>": IndexOf is 0, plus 5 gives i = 5. j is 8, so
            // Substring(5, 3) returns ">Hi".
            int i = fullHTML.IndexOf("<body") + start;

            int j = fullHTML.IndexOf("</body>");


            // Both markers must be present with "</body>" after "<body"; otherwise the length j -
            // i is negative and Substring throws.
            return fullHTML.Substring(i, j - i);
        }
        #endregion

        #region methods - GetFirstOfMonth, GetLastOfMonth
        /// <summary>
        /// month must be 1 to 12 and year a valid DateTime year; otherwise the DateTime constructor
        /// throws.
        /// </summary>
        public static DateTime GetFirstOfMonth(int month, int year)
        {
            return new DateTime(year, month, 1);
        }

        /// <summary>
        /// Steps forward one month and back one day. For February of a leap year, the first of
        /// March minus a day gives the 29th.
        /// </summary>
        public static DateTime GetLastOfMonth(int month, int year)
        {
            DateTime firstDay = GetFirstOfMonth(month, year);

            // now add 1 month and day back
            firstDay = firstDay.AddMonths(1);
            firstDay = firstDay.AddDays(-1);

            return firstDay;
        }

        public static DateTime GetFirstOfMonth()
        {
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        }

        /// <summary>
        /// Same calculation as GetLastOfMonth, applied to the current month from DateTime.Now.
        /// </summary>
        public static DateTime GetLastDayOfMonth()
        {
            DateTime firstDay = GetFirstOfMonth();

            // now add 1 month and day back
            firstDay = firstDay.AddMonths(1);
            firstDay = firstDay.AddDays(-1);

            return firstDay;
        }
        #endregion

        #region Method - LockMessage
        public static void LockMessage(TBase o, TLockErrorArgs e)
        {
            LockMessage(o, e, true);
        }

        /// <summary>
        /// Looks up ModifiedUserID on the row and returns that user's DisplayName. Returns a
        /// placeholder when the value is null or the user record is missing. table must be a plain
        /// table name because it is placed directly into the statement text.
        /// </summary>
        public static string GetModifiedUser(string table, int ID)
        {
            // The ID is an int, so its concatenation cannot add extra SQL; the table name is used
            // exactly as given.
            int? userID = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("SELECT [ModifiedUserID] FROM " + table + " WHERE [ID] = " + ID));
            if (userID.HasValue)
            {
                try
                {
                    TUser user = new TUser(userID.Value, TBase.eReadOptions.Any_USE_WITH_CARE);
                    return user.DisplayName;
                }
                catch (RecordNotFoundException)
                {
                    return "<unknown user " + userID.Value + ">";
                }
            }
            else
            {
                return "<unknown user>";
            }
        }

        /// <summary>
        /// Returns the row's DateModified as day/month/year with a 24-hour time. A
        /// NullReferenceException during the lookup gives a placeholder; other exceptions
        /// propagate.
        /// </summary>
        public static string GetModifiedDate(string table, int ID)
        {
            string az = "SELECT [DateModified] FROM " + table + " WHERE [ID] = " + ID;

            try
            {
                DateTime dt = Garrora.Data.Sql.ExecuteSQLGetFirstValueDateTime(Garrora.Data.Sql.Format(az));
                return dt.ToString("dd/MM/yyyy HH:mm:ss");

            }
            catch (NullReferenceException)
            {
                return "<unknown date/time>";
            }

        }

        // takes a lock exception and asks user nicely if they want to take the lock
        public static void LockMessage(TBase o, TLockErrorArgs e, bool interactive)
        {
            // Turns a lock failure into prompts or notices for the user and reports the outcome in
            // e.Cancel. The flag starts false, so only branches that set it true stop the caller.
            e.Cancel = false;
            string message = "";

            // Dispatches on the lock error type; the Data1, Data2 and Data3 fields of the
            // exception are read differently per case.
            switch (e.Exception.ErrorNumber)
            {
                // Data1 is read as the ID of the user holding the lock and Data2 as the ID of the
                // lock record.
                case eLockExceptionType.CurrentlyLocked:
                    // check who has this lock
                    string whoName = "Unknown";
                    try
                    {
                        // A missing holder record leaves the name "Unknown" instead of aborting
                        // the prompt.
                        TUser User = new TUser(e.Exception.Data1, TBase.eReadOptions.AnyButDraft);
                        whoName = User.ToString();
                    }
                    catch (RecordNotFoundException) { }

                    TLock lck = new TLock(e.Exception.Data2, TBase.eReadOptions.Active);
                    // Age of the lock. A lock added 150 seconds ago gives FriendlyTimePeriod(150),
                    // which is "2 minutes".
                    TimeSpan ts = DateTime.Now.Subtract(lck.DateAdded);
                    double sec = ts.TotalSeconds;

                    if (interactive)
                    {

                        message = string.Format("This item was locked by user \"{0}\" {1} ago.\n\nDo you want to take the lock away from them?\n\nIMPORTANT : If you choose to continue user {0} will lose their work.", whoName, FriendlyTimePeriod((int)sec));

                        // The default button is No (Button2), so pressing Enter keeps the other
                        // user's lock and cancels.
                        if (MessageBox.Show(message, "LOCK", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                        {
                            // After Unlock(true), o is reloaded only when the database
                            // VersionNumber differs, so its loaded state is kept when nothing
                            // changed. The steal audit below is written whenever Yes was chosen,
                            // even if relocking fails.
                            o.Unlock(true);

                            // reload if and only if the object as changed...
                            try
                            {
                                if (TBase.GetVersionNumber(o.ID, o._databaseTableName) != o.VersionNumber)
                                {
                                    o.Reload();
                                }

                                // then lock 
                                e.Cancel = !o.Lock();
                            }
                            catch (RecordNotFoundException)
                            {
                                // The record vanished during the takeover, so the caller must not
                                // continue.
                                e.Cancel = true;
                            }

                            // steal is now audited
                            Data.TAudit.RemoteWrite(TConst.eRemoteAuditType.Information, "A lock was stolen");
                        }
                        else
                        {
                            e.Cancel = true;
                        }
                    }
                    else
                    {
                        // non-interactive - not feasible to asked user what they want to do - so default to cancel
                        if (o.ThinkIHaveTheLock)
                        {
                            // ThinkIHaveTheLock separates a user whose lock was taken, told their
                            // changes are lost, from one who never held it.
                            message = string.Format("Your lock on this item was taken by user \"{0}\" {1} ago.\n\nUnfortunately your changes will be lost.", whoName, FriendlyTimePeriod((int)sec));
                            MessageBox.Show(message, "LOCK", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                        }
                        else
                        {
                            message = string.Format("This item is locked by user \"{0}\" {1} ago.", whoName, FriendlyTimePeriod((int)sec));
                            MessageBox.Show(message, "LOCK", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                        }

                        e.Cancel = true;
                    }
                    break;

                // Data3 is read as the ID of the user who changed the data.
                case eLockExceptionType.DataChangedSinceLocked:
                    string modifiedBy;

                    try
                    {
                        TUser User = new TUser(e.Exception.Data3, TBase.eReadOptions.Any_USE_WITH_CARE);
                        modifiedBy = User.UserName;
                    }
                    catch (RecordNotFoundException)
                    {
                        modifiedBy = "<unknown user>";
                    }

                    if (interactive)
                    {
                        // are *I* causing this ? 
                        if (o.ThinkIHaveTheLock)
                        {
                            // Reload below discards local state, and e.Cancel is left false in
                            // this branch.
                            message = string.Format("Your lock on this item was taken by User \"{0}\" and your changes will be lost.\n\nClick OK to reload.", modifiedBy);

                            MessageBox.Show(message, "LOCK", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                            o.Reload();
                        }
                        else
                        {
                            // this is really just a race condition ?!  how has this occurred?  someone else isn't holding a lock - just changed the data
                            try
                            {
                                // Reloads first, then reports the record as deleted or archived,
                                // or as updated with the latest version now loaded.
                                o.Reload();

                                if (o.ArchivedOrDeleted)
                                {
                                    string modUser = GetModifiedUser(o._databaseTableName, o.ID);
                                    string modDate = GetModifiedDate(o._databaseTableName, o.ID);
                                    message = "Unable to edit this " + o._objectFriendlyName + ".  It was deleted by user '" + modUser + "' at " + modDate;

                                    MessageBox.Show(message, "LOCK", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                else
                                {
                                    // updated
                                    message = "The data for this " + o._objectFriendlyName + " was out of date, the latest version has been loaded.";
                                    MessageBox.Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                            catch (RecordNotFoundException)
                            {
                                MessageBox.Show("This record has been deleted elsewhere in the system.", "Record Deleted", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                    else
                    {
                        // non-interactive - not feasible to asked user what they want to do - so default to cancel
                        string lastM = GetModifiedDate(o._databaseTableName, o.ID);

                        if (lastM == "")
                        {
                            message = string.Format("Since you started work on this item user \"{0}\" took your lock.\n\nUnfortunately your changes will be lost.", modifiedBy);
                        }
                        else
                        {
                            message = string.Format("Since you started work on this item user \"{0}\" took your lock (at " + lastM + ").\n\nUnfortunately your changes will be lost.", modifiedBy);
                        }

                        // Non-interactive path: the message includes the last modified time from
                        // GetModifiedDate when it is non-empty, and the operation is cancelled.
                        MessageBox.Show(message, "LOCK", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                        e.Cancel = true;
                    }
                    break;

                // Nothing to lock, so editing is refused outright.
                case eLockExceptionType.RecordNotExists:
                    MessageBox.Show("This " + o._objectFriendlyName + " does not exist in the database!  It will not be possible to edit it.", "Record not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    break;

                case eLockExceptionType.RecordDeleted:
                    // The user and time shown come from the deleted row's ModifiedUserID and
                    // DateModified columns.
                    string LastModifiedDate = GetModifiedDate(o._databaseTableName, o.ID);
                    string LastModifiedUser = GetModifiedUser(o._databaseTableName, o.ID);
                    MessageBox.Show("This " + o._objectFriendlyName + " has been deleted by user '" + LastModifiedUser + "' at " + LastModifiedDate + " and cannot be edited.", "Record has been deleted", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    break;

                default:
                    if (interactive)
                    {
                        message = "An unknown lock error occurred.\n\nDo you want the lock?";
                        // Any answer other than Yes cancels; Yes leaves e.Cancel false.
                        if (MessageBox.Show(message, "LOCK", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                        {
                            e.Cancel = true;
                        }

                    }
                    else
                    {
                        // non-interactive - not feasible to asked user what they want to do - so default to cancel
                        message = "An unknown lock error occurred.";
                        MessageBox.Show(message, "LOCK", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts seconds to rough text. The thresholds are 10, 30 and 60 seconds, then whole
        /// minutes below 60, whole hours below 24, then days.
        /// </summary>
        public static string FriendlyTimePeriod(double seconds)
        {
            string TimePeriod = "";
            // Integer division on the truncated seconds. For example, 3,700 gives mins 61, hours 1
            // and days 0, so the result is "1 hour". 7,199 also gives "1 hour".
            int mins = (int)seconds / 60;
            int hours = (int)seconds / 60 / 60;
            int days = (int)seconds / 60 / 60 / 24;
            // Zero and negative values land here, as "a couple of seconds".
            if (seconds <= 10)
            {
                TimePeriod = "a couple of seconds";
            }
            else if (seconds <= 30)
            {
                TimePeriod = "a few seconds";
            }
            else if (seconds <= 60)
            {
                TimePeriod = "less than a minute";
            }
            else if (mins == 1)
            {
                TimePeriod = string.Format("1 minute");

            }
            else if (mins < 60)
            {
                TimePeriod = string.Format("{0} minutes", mins);

            }
            else if (hours == 1)
            {
                TimePeriod = string.Format("1 hour");
            }
            else if (hours < 24)
            {
                TimePeriod = string.Format("{0} hours", hours);

            }
            else if (days == 1)
            {
                TimePeriod = string.Format("1 day");
            }
            else
            {
                TimePeriod = string.Format("{0} days", days);
            }

            return TimePeriod;
        }

        #endregion

        #region Method - ListRemoveItems
        /// <summary>
        /// Removes from fullList every entry whose ID equals the ID of any item in subtractList,
        /// including repeated IDs. The work is proportional to the product of the two list lengths.
        /// </summary>
        public static void ListRemoveItems<T>(List<T> fullList, List<T> subtractList) where T : TBase
        {
            foreach (T loser in subtractList)
            {
                // RemoveAll scans the whole list for each item removed, so duplicate IDs in
                // fullList all go.
                fullList.RemoveAll(o => o.ID == loser.ID);
            }
        }
        #endregion
        #region Method - ListAddUnique
        /// <summary>
        /// Appends items whose ID is not already present. mainList grows during the loop, so
        /// duplicates within additionalItems are added once. A null list on either side does
        /// nothing.
        /// </summary>
        public static void ListAddUnique<T>(List<T> mainList, List<T> additionalItems) where T : TBase
        {
            if (mainList != null && additionalItems != null)
            {
                // Each item is checked against the list as it stands at that moment, including
                // items added earlier in this loop.
                foreach (T item in additionalItems)
                {
                    // look for the record in the main list
                    if (mainList.Where(o => o.ID == item.ID).Count() <= 0)
                    {
                        // not found in the looup - add it
                        mainList.Add(item);
                    }
                }
            }
        }
        #endregion

        #region Method - ResizeArray
        /// <summary>
        /// Array.Copy flattens both arrays in row-major order. Elements keep their cells only when
        /// cols equals the original column count; copying a 2x2 into a 2x3 puts [1,0] at [0,2].
        /// </summary>
        [Obsolete("please don't use")]
        public static void ResizeArray2(ref string[,] original, int rows, int cols)
        {
            string[,] newArray = new string[rows, cols];
            // newArray needs at least original.Length elements, that is rows times cols, or the
            // copy throws.
            Array.Copy(original, newArray, original.Length);
            original = newArray;
        }

        /// <summary>
        /// Creates a one-dimensional array of the same element type at newSize and copies the
        /// leading elements. Shrinking drops trailing items, and growing leaves element defaults
        /// such as null or 0. oldArray must be one-dimensional.
        /// </summary>
        public static Array ResizeArray(Array oldArray, int newSize)
        {
            // This function resizes an array by reinitializing it and copying its contents

            // Get the current size of the old array
            int oldSize = oldArray.Length;

            // Get the type of the array used
            Type elemType = oldArray.GetType().GetElementType();

            // Create the new array using the desired size and type
            Array newArray = Array.CreateInstance(elemType, newSize);

            // Determine the smaller of the two lengths
            int Size = Math.Min(oldSize, newSize);

            // Copy the contents of the array to the new array
            if (Size > 0) {
                Array.Copy(oldArray, newArray, Size);
            }

            return newArray;
        }
        #endregion

        #region Method - CaseInsensitiveReplace
        /// <summary>
        /// Replaces every occurrence of oldString, ignoring case under invariant-culture rules.
        /// Searching resumes after the inserted text, so a replacement containing oldString does
        /// not loop.
        /// </summary>
        public static string CaseInsensitiveReplace(string s, string oldString, string newString)
        {
            // An empty oldString would match at every position forever, so it returns the input
            // unchanged.
            if (oldString.Length == 0)
            {
                return s;
            }

            int pos = 0;
            while (pos > -1)
            {
                // Example: replacing "ab" with "xAB" in "AbAb". A match at 0 gives "xABAb" and pos
                // 3; a match at 3 gives "xABxAB" and pos 6; then no match ends the loop.
                pos = s.IndexOf(oldString, pos, StringComparison.InvariantCultureIgnoreCase);
                if (pos > -1)
                {
                    // pos moves past the inserted text, not the removed text, so text that
                    // newString introduces is never rescanned.
                    s = s.Remove(pos, oldString.Length).Insert(pos, newString);
                    pos += newString.Length;
                }
            }
            return s;
        }
        #endregion

        #region GetSqlServers()
        /// <summary>
        /// A SQL Server instance found on the network. Ordering, as used by GetSqlServers, compares
        /// the ToString() text.
        /// </summary>
        public class TServerInfo : IComparable
        {
            public string ServerName { get; set; }
            public string InstanceName { get; set; }
            public string IsClustered { get; set; }
            public string Version { get; set; }

            /// <summary>
            /// "server" or "server\instance"; a null or empty InstanceName adds nothing.
            /// </summary>
            public string DisplayName
            {
                get
                {
                    string retVal = ServerName;

                    if (!string.IsNullOrEmpty(InstanceName))
                    {
                        retVal += "\\" + InstanceName;
                    }

                    return retVal;
                }
            }

            /// <summary>
            /// Same text as DisplayName, but a null InstanceName is absorbed by the catch instead
            /// of being checked first.
            /// </summary>
            public string WithoutVersion() // we avoid having this in ToString
            {
                string retVal = ServerName;

                try
                {
                    if (InstanceName.Length > 0)
                    {
                        retVal += @"\" + InstanceName;
                    }
                }
                catch { }

                return retVal;
            }

            /// <summary>
            /// Format "server\instance (version)". Each part is skipped when null (via catch) or
            /// empty.
            /// </summary>
            public override string ToString()
            {
                string retVal = ServerName;

                try
                {
                    if (InstanceName.Length > 0)
                    {
                        retVal += @"\" + InstanceName;
                    }
                }
                catch { }

                try
                {
                    if (Version.Length > 0)
                    {
                        retVal += " (" + Version + ")";
                    }
                }
                catch { }

                return retVal;
            }

            #region IComparable Members

            /// <summary>
            /// Culture-sensitive string comparison of the two ToString() texts; obj must not be
            /// null.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.ToString().CompareTo(obj.ToString());
            }

            #endregion
        }
        /// <summary>
        /// Lists SQL Server instances reported by SqlDataSourceEnumerator, sorted by display text.
        /// Each optional column is read in its own try, so a missing or non-string column leaves
        /// only that property null.
        /// </summary>
        public static List<TServerInfo> GetSqlServers()
        {
            List<TServerInfo> retVal = new List<TServerInfo>();

            System.Data.DataTable servers = System.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();
            foreach (System.Data.DataRow server in servers.Rows)
            {
                TServerInfo si = new TServerInfo();
                // ServerName has no try, so a missing ServerName column stops the whole
                // enumeration.
                si.ServerName = (server["ServerName"] == DBNull.Value) ? "" : (string)server["ServerName"];

                try
                {
                    // DBNull becomes an empty string here. A failed read leaves InstanceName null,
                    // which DisplayName also treats as absent.
                    si.InstanceName = (server["InstanceName"] == DBNull.Value) ? "" : (string)server["InstanceName"];
                }
                catch { }

                try
                {
                    si.IsClustered = (server["IsClustered"] == DBNull.Value) ? "" : (string)server["IsClustered"];
                }
                catch { }

                // do not have version in SQL 2000 :D
                try
                {
                    si.Version = (server["Version"] == DBNull.Value) ? "" : (string)server["Version"];
                }
                catch { }

                retVal.Add(si);
            }
            // List.Sort uses TServerInfo.CompareTo, so servers are ordered by "server\instance
            // (version)" text.
            retVal.Sort();
            return retVal;
        }
        #endregion

        #region GetHTTPHeader
        /// <summary>
        /// Returns the value of request header key from the current ASP.NET request, matching names
        /// case-insensitively. Outside a request, or on any error, it returns "".
        /// </summary>
        public static string GetHTTPHeader(string key)
        {
            string retVal = "";

            if (System.Web.HttpContext.Current != null)
            {
                try
                {
                    foreach (string foundKey in System.Web.HttpContext.Current.Request.Headers.AllKeys)
                    {
                        // The match only confirms the header exists; the value is then read with
                        // the caller's key through the indexer.
                        if (foundKey.ToLower() == key.ToLower())
                        {
                            retVal = System.Web.HttpContext.Current.Request.Headers[key];
                        }
                    }
                }
                catch { }
            }

            return retVal;
        }
        #endregion
        #region isREST
        /// <summary>
        /// The header value is lowercased, so "True" and "TRUE" count. A missing header gives ""
        /// and therefore false.
        /// </summary>
        public static bool isREST()
        {
            return GetHTTPHeader(TConst.REST.Header_IsREST).ToLower() == "true";
        }
        #endregion
        #region Method - isWeb
        /// <summary>
        /// True only inside an ASP.NET request that also has a session, so requests without session
        /// state report false.
        /// </summary>
        public static bool isWeb()
        {
            bool retVal = false;

            if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Session != null)
            {
                retVal = true;
            }

            return retVal;
        }
        #endregion
        #region Method - isServer
        /// <summary>
        /// Reads the major application flavour from the current context; this throws if
        /// TContext.Current is null.
        /// </summary>
        public static bool isServer()
        {
            return (TContext.Current.ApplicationFlavour.Major == eMajorFlavour.Server);
        }
        #endregion

        #region ChangeBase
        /// <summary>
        /// Same as the three-argument overload with no zero padding.
        /// </summary>
        public static string ConvertToBase(uint i, uint thisBase)
        {
            return ConvertToBase(i, thisBase, 0);
        }
        /// <summary>
        /// Writes i in base 2 to 36 using digits 0-9 then A-Z, left-padding with zeros to length.
        /// Example: 255 in base 16 gives remainders 15, 15, so "FF"; with length 4 it gives "00FF".
        /// </summary>
        public static string ConvertToBase(uint i, uint thisBase, int length)
        {
            // maximum base is 36 (0-9, A-Z)
            // why do this ?  because it makes strings shorter - will have to use this for generating concurrency keys
            if (thisBase > 36) { thisBase = 36; }
            // Out-of-range bases are clamped, so base 1 behaves as 2 and base 40 as 36.
            if (thisBase < 2) { thisBase = 2; }


            StringBuilder sb = new StringBuilder();

            // Zero would skip the loop below, so it is written explicitly as "0".
            if (i == 0)
            {
                sb.Insert(0, "0");
            }

            else
            {
                while (i > 0)
                {
                    uint remainder = (i % thisBase);
                    i = (i / thisBase);

                    if (remainder < 10)
                    {
                        // Code 48 is '0' and code 65 is 'A', so remainder 7 gives '7' and
                        // remainder 11 gives 'B'.
                        sb.Insert(0, (char)(remainder + 48));
                    }
                    else
                    {
                        // 10 = A (65)
                        // 11 = B (66)
                        // 12 = C (67)
                        // etc
                        sb.Insert(0, (char)((remainder - 10) + 65));
                    }
                }
            }


            // Padding applies only when the digits are shorter than length; longer results are
            // never truncated.
            for (int j = sb.Length; j < length; j++)
            {
                sb.Insert(0, "0");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Maps '0'-'9' to 0 to 9 and 'A'-'Z' to 10 to 35. Lowercase letters are not handled here
        /// because ConvertFromBase uppercases first, and any other character counts as 0.
        /// </summary>
        private static int BaseAlphaToNumeric(char c)
        {
            int d = 0;

            // numeric 0-9
            if ((c >= '0') && (c <= '9')) { d = c - '0'; }

            // alpha A-Z (in theory only upper case needed anyway)
            else if ((c >= 'A') && (c <= 'Z')) { d = (c - 'A') + 10; }

            else
            {
                // other chars  {} ()  etc

                d = 0;
            }

            return d;
        }

        /// <summary>
        /// Inverse of ConvertToBase, with the same base clamping. Example: "ff" in base 16 becomes
        /// "FF", then 15 times 1 plus 15 times 16 gives 255.
        /// </summary>
        public static uint ConvertFromBase(string val, uint thisBase)
        {
            if (thisBase > 36) { thisBase = 36; }
            if (thisBase < 2) { thisBase = 2; }


            uint retVal = 0;
            uint working = 0;


            // Uppercasing lets lowercase digits map through BaseAlphaToNumeric.
            char[] str = val.ToUpper().ToCharArray();


            int length = str.Length - 1;

            for (int j = 0; j < str.Length; j++)
            {
                // j counts positions from the right, so the weight is base to the power j: 1, 16,
                // 256 and so on for base 16.
                double powfront = Math.Pow((long)thisBase, j);



                // Digits are not checked against the base, so "G" in base 16 still contributes 16
                // times its weight.
                int convertOneDigit = BaseAlphaToNumeric(str[length - j]);



                // The power is a double, so each term is computed in floating point before being
                // cast back to uint and summed.
                working = (uint)(powfront * convertOneDigit);
                retVal += working;
            }

            return retVal;
        }


        #endregion
        #region ConvertBetweenExchangeRates
        public static decimal ConvertBetweenExchangeRates(decimal fromValue, int fromCurrencyID, decimal fromExchangeRate, int toCurrencyID, decimal toExchangeRate)
        {

            return ConvertBetweenExchangeRates(fromValue, fromCurrencyID, fromExchangeRate, toCurrencyID, toExchangeRate, 2);
        }
        /// <summary>
        /// Divides by the source rate, then multiplies by the target rate, and rounds to
        /// decimalPlaces. Example: 100 at rate 1.25 gives 80, times 0.9 gives 72.00. The same
        /// currency ID returns fromValue unrounded.
        /// </summary>
        public static decimal ConvertBetweenExchangeRates(decimal fromValue, int fromCurrencyID, decimal fromExchangeRate, int toCurrencyID, decimal toExchangeRate, int decimalPlaces)
        {
            if (fromCurrencyID == toCurrencyID)
            {
                return fromValue;
            }


            decimal intermediateValue;
            decimal destinationValue;

            // A zero rate skips its step, which is the same as a rate of 1, so there is never a
            // division by zero.
            if (fromExchangeRate == decimal.Zero)
            {
                intermediateValue = fromValue;
            }
            else
            {
                intermediateValue = fromValue / fromExchangeRate;
            }


            if (toExchangeRate == decimal.Zero)
            {
                destinationValue = intermediateValue;
            }
            else
            {
                destinationValue = intermediateValue * toExchangeRate;
            }

            return Garrora.Utilities.Rounding.Round(destinationValue, decimalPlaces);
        }

        /// <summary>
        /// Same conversion using each currency's stored ExchangeRate. A zero rate is replaced by 1,
        /// the result is always rounded to 2 places, and the same ID returns value unrounded.
        /// </summary>
        public static decimal ConvertBetweenCurrencies(decimal value, TCurrency fromCurrency, TCurrency toCurrency)
        {
            if (fromCurrency.ID == toCurrency.ID)
            {
                return value;
            }


            decimal fromRate = fromCurrency.ExchangeRate;
            if (fromRate == decimal.Zero)
            {
                fromRate = decimal.One;
            }

            decimal toRate = toCurrency.ExchangeRate;
            if (toRate == decimal.Zero)
            {
                toRate = decimal.One;
            }
            return Garrora.Utilities.Rounding.Round(((value / fromRate) * toRate), 2);
        }

        /// <summary>
        /// Identical logic to the TCurrency overload, applied to XCurrency objects.
        /// </summary>
        public static decimal ConvertBetweenCurrencies(decimal value, Garrora.Data.X.XCurrency fromCurrency, Garrora.Data.X.XCurrency toCurrency)
        {
            if (fromCurrency.ID == toCurrency.ID)
            {
                return value;
            }


            decimal fromRate = fromCurrency.ExchangeRate;
            if (fromRate == decimal.Zero)
            {
                fromRate = decimal.One;
            }

            decimal toRate = toCurrency.ExchangeRate;
            if (toRate == decimal.Zero)
            {
                toRate = decimal.One;
            }

            return Garrora.Utilities.Rounding.Round(((value / fromRate) * toRate), 2);
        }

        #endregion

        #region HTML

        /// <summary>
        /// Delegates to the HTML parser, asking it to keep formatting in the plain-text result.
        /// </summary>
        public static string HTMLToPlain(string HTML)
        {
            return Garrora.HTMLParser.TParseFunctions.GetPlainText(HTML, Garrora.HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting);
        }
        #endregion
        #region RTF
        /// <summary>
        /// Converts RTF to HTML when the text contains "{\rtf" anywhere. Other text is returned
        /// unchanged and null becomes "". IsTextRTF, by contrast, requires the marker at the start.
        /// </summary>
        public static string RTFtoHTML(string RTFText)
        {
            string retVal = RTFText;

            if (RTFText != null )
            {
                // BASIC sanity test
                if (RTFText.Contains("{\\rtf"))
                {
                    // ok - convert...
                    Garrora.NRtfTree.GarroraRTFParser cHandler = new Garrora.NRtfTree.GarroraRTFParser();
                    // reader drives cHandler during Parse, and cHandler's HTMLDocument is read
                    // afterwards as the result.
                    Net.Sgoliver.NRtfTree.Core.RtfReader reader = new Net.Sgoliver.NRtfTree.Core.RtfReader(cHandler);

                    // Parse an RTF text file
                    reader.LoadRtfText(RTFText);
                    reader.Parse();

                    // and store the result
                    retVal = cHandler.HTMLDocument;
                }
            }

            // Guards against a null HTMLDocument as well as null input, so callers always get a
            // string.
            return retVal ?? "";
        }

        /// <summary>
        /// True only when the text starts with "{\rtf"; null or empty gives false.
        /// </summary>
        public static bool IsTextRTF(string examinText)
        {
            return !string.IsNullOrEmpty(examinText) && examinText.StartsWith("{\\rtf");
        }
        #endregion


        #region Method - SendGarrora4WarningMessage
        /// <summary>
        /// Sends an HTML-bodied warning with fixed sender and recipient, prefixing the subject and
        /// adding a fixed intro line before body. Exceptions from Send are not caught.
        /// </summary>
        public static void SendGarrora4WarningMessage(string subject, string body)
        {
            Garrora.Messaging.SMTP smtp = new Garrora.Messaging.SMTP(true);
            smtp.FromAddress = "warnings@vendor.example";
            smtp.ToAddress = "warnings@vendor.example";

            smtp.Subject = "Garrora 4 Warning: " + subject;
            smtp.Message = "This message is automatically generated by Garrora 4, or one of its tools<br/><br/>";
            smtp.Message += body;

            // The mail is sent with its three string arguments empty.
            smtp.Send(false, "", "", "");
        }
        #endregion

        #region RunAsAdmin
        /// <summary>
        /// Starts the file through the shell with the "runas" verb, which asks Windows to elevate
        /// it. Returns true once the process starts, without waiting for it. Any failure, such as a
        /// declined elevation prompt, returns false with the exception text in message.
        /// </summary>
        public static bool RunElevated(string fileName, string parameters, ref string message, bool hidden = false)
        {
            message = "Unknown error";
            bool retVal = false;

            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                // The runas verb is honoured only with UseShellExecute true, which is set below.
                processInfo.Verb = "runas";
                processInfo.FileName = fileName;
                processInfo.Arguments = parameters;

                processInfo.UseShellExecute = true;
                if (hidden)
                {
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                processInfo.CreateNoWindow = true;

                // Process.Start's return value is not kept, so the caller cannot track or wait on
                // the started process.
                Process.Start(processInfo);

                retVal = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            return retVal;

        }

        /// <summary>
        /// Starts the file directly, without the shell and without a console window. Returns false
        /// with the exception text in message on failure; the process is not waited for.
        /// </summary>
        public static bool RunNormal(string fileName, string parameters, ref string message)
        {
            message = "Unknown error";

            bool retVal = false;

            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.FileName = fileName;
                processInfo.Arguments = parameters;

                // With UseShellExecute false, fileName must be an executable that can be found,
                // not a document opened by association.
                processInfo.UseShellExecute = false;
                processInfo.CreateNoWindow = true;

                Process.Start(processInfo);
                retVal = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            return retVal;

        }
        #endregion

        #region IsFileLocked
        /// <summary>
        /// Tries to open the file for exclusive read/write. Success means not locked. Any
        /// IOException, including a missing file, counts as locked. A path that FileInfo rejects
        /// gives false, and other exceptions such as access denied propagate.
        /// </summary>
        public static bool IsFileLocked(string file)
        {
            bool retVal = true ;

            FileInfo fileInfo = null;
            FileStream stream = null;

            try
            {
                // The FileInfo constructor throws for invalid paths such as empty strings; that
                // case returns false without trying to open the file.
                fileInfo = new FileInfo(file);
            }
            catch
            {
                retVal = false;
            }

            if (retVal)
            {
                
                try
                {
                    // FileShare.None fails if any other handle is open on the file, including
                    // read-only ones.
                    stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    retVal = false;
                }
                catch (IOException)
                {
                    //the file is unavailable because it is:
                    //still being written to
                    //or being processed by another thread
                    //or does not exist (has already been processed)
                    retVal = true;
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
            
            return retVal;
        }
        #endregion
        #region file logger
        /// <summary>
        /// Appends a timestamped line to garrora.log in the user's temp folder as a fallback log.
        /// Every failure is swallowed so callers are never interrupted.
        /// </summary>
        public static void FileLog(string msg)
        {
            // emergency file logging
            try
            {
                string temp = "";
                // A trailing backslash is ensured before the file name is appended.
                temp = System.IO.Path.GetTempPath();
                temp = temp.EndsWith("\\") ? temp : temp + "\\";



                // The true argument opens the file in append mode, creating it if absent.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(temp + "garrora.log", true);
                sw.WriteLine(DateTime.Now.ToString() + ": " + msg);
                sw.Close();
            }
            catch { }
        }
        #endregion


        /// <summary>
        /// When proxy use is enabled and a server is set, replaces the process-wide default proxy
        /// for WebRequest and audits the address. Otherwise, if setDefaultSystemWebProxy is true,
        /// restores the system proxy. UseProxy with an empty server changes nothing.
        /// </summary>
        public static void SetProxy(bool setDefaultSystemWebProxy = false)
        {
            if (Settings.System.UseProxy) {
                var proxyServer = Settings.System.ProxyServer;
                var proxyPort = Settings.System.ProxyPort;

                if (!string.IsNullOrEmpty(proxyServer)) {
                    var proxyAddress = $"http://{proxyServer}:{proxyPort}/";

                    Data.TAudit.Write(TConst.AuditType.General, $"Proxy set to: {proxyAddress}");

                    try {
                        // The true argument makes WebProxy bypass local addresses. Credentials are
                        // attached only when UseProxyUser is set.
                        System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(proxyAddress, true);
                        if (Settings.System.UseProxyUser)
                        {
                            System.Net.WebRequest.DefaultWebProxy.Credentials = new System.Net.NetworkCredential(Settings.System.ProxyUsername, Settings.System.ProxyPassword);
                        }
                    } catch {
                        Data.TAudit.Write(TConst.eAuditLevel.Error, TConst.AuditType.General, "Error setting proxy");
                    }
                }
            }
            else if (setDefaultSystemWebProxy) {
                // Reached only when UseProxy is off; the default proxy is reset from the system
                // configuration.
                System.Net.WebRequest.DefaultWebProxy = System.Net.WebRequest.GetSystemWebProxy();
            }
        }

        /// <summary>
        /// Returns public properties of the object's runtime type that carry an attribute whose
        /// exact type is listed in PropertiesMarkedWith. Each property appears at most once, and a
        /// null object gives an empty list.
        /// </summary>
        public static List<PropertyInfo> GetListOfUserVisibleProperties(object objectType, List<Type> PropertiesMarkedWith)
        {
            List<PropertyInfo> retVal = new List<PropertyInfo>();

            if (objectType != null )
            {
                // objectType is an instance, so GetType() reflects its runtime type, including
                // properties declared on base classes.
                foreach (PropertyInfo pi in objectType.GetType().GetProperties())
                {

                    Object[] CustomAttributes = pi.GetCustomAttributes(true);

                    for (int k = 0; k < CustomAttributes.Length; k++)
                    {
                        // GetCustomAttributes(true) also returns attributes inherited through the
                        // property's base declarations.
                        Attribute att = (System.Attribute)CustomAttributes[k];


                        // Check to see if this property is marked with one of the requested attributes...
                        if (PropertiesMarkedWith.Contains(att.GetType()))
                        {
                            if (retVal.Contains(pi) == false) { retVal.Add(pi); }
                        }


                        if (PropertiesMarkedWith.Find(delegate(Type o) { return o.GetType() == att.GetType(); }) != null)
                        {
                            if (retVal.Contains(pi) == false) { retVal.Add(pi); }
                        }

                    }

                }
            }

            return retVal;
        }


        #region MultiLine equivalent of System.Math.Max/Min ?!

        /// <summary>
        /// Returns the largest argument by Comparer&lt;T&gt;.Default; an empty call returns
        /// default(T). Example: MultiMax(3, 7, 5) gives 7. T must be comparable, or the first
        /// comparison throws.
        /// </summary>
        public static T MultiMax<T>(params T[] args)
        {
            if (args.Length == 0)
            {
                return default(T);
            }

            T opMax = args[0];

            foreach(T op in args)
            {
                // On equal values the later argument is kept, because only a strictly greater
                // current value stays.
                opMax = System.Collections.Generic.Comparer<T>.Default.Compare(opMax, op) > 0 ? opMax : op;
            }

            return opMax;
        }

           /// <summary>
           /// Mirror of MultiMax. Example: MultiMin(3, 7, 5) gives 3, and on ties the later
           /// argument wins.
           /// </summary>
           public static T MultiMin<T>(params T[] args)
        {
            if (args.Length == 0)
            {
                return default(T);
            }

            T opMin = args[0];

            foreach(T op in args)
            {
                // Keeps the current value only when it is strictly smaller than op.
                opMin = System.Collections.Generic.Comparer<T>.Default.Compare(opMin, op) < 0 ? opMin : op;
            }

            return opMin;
        }

        #endregion


        #region struct - _IMAGE_FILE_HEADER
        /// <summary>
        /// Sequential layout with the field order and widths of the 20-byte COFF file header, so
        /// marshalling from GetBuildDateTime's buffer places each field at its header offset.
        /// </summary>
        private struct _IMAGE_FILE_HEADER
        {
            public UInt16 Machine;
            public UInt16 NumberOfSections;
            /// <summary>
            /// Offset 4 in the header; the field GetBuildDateTime converts into the build time.
            /// </summary>
            public UInt32 TimeDateStamp;
            public UInt32 PointerToSymbolTable;
            public UInt32 NumberOfSymbols;
            public UInt16 SizeOfOptionalHeader;
            public UInt16 Characteristics;
        }
        #endregion


        
        /// <summary>
        /// A start and end pair used for overlap tests; nothing enforces Start before End.
        /// </summary>
        public class DateTimeRange
        {
            public DateTime Start { get; set; }
            public DateTime End { get; set; }

            /// <summary>
            /// Reversed or zero-length ranges never intersect. A shared start or a shared end
            /// always does. Otherwise the earlier-starting range must end strictly after the other
            /// begins. For example, 9 to 11 and 10 to 12 intersect, but 9 to 10 and 10 to 12 do
            /// not.
            /// </summary>
            public bool Intersects(DateTimeRange test)
            {
                if (Start > End || test.Start > test.End)
                {
                    return false; // invalid values
                }
                // Zero-length ranges are rejected even when they fall inside the other range.
                if (Start == End || test.Start == test.End)
                {
                    return false; // invalid values
                }

                // Equal starts or equal ends count as overlap even when the other bounds differ,
                // e.g. 9 to 12 against 10 to 12.
                if (Start == test.Start || End == test.End)
                {
                    return true;
                }
                // This range starts first: it intersects if it ends inside test or extends past
                // it. Containing test, e.g. 9 to 13 against 10 to 12, is true.
                if (Start < test.Start)
                {
                    if (End > test.Start && End < test.End)
                    {
                        return true;
                    }
                    if (End > test.End)
                    {
                        return true;
                    }
                }
                else
                {
                    if (test.End > Start && test.End < End)
                    {
                        return true;
                    }
                    if (test.End > End)
                    {
                        return true;
                    }
                }

                return false;
            }

        }

        /// <summary>
        /// Round-trips objects through UTF-8 JSON with Newtonsoft.Json. TypeNameHandling.Auto
        /// writes type names where a runtime type differs from the declared one, so
        /// Deserilize&lt;T&gt; can rebuild derived types.
        /// </summary>
        public static class BasicSerilizer
        {
            /// <summary>
            /// A null object returns null rather than bytes. Serialisation errors are written to
            /// the console and rethrown unchanged.
            /// </summary>
            public static byte[] Serilize<T>(object search)
            {
                byte[] data;
                if (search != null)
                {
                    try
                    {
                        // Passing typeof(T) makes T the declared root type, so a derived runtime
                        // object gets its type name written at the root.
                        var json = Newtonsoft.Json.JsonConvert.SerializeObject
                            (search, typeof (T),new Newtonsoft.Json.JsonSerializerSettings
                            {
                                TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto
                            });

                        data = Encoding.UTF8.GetBytes(json);
                    }

                    catch (Exception ex)
                    {
                        Console.WriteLine("Error during serialization reasong: " + ex.Message);
                        throw;

                    }
                }
                else
                {
                    return null;
                }
                return data;
            }

            /// <summary>
            /// Uses the same settings as Serilize, so type names written there are honoured here. A
            /// null buffer makes GetString throw, which is logged and rethrown.
            /// </summary>
            public static T Deserilize<T>(byte[] byteBuffer)
            {
                var result = default(T);
                try
                {
                    result = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(
                        Encoding.UTF8.GetString(byteBuffer), new Newtonsoft.Json.JsonSerializerSettings
                        {
                            TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto
                        });
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error during Deserialising reasong: " + ex.Message);
                    throw;
                }
                return result;
            }
        }
    }

    #endregion



}
