/*
 * Defines three record classes on the TBase persistence base: remote error reports, help-context
 * links and certificate setup servers. Each class keeps private fields behind properties whose
 * setters route every change through propertyChangeChecks, fills those fields from a data reader
 * row in LoadDataSpecific, and packs them into columnInfo entries for DoUpdate in UpdateSpecific.
 * Static GetList overloads build SQL text with Sql.Format and run it through
 * TSuperBase.GetListStart, then turn each row into a fresh object; GetListEnd runs in a finally
 * block on every path. Constructing with an ID above zero reads that record at once, while the
 * parameterless constructor passes -1 and reads nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections;
using System.Linq;

namespace Garrora.Data
{
//=================================================
// Object Base Classes
//=================================================
// TRemoteError                      24/06/2020 16:04:50

#region "Class : TRemoteError"

	public class TRemoteError: TBase
	{
		/// <summary>
		/// Table and display names are looked up in TConst.ObjectMetadata by this type once, when
		/// the static fields initialise; the two overrides below only hand back these cached
		/// values.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRemoteError)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TRemoteError)].FriendlyName;

		// Properties ---------------------------------

		protected override string GetObjectFriendlyName {
			get { return FriendlyName;  }
		}

		protected override string GetDatabaseTableName {
			get { return DatabaseTableName;  }
		}

		// Category

		string _Category;
		[DatabaseFieldName("Category")]
		public string Category
		{
			get { return _Category; }
			set
			{
				// The field and afterPropertyChanged are touched only when propertyChangeChecks
				// returns true. Inside a setter, GetCurrentMethod().Name yields the accessor name,
				// here "set_Category", not the bare name given to propertyChangeChecks. Every
				// setter in this document follows this shape.
				if (propertyChangeChecks(this, _Category, value, "Category"))
				{
					_Category = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Message

		string _Message;
		[DatabaseFieldName("Message")]
		public string Message
		{
			get { return _Message; }
			set
			{
				if (propertyChangeChecks(this, _Message, value, "Message"))
				{
					_Message = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// SessionID

		string _SessionID;
		[DatabaseFieldName("SessionID")]
		public string SessionID
		{
			get { return _SessionID; }
			set
			{
				if (propertyChangeChecks(this, _SessionID, value, "SessionID"))
				{
					_SessionID = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Data1

		string _Data1;
		[DatabaseFieldName("Data1")]
		public string Data1
		{
			get { return _Data1; }
			set
			{
				if (propertyChangeChecks(this, _Data1, value, "Data1"))
				{
					_Data1 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Data2

		string _Data2;
		[DatabaseFieldName("Data2")]
		public string Data2
		{
			get { return _Data2; }
			set
			{
				if (propertyChangeChecks(this, _Data2, value, "Data2"))
				{
					_Data2 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Data3

		string _Data3;
		[DatabaseFieldName("Data3")]
		public string Data3
		{
			get { return _Data3; }
			set
			{
				if (propertyChangeChecks(this, _Data3, value, "Data3"))
				{
					_Data3 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Data4

		string _Data4;
		[DatabaseFieldName("Data4")]
		public string Data4
		{
			get { return _Data4; }
			set
			{
				if (propertyChangeChecks(this, _Data4, value, "Data4"))
				{
					_Data4 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Data5

		string _Data5;
		[DatabaseFieldName("Data5")]
		public string Data5
		{
			get { return _Data5; }
			set
			{
				if (propertyChangeChecks(this, _Data5, value, "Data5"))
				{
					_Data5 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// WindowsUser

		string _WindowsUser;
		[DatabaseFieldName("WindowsUser")]
		public string WindowsUser
		{
			get { return _WindowsUser; }
			set
			{
				if (propertyChangeChecks(this, _WindowsUser, value, "WindowsUser"))
				{
					_WindowsUser = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// GarroraUser

		string _GarroraUser;
		[DatabaseFieldName("GarroraUser")]
		public string GarroraUser
		{
			get { return _GarroraUser; }
			set
			{
				if (propertyChangeChecks(this, _GarroraUser, value, "GarroraUser"))
				{
					_GarroraUser = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Bitness

		int _Bitness;
		[DatabaseFieldName("Bitness")]
		public int Bitness
		{
			get { return _Bitness; }
			set
			{
				if (propertyChangeChecks(this, _Bitness, value, "Bitness"))
				{
					_Bitness = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// OpenWindows

		int _OpenWindows;
		[DatabaseFieldName("OpenWindows")]
		public int OpenWindows
		{
			get { return _OpenWindows; }
			set
			{
				if (propertyChangeChecks(this, _OpenWindows, value, "OpenWindows"))
				{
					_OpenWindows = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Postman

		bool _Postman;
		[DatabaseFieldName("Postman")]
		public bool Postman
		{
			get { return _Postman; }
			set
			{
				if (propertyChangeChecks(this, _Postman, value, "Postman"))
				{
					_Postman = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// RemoteExceptionID

		int _RemoteExceptionID;
		/// <summary>
		/// GetList(int) filters on this column, so all reports carrying the same exception ID can
		/// be fetched together.
		/// </summary>
		[DatabaseFieldName("RemoteExceptionID")]
		public int RemoteExceptionID
		{
			get { return _RemoteExceptionID; }
			set
			{
				if (propertyChangeChecks(this, _RemoteExceptionID, value, "RemoteExceptionID"))
				{
					_RemoteExceptionID = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Application

		string _Application;
		[DatabaseFieldName("Application")]
		public string Application
		{
			get { return _Application; }
			set
			{
				if (propertyChangeChecks(this, _Application, value, "Application"))
				{
					_Application = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// ApplicationVersion

		string _ApplicationVersion;
		[DatabaseFieldName("ApplicationVersion")]
		public string ApplicationVersion
		{
			get { return _ApplicationVersion; }
			set
			{
				if (propertyChangeChecks(this, _ApplicationVersion, value, "ApplicationVersion"))
				{
					_ApplicationVersion = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// DatabaseType

		string _DatabaseType;
		[DatabaseFieldName("DatabaseType")]
		public string DatabaseType
		{
			get { return _DatabaseType; }
			set
			{
				if (propertyChangeChecks(this, _DatabaseType, value, "DatabaseType"))
				{
					_DatabaseType = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// CoreVersion

		string _CoreVersion;
		[DatabaseFieldName("CoreVersion")]
		public string CoreVersion
		{
			get { return _CoreVersion; }
			set
			{
				if (propertyChangeChecks(this, _CoreVersion, value, "CoreVersion"))
				{
					_CoreVersion = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// MachineName

		string _MachineName;
		[DatabaseFieldName("MachineName")]
		public string MachineName
		{
			get { return _MachineName; }
			set
			{
				if (propertyChangeChecks(this, _MachineName, value, "MachineName"))
				{
					_MachineName = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// InternalIP

		string _InternalIP;
		/// <summary>
		/// UpdateSpecific cuts this value to 199 characters before saving when it is longer than
		/// 200.
		/// </summary>
		[DatabaseFieldName("InternalIP")]
		public string InternalIP
		{
			get { return _InternalIP; }
			set
			{
				if (propertyChangeChecks(this, _InternalIP, value, "InternalIP"))
				{
					_InternalIP = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// ExternalIP

		string _ExternalIP;
		/// <summary>
		/// Whatever is assigned here is replaced on each UpdateSpecific call by the IP address from
		/// TBase.GetUserInfo, so a value set through this property is not what gets saved.
		/// </summary>
		[DatabaseFieldName("ExternalIP")]
		public string ExternalIP
		{
			get { return _ExternalIP; }
			set
			{
				if (propertyChangeChecks(this, _ExternalIP, value, "ExternalIP"))
				{
					_ExternalIP = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// OS

		string _OS;
		[DatabaseFieldName("OS")]
		public string OS
		{
			get { return _OS; }
			set
			{
				if (propertyChangeChecks(this, _OS, value, "OS"))
				{
					_OS = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Company

		string _Company;
		/// <summary>
		/// Company and ProductCode are the filter columns for the string GetList overloads and for
		/// GetListProductCode.
		/// </summary>
		[DatabaseFieldName("Company")]
		public string Company
		{
			get { return _Company; }
			set
			{
				if (propertyChangeChecks(this, _Company, value, "Company"))
				{
					_Company = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// ProductCode

		string _ProductCode;
		[DatabaseFieldName("ProductCode")]
		public string ProductCode
		{
			get { return _ProductCode; }
			set
			{
				if (propertyChangeChecks(this, _ProductCode, value, "ProductCode"))
				{
					_ProductCode = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// DotNetVersion

		string _DotNetVersion;
		[DatabaseFieldName("DotNetVersion")]
		public string DotNetVersion
		{
			get { return _DotNetVersion; }
			set
			{
				if (propertyChangeChecks(this, _DotNetVersion, value, "DotNetVersion"))
				{
					_DotNetVersion = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// SQLVersion

		string _SQLVersion;
		[DatabaseFieldName("SQLVersion")]
		public string SQLVersion
		{
			get { return _SQLVersion; }
			set
			{
				if (propertyChangeChecks(this, _SQLVersion, value, "SQLVersion"))
				{
					_SQLVersion = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}


        // Constructors -------------------------------

        public TRemoteError()
            :this(-1, eReadOptions.none)
		{
		}
		
		/// <summary>
		/// Locking and history are switched off before the read, so ReadDatabase already runs with
		/// both flags set. Only an ItemID above zero triggers the read; the -1 from the
		/// parameterless constructor leaves a blank object to fill and save.
		/// </summary>
		public TRemoteError(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
			UseLockingForThisObject = false;
			_keepHistory = false;
			if (ItemID > 0 ) {
				ReadDatabase(); 
			}
		}


        // Static Methods -----------------------------
        public static List<TRemoteError> GetList()
		{
			// The always-true 1=1 keeps the same where-clause shape as the filtered overloads, so
			// this returns every row subject only to the {!dad} part.
			return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}

        public static List<TRemoteError> GetList(int ExceptionID)
        {
            // The integer is formatted straight into the text; unlike the string filters it needs
            // no quoting or escaping.
            return GetListSQL(Sql.Format("select * from {0} where RemoteExceptionID={1} {!dad}", DatabaseTableName, ExceptionID));
        }

		public static List<TRemoteError> GetList(string company)
		{
			// The company value sits inside single quotes in the SQL text, so it goes through
			// EscapeLiteral first.
			return GetListSQL(Sql.Format("select * from {0} where company='{1}' {!dad}", DatabaseTableName, EscapeLiteral(company)));
		}

		public static List<TRemoteError> GetList(string company, string productCode)
		{
			// Both values are escaped and both must match for a row to be returned.
			return GetListSQL(Sql.Format("select * from {0} where company='{1}' and productCode='{2}' {!dad}", DatabaseTableName, EscapeLiteral(company), EscapeLiteral(productCode)));
		}

		public static List<TRemoteError> GetListProductCode(string productCode)
		{
			// top 1 with order by id desc gives at most one report, the one with the highest id
			// for that product code. An unknown code yields an empty list. The DateAdded sort in
			// GetListSQL has nothing to reorder for a single row.
			return GetListSQL(Sql.Format("select top 1 * from {0} where productcode='{1}' {!dad} order by id desc", DatabaseTableName, EscapeLiteral(productCode)));
		}

		private static string EscapeLiteral(string value)
		{
			// Doubling each single quote keeps the value inside its quoted SQL literal: it's
			// becomes it''s. A null passes through as null.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Each row becomes a new TRemoteError filled by LoadData, and the finished list is then
		/// re-sorted by DateAdded, replacing the order the query returned. This reader has no catch
		/// block, so a failing query or load reaches the caller, after GetListEnd has run in
		/// finally.
		/// </summary>
		static List<TRemoteError> GetListSQL(string sqlText)
		{
			TRemoteError n = new TRemoteError();
			List<TRemoteError> results = new List<TRemoteError>();
			TSuperBase.DbContainer qc = new TSuperBase.DbContainer();
			int count = -1;

			try {
				qc = TSuperBase.GetListStart(sqlText);
				// When GetListStart hands back no reader, the empty list is returned; the return
				// still passes through finally, so GetListEnd runs.
				if (qc.dataReader == null) {
					return results;
				}
				int c2 = 0;
				while (qc.dataReader.Read()) {
				c2++;
				n = new TRemoteError();
				// A new object is created for every row because each one is added to results;
				// reusing one instance would make every entry the same object.
				n.LoadData(qc.dataReader, false);
				results.Add(n);
				if (count >= 0 && c2 >= count) {
	                break;
	            }
				}
                // Comparing b to a sorts newest first: for reports added at 10:00 and 11:00, the
                // 11:00 one ends up at index 0.
                results.Sort((TRemoteError a, TRemoteError b) => { return b.DateAdded.CompareTo(a.DateAdded); });
			}
			finally {
				TSuperBase.GetListEnd(qc);
			}
			return results;
		}
		
		// Custom Methods -----------------------------

		protected override eDeleteMethod DeleteMethod()
        {
			// Deletion is reported to the base as eDeleteMethod.Archive; the other two classes
			// here return the same value.
			return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Columns are gathered and saved only when SomethingChanged is true or a draft is being
        /// written; otherwise ID and VersionNumber stay as they are. newVersion starts from the
        /// current VersionNumber and DoUpdate can change it through its ref parameter.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			var fields = new ArrayList();
			int newVersion = VersionNumber;

			TUserInfo userInfo = TBase.GetUserInfo();
			// This runs on every call, before the change check, and assigns the field directly, so
			// the ExternalIP setter and its propertyChangeChecks call are skipped.
			_ExternalIP = userInfo.IPAddress;

			if (SomethingChanged || isDraft) {

				// Example: a 250-character value is stored as its first 199 characters, while one
				// of exactly 200 is kept whole. The same rule applies to ExternalIP below.
				if (_InternalIP != null && _InternalIP.Length > 200)
					_InternalIP = _InternalIP.Substring(0, 199);

				if (_ExternalIP != null && _ExternalIP.Length > 200)
					_ExternalIP = _ExternalIP.Substring(0, 199);

				// Each columnInfo pairs a column name with the value to write; the names must
				// match the ones LoadDataSpecific reads back.
				fields.Add(new columnInfo("Category", Category));
				fields.Add(new columnInfo("Message", Message));
				fields.Add(new columnInfo("SessionID", SessionID));
				fields.Add(new columnInfo("Data1", Data1));
				fields.Add(new columnInfo("Data2", Data2));
				fields.Add(new columnInfo("Data3", Data3));
				fields.Add(new columnInfo("Data4", Data4));
				fields.Add(new columnInfo("Data5", Data5));
				fields.Add(new columnInfo("WindowsUser", WindowsUser));
				fields.Add(new columnInfo("GarroraUser", GarroraUser));
				fields.Add(new columnInfo("Bitness", Bitness));
				fields.Add(new columnInfo("OpenWindows", OpenWindows));
				fields.Add(new columnInfo("Postman", Postman));
				fields.Add(new columnInfo("RemoteExceptionID", RemoteExceptionID));
				fields.Add(new columnInfo("Company", Company));
				fields.Add(new columnInfo("ProductCode", ProductCode));
				fields.Add(new columnInfo("DotNetVersion", DotNetVersion));
				fields.Add(new columnInfo("SQLVersion", SQLVersion));
				fields.Add(new columnInfo("Application", Application));
				fields.Add(new columnInfo("ApplicationVersion", ApplicationVersion));
				fields.Add(new columnInfo("DatabaseType", DatabaseType));
				fields.Add(new columnInfo("CoreVersion", CoreVersion));
				fields.Add(new columnInfo("MachineName", MachineName));
				fields.Add(new columnInfo("InternalIP", InternalIP));
				fields.Add(new columnInfo("ExternalIP", _ExternalIP));
				fields.Add(new columnInfo("OS", OS));

				// Save to the DB
				ID = DoUpdate(fields, ref newVersion, isDraft);
				// DoUpdate's return value becomes the record ID, and the version it wrote through
				// the ref parameter is copied back afterwards.
				VersionNumber = newVersion;
			}
		}

		/// <summary>
		/// Values go straight into the fields, not through the setters, so neither
		/// propertyChangeChecks nor afterPropertyChanged runs for loaded data.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try 
			{
				_Category = AssignValue(_Category,  dr["Category"]);
				_Message = AssignValue(_Message,  dr["Message"]);
				_SessionID = AssignValue(_SessionID,  dr["SessionID"]);
				_Data1 = AssignValue(_Data1,  dr["Data1"]);
				_Data2 = AssignValue(_Data2,  dr["Data2"]);
				_Data3 = AssignValue(_Data3,  dr["Data3"]);
				_Data4 = AssignValue(_Data4,  dr["Data4"]);
				_Data5 = AssignValue(_Data5,  dr["Data5"]);
				_WindowsUser = AssignValue(_WindowsUser,  dr["WindowsUser"]);
				_GarroraUser = AssignValue(_GarroraUser,  dr["GarroraUser"]);
				_Bitness = AssignValue(_Bitness,  dr["Bitness"]);
				_OpenWindows = AssignValue(_OpenWindows,  dr["OpenWindows"]);
				_Postman = AssignValue(_Postman,  dr["Postman"]);
				_RemoteExceptionID = AssignValue(_RemoteExceptionID,  dr["RemoteExceptionID"]);
				_Company = AssignValue(_Company,  dr["Company"]);
				_ProductCode = AssignValue(_ProductCode,  dr["ProductCode"]);
				_DotNetVersion = AssignValue(_DotNetVersion,  dr["DotNetVersion"]);
				_SQLVersion = AssignValue(_SQLVersion,  dr["SQLVersion"]);
				_Application = AssignValue(_Application,  dr["Application"]);
				_ApplicationVersion = AssignValue(_ApplicationVersion,  dr["ApplicationVersion"]);
				_DatabaseType = AssignValue(_DatabaseType,  dr["DatabaseType"]);
				_CoreVersion = AssignValue(_CoreVersion,  dr["CoreVersion"]);
				_MachineName = AssignValue(_MachineName,  dr["MachineName"]);
				_InternalIP = AssignValue(_InternalIP,  dr["InternalIP"]);
				_ExternalIP = AssignValue(_ExternalIP,  dr["ExternalIP"]);
				_OS = AssignValue(_OS,  dr["OS"]);
			} 
			catch (IndexOutOfRangeException Ex) 
			{
				// A data reader's name indexer throws IndexOutOfRangeException for an unknown
				// column. Fields read before the missing one keep their new values and the rest
				// keep their old ones. MissingColumnError receives the table name and the
				// exception text.
				MissingColumnError(DatabaseTableName, Ex.Message);
			} 
		}
	}

	#endregion

//=================================================
// Object Base Classes
//=================================================
// THelpContextItem                      24/06/2020 16:05:21

#region "Class : THelpContextItem"

	public class THelpContextItem: TBase
	{
		/// <summary>
		/// Table and display names come from TConst.ObjectMetadata, exactly as in TRemoteError.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(THelpContextItem)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(THelpContextItem)].FriendlyName;
        
        /// <summary>
        /// Maps help-context key strings to display text. Looking up a key that is absent throws
        /// KeyNotFoundException with the indexer, while TryGetValue returns false.
        /// </summary>
        public static Dictionary<string, string> FriendlyNames = new Dictionary<string, string>
        {
            ["ELLATRA_CERT_MAIN_WINDOW_TEMPLATES"] = "Main Window [Temapltes]",
            ["ELLATRA_CERT_MAIN_WINDOW_STAFF"] = "Main Window [Staff]",
            ["ELLATRA_CERT_MAIN_WINDOW"] = "Main Window",
            ["CERT_TOOLS"] = "Certificate Tools",
            ["CERT_WINDOW"] = "Certificate Window"
        };

        // Properties ---------------------------------

        protected override string GetObjectFriendlyName {
			get { return FriendlyName;  }
		}

		protected override string GetDatabaseTableName {
			get { return DatabaseTableName;  }
		}

		// HelpContext

		string _HelpContext;
		/// <summary>
		/// Together with ApplicationFlavour, this is the lookup key for GetList(flavour,
		/// helpContext).
		/// </summary>
		public string HelpContext
		{
			get { return _HelpContext; }
			set
			{
				if (propertyChangeChecks(this, _HelpContext, value, "HelpContext"))
				{
					_HelpContext = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// Title

		string _Title;
		public string Title
		{
			get { return _Title; }
			set
			{
				if (propertyChangeChecks(this, _Title, value, "Title"))
				{
					_Title = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		// URL

		string _URL;
		public string URL
		{
			get { return _URL; }
			set
			{
				if (propertyChangeChecks(this, _URL, value, "URL"))
				{
					_URL = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// UpdateSpecific stores this as the enum's member name and LoadDataSpecific parses it
		/// back; text that fails to parse falls back to AY.
		/// </summary>
		Core.eMinorFlavour _ApplicationFlavour;
		
        public Core.eMinorFlavour ApplicationFlavour
        {
            get { return _ApplicationFlavour; }
            set {
                if (propertyChangeChecks(this, _ApplicationFlavour, value, "ApplicationFlavour"))
                {
                    _ApplicationFlavour = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
		
        // Constructors -------------------------------

        public THelpContextItem()
            :this(-1, eReadOptions.none)
		{
		}
		
		/// <summary>
		/// Unlike TRemoteError, this constructor leaves UseLockingForThisObject at whatever the
		/// base sets.
		/// </summary>
		public THelpContextItem(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
			_keepHistory = false;
			if (ItemID > 0) {
				ReadDatabase(); 
			}
		}


        // Static Methods -----------------------------

        public static List<THelpContextItem> GetList()
		{
			return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}

        public static List<THelpContextItem> GetList(Core.eMinorFlavour flavour, string helpContext)
		{
			// helpContext goes through EscapeLiteral, while flavour is formatted without escaping.
			// A row is returned only when both columns match.
			return GetList(Sql.Format("select * from {0} where ApplicationFlavour='{1}' and HelpContext='{2}' {!dad}", DatabaseTableName, flavour, EscapeLiteral(helpContext)));
		}

		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Runs the same row-to-object loop as TRemoteError's reader, but without the DateAdded
		/// sort, so rows keep query order. Any exception is caught and passed as text to
		/// DBGCallback, and the rows read before the failure are returned.
		/// </summary>
		static List<THelpContextItem> GetList(string sqlText)
		{
			THelpContextItem n = new THelpContextItem();
			List<THelpContextItem> results = new List<THelpContextItem>();
			TSuperBase.DbContainer qc = new TSuperBase.DbContainer();
			int count = -1;

			try {
				qc = TSuperBase.GetListStart(sqlText);
				if (qc.dataReader == null) {
					return results;
				}
				int c2 = 0;
				while (qc.dataReader.Read()) {
				c2++;
				n = new THelpContextItem();
				n.LoadData(qc.dataReader, false);
				results.Add(n);
				if (count >= 0 && c2 >= count) {
	                break;
	            }
				}
			}
            catch (Exception ex)
            {
                // With no callback registered, ?.Invoke does nothing, and the caller sees only a
                // shorter or empty list.
                TSuperBase.DBGCallback?.Invoke(ex.ToString());
            }
            finally {
				TSuperBase.GetListEnd(qc);
			}
			return results;
		}
		
		// Custom Methods -----------------------------

		protected override eDeleteMethod DeleteMethod()
        {
			return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			var fields = new ArrayList();
			int newVersion = VersionNumber;


			// The same save rule as TRemoteError applies: the four columns are written only on a
			// change or a draft.
			if (SomethingChanged || isDraft) {

				fields.Add(new columnInfo("HelpContext", HelpContext));
				fields.Add(new columnInfo("Title", Title));
				fields.Add(new columnInfo("URL", URL));
				// ToString writes the enum member name, which is the form Enum.TryParse reads back
				// in LoadDataSpecific.
				fields.Add(new columnInfo("ApplicationFlavour", ApplicationFlavour.ToString()));

				// Save to the DB
				ID = DoUpdate(fields, ref newVersion, isDraft);
				VersionNumber = newVersion;
			}
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try 
			{
				_HelpContext = AssignValue(_HelpContext,  dr["HelpContext"]);
				_Title = AssignValue(_Title,  dr["Title"]);
				_URL = AssignValue(_URL, dr["URL"]);
                // AssignValue is started from an empty string, and the resulting text is parsed.
                // When parsing fails, TryParse has already set the field to the enum default, and
                // the next line replaces that with AY. Example: a stored "AY" parses straight
                // back, and an empty column also ends as AY through the fallback.
                if (!Core.eMinorFlavour.TryParse(AssignValue("", dr["ApplicationFlavour"]), out _ApplicationFlavour))
                    _ApplicationFlavour = Core.eMinorFlavour.AY;
            }
            catch (IndexOutOfRangeException Ex) 
			{
				MissingColumnError(DatabaseTableName, Ex.Message);
			} 
		}
	}

	#endregion

    #region Setup

    // Object Base Classes
    // TCertificateSetupServer                      24/06/2020 16:05:36

    public class TCertificateSetupServer : TBase
    {
        /// <summary>
        /// Table and display names are cached from TConst.ObjectMetadata, exactly as in the two
        /// classes above.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCertificateSetupServer)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TCertificateSetupServer)].FriendlyName;

        // Properties ---------------------------------

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        // ServerIP

        string _ServerIP;
        public string ServerIP
        {
            get { return _ServerIP; }
            set
            {
                if (propertyChangeChecks(this, _ServerIP, value, "ServerIP"))
                {
                    _ServerIP = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        // ServerPIN

        string _ServerPIN;
        /// <summary>
        /// Get matches against the ServerPin column; that column name differs from this property
        /// only in letter case.
        /// </summary>
        public string ServerPIN
        {
            get { return _ServerPIN; }
            set
            {
                if (propertyChangeChecks(this, _ServerPIN, value, "ServerPIN"))
                {
                    _ServerPIN = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        // ServerConfig

        string _ServerConfig;
        public string ServerConfig
        {
            get { return _ServerConfig; }
            set
            {
                if (propertyChangeChecks(this, _ServerConfig, value, "ServerConfig"))
                {
                    _ServerConfig = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        // Constructors -------------------------------

        public TCertificateSetupServer()
            : this(-1, eReadOptions.none)
        {
        }

        public TCertificateSetupServer(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }


        // Static Methods -----------------------------

        public static List<TCertificateSetupServer> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Returns the first matching server, or null when none match. No ordering is given, so
        /// with several rows for one PIN, whichever the query returns first wins. A query error
        /// also yields null, because GetList catches it and returns an empty list.
        /// </summary>
        public static TCertificateSetupServer Get(string pin)
        {
            var results = GetList(Sql.Format("select * from {0} where ServerPin='{1}' {!dad}", DatabaseTableName, EscapeLiteral(pin)));
            return results.Count > 0 ? results[0] : null;
        }

        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Same flow as THelpContextItem's reader: no sorting, exceptions reported through
        /// DBGCallback, and GetListEnd run in finally.
        /// </summary>
        static List<TCertificateSetupServer> GetList(string sqlText)
        {
            TCertificateSetupServer n = new TCertificateSetupServer();
            List<TCertificateSetupServer> results = new List<TCertificateSetupServer>();
            TSuperBase.DbContainer qc = new TSuperBase.DbContainer();
            int count = -1;

            try
            {
                qc = TSuperBase.GetListStart(sqlText);
                if (qc.dataReader == null)
                {
                    return results;
                }
                int c2 = 0;
                while (qc.dataReader.Read())
                {
                    c2++;
                    n = new TCertificateSetupServer();
                    n.LoadData(qc.dataReader, false);
                    results.Add(n);
                    if (count >= 0 && c2 >= count)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                TSuperBase.DBGCallback?.Invoke(ex.ToString());
            }
            finally
            {
                TSuperBase.GetListEnd(qc);
            }
            return results;
        }

        // Custom Methods -----------------------------

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            var fields = new ArrayList();
            int newVersion = VersionNumber;


            if (SomethingChanged || isDraft)
            {
                fields.Add(new columnInfo("ServerIP", ServerIP));
                // Written under the ServerPin spelling, which is the same one Get filters on and
                // LoadDataSpecific reads.
                fields.Add(new columnInfo("ServerPin", ServerPIN));
                fields.Add(new columnInfo("ServerConfig", ServerConfig));

                // Save to the DB
                ID = DoUpdate(fields, ref newVersion, isDraft);
                VersionNumber = newVersion;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // The order of these reads does not matter because each value is fetched by column
                // name. ServerPin is read first, so if that column is missing, none of the three
                // fields change.
                _ServerPIN = AssignValue(_ServerPIN, dr["ServerPin"]);
                _ServerIP = AssignValue(_ServerIP, dr["ServerIP"]);
                _ServerConfig = AssignValue(_ServerConfig, dr["ServerConfig"]);
            }
            catch (IndexOutOfRangeException Ex)
            {
                // A missing column is handled as in the other classes: MissingColumnError gets the
                // table name and the exception message.
                MissingColumnError(DatabaseTableName, Ex.Message);
            }
        }
    }

    #endregion
}
