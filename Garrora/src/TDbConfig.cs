/*
 * Holds the database connection specs read from an XML config file and, per instance, one selected
 * spec whose fields are exposed as properties. The static constructor sets AssumeNoConfigFile from
 * the web check and loads the shared ConfiguredConnections list. Selecting a name, through the
 * constructor or CurrentConnectionSpec, finds the matching element, optionally narrowed by Pool,
 * and builds a TdbBase from it. ConnectionString and DbConnection then ask that TdbBase for the
 * string or the connection object. Most setters succeed only while the static AssumeNoConfigFile
 * flag is true, and since the flag is static, raising it for one override unlocks the setters of
 * every instance on every thread until it is lowered again.
 */
using System;
using System.Windows.Forms;
using Garrora.Utilities;
using Core;

namespace Garrora
{
	/// <summary>
	/// Config file loading and database connection building.
	/// 
	/// </summary>
	public class TDbConfig
	{
        #region STATIC definitions

        #region app specific
        /// <summary>
        /// True when running inside an ASP.NET request. Any error while checking counts as not
        /// running on the web.
        /// </summary>
        public static bool www
        {
            get
            {
                try
                {
                    // HttpContext.Current is tied to the request being handled, so this reads true
                    // only on a thread serving an ASP.NET request. The static constructor samples
                    // it once, and later calls can answer differently.
                    return System.Web.HttpContext.Current != null;
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returned by the string getters when no spec is selected, so callers see the text
        /// "UNDEFINED" rather than null and must not take it for a real server, file or database
        /// name.
        /// </summary>
        private const string DBSPEC_PROPERTY_UNKNOWN = "UNDEFINED";

        /// <summary>
        /// Shared by every instance and thread. LoadConfig replaces the whole list instead of
        /// adding to it, and the lookups below load it when it is empty.
        /// </summary>
        public static System.Collections.Generic.List<ConnectionSectionElement> ConfiguredConnections = new System.Collections.Generic.List<ConnectionSectionElement>();

        #region my statics
        /// <summary>
        /// Process-wide debug settings. Nothing here is tied to a particular connection or
        /// instance.
        /// </summary>
        public class Debug
        {
            public static int DebugOutputMethods = Core.Const.DebugOutputMethods.NONE;
            public static int ThresholdForLoggingSlowSQLms = 1000;
            public static eDebugType DebugLevel = eDebugType.Critical;

            /// <summary>
            /// Names appear in a fixed order, console, database, file, whatever order the flags
            /// were set in.
            /// </summary>
            public static string GetOutputMethodsString()
            {
                string returnValue = "";

                // Each set flag adds its name to the list. For example, Console plus File gives
                // "console, file".
                if ((DebugOutputMethods & Core.Const.DebugOutputMethods.CONSOLE) > 0) returnValue += (returnValue == "" ? "" : ", ") + @"console";
                if ((DebugOutputMethods & Core.Const.DebugOutputMethods.DATABASE) > 0) returnValue += (returnValue == "" ? "" : ", ") + @"database";
                if ((DebugOutputMethods & Core.Const.DebugOutputMethods.FILE) > 0) returnValue += (returnValue == "" ? "" : ", ") + @"file";
                // This also covers a value whose set bits are none of the three tested, which
                // likewise gives "none".
                if (returnValue == "") returnValue = @"none";

                return returnValue;
            }
        }


        public static bool RestoreMode = false;
        public static string RestoreModeKey = "";
        public static string ConnectionSpecToRestore;


        /// <summary>
        /// While this is false, most property setters throw, which keeps loaded config values
        /// read-only. Code that overrides settings sets it to true for a moment and must restore
        /// it.
        /// </summary>
        public static bool AssumeNoConfigFile { get; set; }

        #endregion


        /// <summary>
        /// Loads the config file
        /// </summary>
        static TDbConfig()
        {
            // Under ASP.NET the config file is not read here, so LoadConfig below does nothing
            // unless forced.
            AssumeNoConfigFile = TDbConfig.www;
            // A ConfigException raised while reading is caught inside LoadConfig, so a bad or
            // missing config file leaves the list empty instead of failing type initialization.
            // Any other exception escapes the static constructor and, as for any type initializer,
            // leaves TDbConfig unusable for the rest of the process.
            LoadConfig();
        }

        #endregion

        #region instance
        /// <summary>
        /// Cached database object for the selected spec. It is set by CurrDb, by a successful
        /// CurrentConnectionSpec and by ConnectionString, and it is cleared whenever a new spec
        /// name is set.
        /// </summary>
        private TdbBase _CurrDb;
        /// <summary>
        /// Unlike DbConnection, this getter builds the object on demand instead of throwing when
        /// none exists yet.
        /// </summary>
        public TdbBase CurrDb
        {
            get
            {
                // Built lazily from the current spec. The CurrentConnectionSpec setter replaces
                // it.
                if (_CurrDb == null)
                    _CurrDb = TdbBase.getNew(_currDbSpec);
                return _CurrDb;
            }
        }

        /// <summary>
        /// A new instance starts with an empty spec until a name is given. The setter can make this
        /// null only for a moment before it throws.
        /// </summary>
        private ConnectionSectionElement _currDbSpec = new ConnectionSectionElement();

        /// <summary>
        /// Keeps the empty spec created by the field initializer, so the getters return that
        /// element's own values rather than the UNDEFINED fallbacks until a name is selected.
        /// </summary>
        public TDbConfig() : base() { }

        /// <summary>
        /// The lookup runs inside the CurrentConnectionSpec setter, so an unknown name throws
        /// ConfigException out of the constructor, and an Access spec in a 64-bit process throws
        /// DbException.
        /// </summary>
        public TDbConfig(string connectionName) : this()
        {
            CurrentConnectionSpec = connectionName;
        }

        /// <summary>
        /// Held on the instance, not on the spec, so it keeps its value when the selected spec
        /// changes.
        /// </summary>
        public bool Azure { get; set; }

        /// <summary>
        /// Read only by the CurrentConnectionSpec setter, so it must be assigned before the spec
        /// name to take effect. The name constructor runs its lookup before an object initializer
        /// could set Pool, so that lookup never filters by pool.
        /// </summary>
        public string Pool { get; set; }

        public bool UpdateDatabaseFilePath
        {
            get
            {

                // The null checks guard against a null spec, and the fallbacks are the defaults in
                // that case.
                if (_currDbSpec != null)
                    return _currDbSpec.UpdateDatabaseFilePath;

                return false;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.UpdateDatabaseFilePath = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'UpdateDatabaseFilePath'"));

            }
        }

        /// <summary>
        /// Unlike most properties here, this setter does not check AssumeNoConfigFile and writes
        /// straight to the selected spec.
        /// </summary>
        public eTransactionIsolationLevel TransactionIsolationLevel
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.TransactionIsolationLevel;

                return eTransactionIsolationLevel.ReadCommitted;
            }
            set
            {
                _currDbSpec.TransactionIsolationLevel = value;
            }
        }


        /// <summary>
        /// As with TransactionIsolationLevel, this setter writes to the spec without the
        /// AssumeNoConfigFile check.
        /// </summary>
        public eTransportProtocol TransportProtocol
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.TransportProtocol;

                return eTransportProtocol.SQL;
            }
            set
            {
                _currDbSpec.TransportProtocol = value;
            }
        }

        public string SOAPTransportKey
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.SOAPTransportKey;

                return DBSPEC_PROPERTY_UNKNOWN;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.SOAPTransportKey = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'Key'"));
            }
        }

        public bool TemporaryDB
        {
            get
            {
                // There is no null check here, unlike the other getters.
                return _currDbSpec.TemporaryDB;
            }
        }

        public eDatabaseType DatabaseType
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.DatabaseType;

                return eDatabaseType.None;
            }
            set
            {
                if (AssumeNoConfigFile)

                    _currDbSpec.DatabaseType = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'DatabaseType'"));
            }
        }

        /// <summary>
        /// The Access helpers treat this as the path of the database file, checking it with
        /// File.Exists and writing the empty template there.
        /// </summary>
        public string FileLoc
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.FileLoc;

                return DBSPEC_PROPERTY_UNKNOWN;
            }
            set
            {
                if (AssumeNoConfigFile)

                    _currDbSpec.FileLoc = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'FileLoc'"));
            }
        }

        public string Server
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.Server;

                return DBSPEC_PROPERTY_UNKNOWN;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.Server = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'Server'"));

            }
        }

        public string Instance
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.Instance;

                return DBSPEC_PROPERTY_UNKNOWN;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.Instance = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'Instance'"));

            }
        }

        public string DbName
        {
            get
            {
                // Edge cases traced: an empty name gives "[]", and "[a" does not end with "]", so
                // it becomes "[[a]".
                if (_currDbSpec != null)
                {
                    // The name is always returned in brackets. For example, "Sales" gives
                    // "[Sales]", and "[Sales]" stays as it is.
                    if (_currDbSpec.DbName.StartsWith("[") && _currDbSpec.DbName.EndsWith("]"))
                        return _currDbSpec.DbName;

                    return "[" + _currDbSpec.DbName + "]";
                }

                return DBSPEC_PROPERTY_UNKNOWN;
            }
            // The value is stored as given, with or without brackets. The getter adds them only on
            // reading.
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.DbName = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'DbName'"));
            }
        }

        /// <summary>
        /// DbName with every bracket removed. For example, "[Sales]" gives "Sales".
        /// </summary>
        public string DbNameSimple
        {
            get
            {
                // With no spec selected, DbName is "UNDEFINED" and passes through unchanged.
                return DbName.Replace("[", "").Replace("]", "");
            }
        }

        public string User
        {
            get
            {

                if (_currDbSpec != null)
                    return _currDbSpec.User;

                return DBSPEC_PROPERTY_UNKNOWN;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.User = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'User'"));
            }
        }

        /// <summary>
        /// The getter returns the stored form as is, which is encrypted text when the spec is
        /// Encrypted. Nothing here decrypts it.
        /// </summary>
        public string Password
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.Password;

                return DBSPEC_PROPERTY_UNKNOWN;
            }
            set
            {
                if (AssumeNoConfigFile)

                    _currDbSpec.Password = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'Password'"));
            }
        }

        /// <summary>
        /// Read-only, so an override cannot change whether the password is held encrypted. Callers
        /// check it to decide whether to encrypt a plain password before writing Password.
        /// </summary>
        public bool Encrypted
        {
            get
            {
                return _currDbSpec.Encrypted;
            }
        }

        /// <summary>
        /// Splits the specs between KnownDeviceConnectionSpecs and KnownNONDeviceConnectionSpecs.
        /// </summary>
        public bool IsDevice
        {
            get
            {
                return _currDbSpec.IsDevice;
            }
        }

        public bool UseGUIDIdentity
        {
            get
            {
                return _currDbSpec.UseGUIDIdentity;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.UseGUIDIdentity = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'UseGUIDIdentity'"));
            }

        }

        public string Other
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.Other;

                return DBSPEC_PROPERTY_UNKNOWN;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.Other = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'Other'"));
            }
        }

        /// <summary>
        /// This getter and the numeric and boolean getters below fall back to fixed values only
        /// when no spec is selected. With a spec, its own field is returned unchanged.
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.CommandTimeout;
                return 30;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.CommandTimeout = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'CommandTimeout'"));
            }
        }

        public int ConnectionTimeout
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.ConnectionTimeout;
                return 15;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.ConnectionTimeout = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'ConnectionTimeout'"));
            }
        }

        public int MaxPoolSize
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.MaxPoolSize;
                return 100;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.MaxPoolSize = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'MaxPoolSize'"));
            }
        }

        public bool ConnectionPooling
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.ConnectionPooling;
                return true;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.ConnectionPooling = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'ConnectionPooling'"));
            }
        }

        public string ApplicationName
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.ApplicationName;
                // Used only when no spec is selected.
                return "Garrora 4";
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.ApplicationName = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'ApplicationName'"));
            }
        }

        /// <summary>
        /// An int held per spec, separate from the static Debug.DebugLevel enum. Setting one does
        /// not change the other.
        /// </summary>
        public int DebugLevel
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.DebugLevel;
                return 5;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.DebugLevel = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'DebugLevel'"));

            }
        }

        public bool UseConnect
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.UseConnect;
                return true;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.UseConnect = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'UseConnect'"));
            }
        }

        public bool DesktopNotification
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.DesktopNotification;
                return true;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.DesktopNotification = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'DesktopNotification'"));
            }
        }

        public bool WriteReadTime
        {
            get
            {
                if (_currDbSpec != null)
                    return _currDbSpec.WriteReadTime;
                return true;
            }
            set
            {
                if (AssumeNoConfigFile)
                    _currDbSpec.WriteReadTime = value;
                else
                    throw (new System.ApplicationException("Failed to set read-only property 'WriteReadTime'"));
            }
        }

        /// <summary>
        /// Gives access to the base config file
        /// </summary>
        public static void LoadConfig()
        {
            // The base config is not reloaded while AssumeNoConfigFile is true.
            LoadConfig(force: false, configFilePath: string.Empty);
        }

        /// <summary>
        /// Gives access to the base config file
        /// </summary>
        public static void LoadConfig(bool force)
        {
            // With force true the file is read even while AssumeNoConfigFile is true, for example
            // under ASP.NET, where the static constructor skipped it.
            LoadConfig(force: force, configFilePath: string.Empty);
        }

        /// <summary>
        /// Gives access to the custom config file
        /// </summary>
        public static void LoadConfig(string configFilePath)
        {
            // A custom file path always forces the reload.
            LoadConfig(force: true, configFilePath: configFilePath);
        }

        /// <summary>
        /// Gives access to the custom config file
        /// </summary>
        public static void LoadConfig(bool force, string configFilePath)
        {
            // A ConfigException is swallowed, which leaves ConfiguredConnections as it was before
            // the call.
            if (!AssumeNoConfigFile || force)
            {
                try
                {
                    // The new list replaces the old one, but instances keep the element objects
                    // they already selected. They see the reloaded values only after
                    // CurrentConnectionSpec is set again.
                    if (string.IsNullOrEmpty(configFilePath))
                        ConfiguredConnections = ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(true);
                    else
                        ConfiguredConnections = ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(configFilePath, true);
                }
                catch (Core.Exceptions.ConfigException)
                {

                }
            }
        }

        public static System.Collections.Generic.List<string> KnownConnectionSpecs()
        {
            return KnownConnectionSpecs(false);
        }

        /// <summary>
        /// Names come back in config order, and a duplicate name is listed as often as it occurs.
        /// onlyV4 keeps just the elements whose v4 flag is set.
        /// </summary>
        public static System.Collections.Generic.List<string> KnownConnectionSpecs(bool onlyV4)
        {
            var returnValue = new System.Collections.Generic.List<string>();

            // An empty list triggers a load attempt, which may still leave it empty.
            if (ConfiguredConnections.Count <= 0)
                LoadConfig();

            if (onlyV4)
            {
                var ccency = ConfiguredConnections.FindAll(o => o.v4);
                foreach (var cce in ccency)
                {
                    returnValue.Add(cce.Name);
                }
            }
            else
            {

                foreach (var cce in ConfiguredConnections)
                {
                    returnValue.Add(cce.Name);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Together with KnownNONDeviceConnectionSpecs, this splits the same list by IsDevice, so
        /// the two results add up to KnownConnectionSpecs(false).
        /// </summary>
        public static System.Collections.Generic.List<string> KnownDeviceConnectionSpecs()
        {
            System.Collections.Generic.List<string> returnValue = new System.Collections.Generic.List<string>();

            if (ConfiguredConnections.Count <= 0)
                LoadConfig();

            foreach (ConnectionSectionElement cce in ConfiguredConnections)
            {

                if (cce.IsDevice)
                    returnValue.Add(cce.Name);

            }

            return returnValue;
        }

        public static System.Collections.Generic.List<string> KnownNONDeviceConnectionSpecs()
        {
            System.Collections.Generic.List<string> returnValue = new System.Collections.Generic.List<string>();

            if (ConfiguredConnections.Count <= 0)
                LoadConfig();

            foreach (ConnectionSectionElement cce in ConfiguredConnections)
            {

                if (!cce.IsDevice)
                    returnValue.Add(cce.Name);

            }

            return returnValue;
        }

        /// <summary>
        /// Looks up the named spec, filtered by Pool when one is set. A name that is not found
        /// throws ConfigException, and _currDbSpec is left null.
        /// </summary>
        public string CurrentConnectionSpec
        {
            get
            {
                return _currDbSpec.Name;
            }
            set
            {
                // Cleared first, so a failed lookup does not keep the previous spec or database.
                _currDbSpec = null;
                _CurrDb = null;

                // This no-argument load is skipped while AssumeNoConfigFile is true. Under ASP.NET
                // the list therefore stays empty unless LoadConfig was called with force or a
                // path, and every name then fails.
                if (ConfiguredConnections.Count <= 0)
                    LoadConfig();

                if (String.IsNullOrEmpty(Pool))
                {
                    // Find returns the first match, so with duplicate names the first one is used.
                    _currDbSpec = ConfiguredConnections.Find(o => o.Name == value);
                }
                else
                {
                    // A spec whose name matches but whose Pool differs, including one with no
                    // pool, is not chosen.
                    _currDbSpec = ConfiguredConnections.Find(o => o.Name == value && o.Pool == Pool);
                }

                // The found element is the object held in ConfiguredConnections, not a copy.
                // Setters on this instance therefore change it for every instance that selects the
                // same name, until LoadConfig replaces the list.
                if (_currDbSpec != null)
                {
                    // Built at once here, so ConnectionString and DbConnection work right after a
                    // successful set without going through CurrDb.
                    _CurrDb = TdbBase.getNew(_currDbSpec);
                }
                else if (String.IsNullOrEmpty(Pool))
                {
                    throw (new Core.Exceptions.ConfigException(String.Format("Failed to locate a connection named '{0}'", value)));
                }
                else
                {
                    throw (new Core.Exceptions.ConfigException(String.Format("Failed to locate Pool {0} in connection named '{1}'", Pool, value)));
                }

                // An Access connection is refused in a 64-bit process. The spec is already set
                // when this throws.
                if (DatabaseType == eDatabaseType.Access && cUtils.Is64Bit() && !cUtils.Is32BitProcessOn64BitProcessor())
                {
                    throw (new Core.Exceptions.DbException("Cannot use an Access Database on 64-bit.  Please use the 32-bit version of Garrora", Core.Db.Errors.Failed64Bit));
                }

            }
        }

        /// <summary>
        /// The steps run in this order. Under AssumeNoConfigFile a missing TdbBase is built from
        /// the current spec, even an empty one. Otherwise the first configured spec is selected. If
        /// both leave nothing, the getter throws. For example, new TDbConfig() with the flag false
        /// and specs A then B in the file returns A's string and leaves CurrentConnectionSpec set
        /// to A.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                string retVal = "";

                // use assumed config settings (determined ourselves instead of relying)
                if (AssumeNoConfigFile && _CurrDb == null)
                    _CurrDb = TdbBase.getNew(_currDbSpec);

                // With no current connection, the first configured spec is used.
                if (_CurrDb == null)
                    setDefaultConnection();

                if (_CurrDb == null)
                    throw (new Core.Exceptions.ConfigException("ConnectionString() Failed because there were no available connections"));

                // For SOAP transport, the Server value is returned in place of a connection
                // string.
                if (TransportProtocol == eTransportProtocol.SOAP)
                    retVal = Server;
                else
                    retVal = _CurrDb.ConnectionString();

                return retVal;
            }
        }

        /// <summary>
        /// Goes through the CurrentConnectionSpec setter, so a Pool set on this instance still
        /// filters. If the first name has no entry in that pool, the setter's ConfigException
        /// reaches the ConnectionString caller. With an empty list nothing is selected, and
        /// ConnectionString throws its own ConfigException.
        /// </summary>
        private void setDefaultConnection()
        {
            System.Collections.Generic.List<string> lCS = KnownConnectionSpecs();

            if (lCS.Count > 0)
                CurrentConnectionSpec = lCS[0];

        }

        /// <summary>
        /// A default-constructed instance throws here until CurrDb, ConnectionString or a
        /// successful CurrentConnectionSpec has set _CurrDb.
        /// </summary>
        public System.Data.Common.DbConnection DbConnection
        {
            get
            {
                System.Data.Common.DbConnection retVal = null;
                // This does not fall back to a default, unlike ConnectionString.
                if (_CurrDb == null)
                    throw (new Core.Exceptions.ConfigException("DbConnection() Failed because there was no current connection"));

                // technically db Connection should be refreshed before use, however force of habit we never needed to....
                retVal = _CurrDb.DbConnection();
                return retVal;
            }
        }

        #endregion
    }
}
