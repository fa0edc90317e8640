/*
 * Maps one row of the remote audit table to an object: each column has a backing field and a
 * property whose setter goes through the base change checks. The table and display names come from
 * TConst.ObjectMetadata, keyed by this type. The static GetList methods build a select statement
 * and hand it to GetListSQL, which loads each row into a fresh instance through LoadData and
 * returns the instances newest DateAdded first. Saving goes through UpdateSpecific, which stamps
 * the external IP from the current user info, trims both IP fields and passes every column to the
 * base DoUpdate. LoadDataSpecific is the reverse path, copying reader columns straight into the
 * fields without using the setters.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using Garrora.Interfaces;
using Core;

namespace Garrora.Data
{
    public class TRemoteAudit : TBase
    {
		/// <summary>
		/// Both static names are looked up once, when the type is first used, from the metadata
		/// entry for TRemoteAudit. The two overrides below just return them, so the base class can
		/// work with the table through these overrides.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRemoteAudit)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TRemoteAudit)].FriendlyName;

        protected override string GetObjectFriendlyName
        { get { return FriendlyName; } }

        protected override string GetDatabaseTableName
        { get { return DatabaseTableName; } }

        /// <summary>
        /// Every property below follows one pattern: the setter stores the value only when
        /// propertyChangeChecks returns true, and then reports the change through
        /// afterPropertyChanged. Rows loaded through LoadDataSpecific write the fields directly and
        /// never pass through these checks.
        /// </summary>
        private string _Category;
        [DatabaseFieldName("Category")]
		public string Category
		{
			get {return _Category ;}
			set
			{
				if (propertyChangeChecks(this, _Category, value, "Category"))
				{
					_Category = value;
					// GetCurrentMethod inside a setter yields the accessor's own method name, such
					// as set_Category, so this name differs from the bare property name given to
					// propertyChangeChecks above.
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _Message;
        [DatabaseFieldName("Message")]
		public string Message
		{
			get {return _Message ;}
			set
			{
				if (propertyChangeChecks(this, _Message, value, "Message"))
				{
					_Message = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _SessionID;
        [DatabaseFieldName("SessionID")]
		public string SessionID
		{
			get {return _SessionID ;}
			set
			{
				if (propertyChangeChecks(this, _SessionID, value, "SessionID"))
				{
					_SessionID = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _Data1;
        [DatabaseFieldName("Data1")]
		public string Data1
		{
			get {return _Data1 ;}
			set
			{
				if (propertyChangeChecks(this, _Data1, value, "Data1"))
				{
					_Data1 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _Data2;
        [DatabaseFieldName("Data2")]
		public string Data2
		{
			get {return _Data2 ;}
			set
			{
				if (propertyChangeChecks(this, _Data2, value, "Data2"))
				{
					_Data2 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _Data3;
        [DatabaseFieldName("Data3")]
		public string Data3
		{
			get {return _Data3 ;}
			set
			{
				if (propertyChangeChecks(this, _Data3, value, "Data3"))
				{
					_Data3 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _Data4;
        [DatabaseFieldName("Data4")]
		public string Data4
		{
			get {return _Data4 ;}
			set
			{
				if (propertyChangeChecks(this, _Data4, value, "Data4"))
				{
					_Data4 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _Data5;
        [DatabaseFieldName("Data5")]
		public string Data5
		{
			get {return _Data5 ;}
			set
			{
				if (propertyChangeChecks(this, _Data5, value, "Data5"))
				{
					_Data5 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _WindowsUser;
        [DatabaseFieldName("WindowsUser")]
		public string WindowsUser
		{
			get {return _WindowsUser ;}
			set
			{
				if (propertyChangeChecks(this, _WindowsUser, value, "WindowsUser"))
				{
					_WindowsUser = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _GarroraUser;
        [DatabaseFieldName("GarroraUser")]
		public string GarroraUser
		{
			get {return _GarroraUser ;}
			set
			{
				if (propertyChangeChecks(this, _GarroraUser, value, "GarroraUser"))
				{
					_GarroraUser = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        /// <summary>
        /// Bitness, OpenWindows, RemoteExceptionID and Postman are value types, so a new or
        /// unloaded object holds 0 or false for them instead of null.
        /// </summary>
        private int _Bitness;
        [DatabaseFieldName("Bitness")]
		public int Bitness
		{
			get {return _Bitness ;}
			set
			{
				if (propertyChangeChecks(this, _Bitness, value, "Bitness"))
				{
					_Bitness = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private int _OpenWindows;
        [DatabaseFieldName("OpenWindows")]
		public int OpenWindows
		{
			get {return _OpenWindows ;}
			set
			{
				if (propertyChangeChecks(this, _OpenWindows, value, "OpenWindows"))
				{
					_OpenWindows = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private bool _Postman;
        [DatabaseFieldName("Postman")]
		public bool Postman
		{
			get {return _Postman ;}
			set
			{
				if (propertyChangeChecks(this, _Postman, value, "Postman"))
				{
					_Postman = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        /// <summary>
        /// GetList(int) filters on this column, so the rows for one exception are fetched by this
        /// id.
        /// </summary>
        private int _RemoteExceptionID;
        [DatabaseFieldName("RemoteExceptionID")]
		public int RemoteExceptionID
		{
			get {return _RemoteExceptionID ;}
			set
			{
				if (propertyChangeChecks(this, _RemoteExceptionID, value, "RemoteExceptionID"))
				{
					_RemoteExceptionID = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _Application;
        [DatabaseFieldName("Application")]
		public string Application
		{
			get {return _Application ;}
			set
			{
				if (propertyChangeChecks(this, _Application, value, "Application"))
				{
					_Application = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _ApplicationVersion;
        [DatabaseFieldName("ApplicationVersion")]
		public string ApplicationVersion
		{
			get {return _ApplicationVersion ;}
			set
			{
				if (propertyChangeChecks(this, _ApplicationVersion, value, "ApplicationVersion"))
				{
					_ApplicationVersion = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _DatabaseType;
        [DatabaseFieldName("DatabaseType")]
		public string DatabaseType
		{
			get {return _DatabaseType ;}
			set
			{
				if (propertyChangeChecks(this, _DatabaseType, value, "DatabaseType"))
				{
					_DatabaseType = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _CoreVersion;
        [DatabaseFieldName("CoreVersion")]
		public string CoreVersion
		{
			get {return _CoreVersion ;}
			set
			{
				if (propertyChangeChecks(this, _CoreVersion, value, "CoreVersion"))
				{
					_CoreVersion = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _MachineName;
        [DatabaseFieldName("MachineName")]
		public string MachineName
		{
			get {return _MachineName ;}
			set
			{
				if (propertyChangeChecks(this, _MachineName, value, "MachineName"))
				{
					_MachineName = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _InternalIP;
        [DatabaseFieldName("InternalIP")]
		public string InternalIP
		{
			get {return _InternalIP ;}
			set
			{
				if (propertyChangeChecks(this, _InternalIP, value, "InternalIP"))
				{
					_InternalIP = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _ExternalIP;
        [DatabaseFieldName("ExternalIP")]
		public string ExternalIP
		{
			get {return _ExternalIP ;}
			set
			{
				if (propertyChangeChecks(this, _ExternalIP, value, "ExternalIP"))
				{
					_ExternalIP = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _OS;
        [DatabaseFieldName("OS")]
		public string OS
		{
			get {return _OS ;}
			set
			{
				if (propertyChangeChecks(this, _OS, value, "OS"))
				{
					_OS = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _Company;
        [DatabaseFieldName("Company")]
		public string Company
		{
			get {return _Company ;}
			set
			{
				if (propertyChangeChecks(this, _Company, value, "Company"))
				{
					_Company = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _ProductCode;
        [DatabaseFieldName("ProductCode")]
		public string ProductCode
		{
			get {return _ProductCode ;}
			set
			{
				if (propertyChangeChecks(this, _ProductCode, value, "ProductCode"))
				{
					_ProductCode = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _DotNetVersion;
        [DatabaseFieldName("DotNetVersion")]
		public string DotNetVersion
		{
			get {return _DotNetVersion ;}
			set
			{
				if (propertyChangeChecks(this, _DotNetVersion, value, "DotNetVersion"))
				{
					_DotNetVersion = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _SQLVersion;
        [DatabaseFieldName("SQLVersion")]
		public string SQLVersion
		{
			get {return _SQLVersion ;}
			set
			{
				if (propertyChangeChecks(this, _SQLVersion, value, "SQLVersion"))
				{
					_SQLVersion = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// A parameterless instance is a new record: the -1 id makes the other constructor skip the
		/// database read.
		/// </summary>
		public TRemoteAudit()
			: this(-1, eReadOptions.none)
		{
		}

		/// <summary>
		/// Only a positive id triggers ReadDatabase, while 0 or a negative id leaves every field at
		/// its default. Locking and history are switched off before any read takes place.
		/// </summary>
		public TRemoteAudit(Int32 ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{

            UseLockingForThisObject = false;
			_keepHistory = false;
			if (ItemID > 0)
			{
				ReadDatabase();
			}
		}

		/// <summary>
		/// Every GetList variant builds SQL text with Sql.Format, with the table name at {0}, and
		/// leaves reading, loading and sorting to GetListSQL.
		/// </summary>
		public static List<TRemoteAudit> GetList()
        {
			return TRemoteAudit.GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", TRemoteAudit.DatabaseTableName));
		}
		/// <summary>
		/// The integer id goes into the statement as a plain number, without quotes or escaping.
		/// </summary>
		public static List<TRemoteAudit> GetList(int ExceptionID)
        {
			return TRemoteAudit.GetListSQL(Sql.Format("select * from {0} where RemoteExceptionID={1} {!dad}", TRemoteAudit.DatabaseTableName,ExceptionID));
		}
        /// <summary>
        /// String filters go through EscapeLiteral before being placed inside single quotes. A null
        /// company therefore matches rows whose company is the empty string, not rows holding NULL.
        /// </summary>
        public static List<TRemoteAudit> GetList(string company)
        {
            return TRemoteAudit.GetListSQL(Sql.Format("select * from {0} where company='{1}' {!dad}", TRemoteAudit.DatabaseTableName, EscapeLiteral(company)));
        }
        /// <summary>
        /// Both values are escaped separately and must match together, and a null in either
        /// argument becomes an empty-string match.
        /// </summary>
        public static List<TRemoteAudit> GetList(string company, string productCode)
        {
            return TRemoteAudit.GetListSQL(Sql.Format("select * from {0} where company='{1}' and productCode='{2}' {!dad}", TRemoteAudit.DatabaseTableName, EscapeLiteral(company), EscapeLiteral(productCode)));
        }
        public static List<TRemoteAudit> GetListProductCode(string productCode)
        {
            return TRemoteAudit.GetListSQL(Sql.Format("select * from {0} where productcode='{1}' {!dad}", TRemoteAudit.DatabaseTableName, EscapeLiteral(productCode)));
        }
        /// <summary>
        /// top {2} limits the row count, and Order By ID Desc picks the highest ids, so a count of
        /// 10 returns the ten highest ids. GetListSQL then re-sorts those rows by DateAdded
        /// descending, so the returned order follows DateAdded, not ID.
        /// </summary>
        public static List<TRemoteAudit> GetListProductCode_Limited(string productCode, int count)
        {
            return TRemoteAudit.GetListSQL(Sql.Format("select top {2} * from {0} where productcode='{1}' {!dad} Order By ID Desc", TRemoteAudit.DatabaseTableName, EscapeLiteral(productCode), count));
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside one SQL string literal; for example
        /// a'b becomes a''b. Null becomes the empty string, so callers never format a null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// GetListStart opens the query, and GetListEnd in the finally block is handed the same
        /// container on every path, including the early return and any exception from LoadData.
        /// </summary>
        private static List<TRemoteAudit> GetListSQL(string sqlText)
        {
            TRemoteAudit retItem = new TRemoteAudit();
            List< TRemoteAudit> retList = new List< TRemoteAudit>();

            TSuperBase.DbContainer dbInfo = new TSuperBase.DbContainer();

            int lastN = -1;

            try
            {
                // dbInfo is replaced by the container GetListStart returns, so GetListEnd receives
                // that one. If GetListStart throws, GetListEnd still gets the empty container
                // created above.
                dbInfo = TSuperBase.GetListStart(sqlText, null, null, false);

                // A null reader yields an empty list instead of an exception, and the finally
                // block still runs.
                if (dbInfo.dataReader == null)
                {
                    return retList;
                }

                int numRead = 0;
                while (dbInfo.dataReader.Read())
                {
                    numRead++;

                    // A new instance per row keeps each list entry independent, and LoadData fills
                    // it from the reader's current row.
                    retItem = new TRemoteAudit();
                    retItem.LoadData(dbInfo.dataReader, false);

                    retList.Add(retItem);

                    if (lastN >= 0 && numRead >= lastN)
                    {
                        break;
                    }
                }

                // Comparing b to a sorts by DateAdded descending, newest first. List.Sort is not
                // stable, so rows with equal DateAdded come out in no guaranteed order.
                retList.Sort(delegate(TRemoteAudit a, TRemoteAudit b)
                {
                    return b.DateAdded.CompareTo(a.DateAdded);
                });
            }
            finally
            {
				TSuperBase.GetListEnd(dbInfo, null);
			}

            return retList;
        }

		/// <summary>
		/// Returns Archive, so the base delete handling takes its archive path for this type
		/// instead of a plain delete.
		/// </summary>
		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// vn carries the current version into DoUpdate and receives the new version back through
		/// ref.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
		    var cols = new ArrayList();
			int vn = VersionNumber;

            TUserInfo ui = GetUserInfo();
            // The external IP is taken from the current user info on every call, before the change
            // test. It is written to the field directly, which skips the setter's checks and
            // afterPropertyChanged. When nothing else changed and isDraft is false, the new value
            // stays in memory only.
            _ExternalIP = ui.IPAddress;

            // Columns are written only when something changed or the save is a draft. Otherwise
            // DoUpdate is not called, and ID and VersionNumber keep their values.
            if (SomethingChanged || isDraft)
			{
                //AVOID TRUNCATION ERROR (MIGHT THROW MISLEADING ERROR ABOUT DATEADDED COLUMN!)
                if (_InternalIP != null && _InternalIP.Length > 200)
                {
                    _InternalIP = _InternalIP.Substring(0, 199);
                }
                if (_ExternalIP != null && _ExternalIP.Length > 200)
                {
                    _ExternalIP = _ExternalIP.Substring(0, 199);
                }

                // These strings are the column names DoUpdate receives, and they are the same
                // names LoadDataSpecific reads back, so a rename must change both places.
                cols.Add(new columnInfo("Category", Category));
				cols.Add(new columnInfo("Message", Message));
				cols.Add(new columnInfo("SessionID", SessionID));
				cols.Add(new columnInfo("Data1", Data1));
				cols.Add(new columnInfo("Data2", Data2));
				cols.Add(new columnInfo("Data3", Data3));
				cols.Add(new columnInfo("Data4", Data4));
				cols.Add(new columnInfo("Data5", Data5));
				cols.Add(new columnInfo("WindowsUser", WindowsUser));
				cols.Add(new columnInfo("GarroraUser", GarroraUser));
				cols.Add(new columnInfo("Bitness", Bitness));
				cols.Add(new columnInfo("OpenWindows", OpenWindows));
				cols.Add(new columnInfo("Postman", this.Postman));
				cols.Add(new columnInfo("RemoteExceptionID", RemoteExceptionID));
				cols.Add(new columnInfo("Company", Company));
				cols.Add(new columnInfo("ProductCode", ProductCode));
				cols.Add(new columnInfo("DotNetVersion", DotNetVersion));
				cols.Add(new columnInfo("SQLVersion", SQLVersion));
                cols.Add(new columnInfo("Application", Application));
                cols.Add(new columnInfo("ApplicationVersion", ApplicationVersion));
                cols.Add(new columnInfo("DatabaseType", DatabaseType));
                cols.Add(new columnInfo("CoreVersion", CoreVersion));
                cols.Add(new columnInfo("MachineName", MachineName));
                cols.Add(new columnInfo("InternalIP", InternalIP));
                cols.Add(new columnInfo("ExternalIP", _ExternalIP));
                cols.Add(new columnInfo("OS", OS));

				// ID takes whatever id DoUpdate returns, and VersionNumber is set from vn only
				// after the write.
				ID = base.DoUpdate(cols, ref vn, isDraft);

				VersionNumber = vn;
			}
		}

		/// <summary>
		/// Column values are copied straight into the fields, bypassing the setters and their
		/// change checks.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
                _Category = AssignValue(_Category, dr["Category"]);
                _Message = AssignValue(_Message, dr["Message"]);
                _SessionID = AssignValue(_SessionID, dr["SessionID"]);
                _Data1 = AssignValue(_Data1, dr["Data1"]);
                _Data2 = AssignValue(_Data2, dr["Data2"]);
                _Data3 = AssignValue(_Data3, dr["Data3"]);
                _Data4 = AssignValue(_Data4, dr["Data4"]);
                _Data5 = AssignValue(_Data5, dr["Data5"]);
                _WindowsUser = AssignValue(_WindowsUser, dr["WindowsUser"]);
                _GarroraUser = AssignValue(_GarroraUser, dr["GarroraUser"]);
                _Bitness = AssignValue(_Bitness, dr["Bitness"]);
                _OpenWindows = AssignValue(_OpenWindows, dr["OpenWindows"]);
                _Postman = AssignValue(_Postman, dr["Postman"]);
                _RemoteExceptionID = AssignValue(_RemoteExceptionID, dr["RemoteExceptionID"]);
                _Company = AssignValue(_Company, dr["Company"]);
                _ProductCode = AssignValue(_ProductCode, dr["ProductCode"]);
                _DotNetVersion = AssignValue(_DotNetVersion, dr["DotNetVersion"]);
                _SQLVersion = AssignValue(_SQLVersion, dr["SQLVersion"]);
                _Application = AssignValue(_Application, dr["Application"]);
                _ApplicationVersion = AssignValue(_ApplicationVersion, dr["ApplicationVersion"]);
                _DatabaseType = AssignValue(_DatabaseType, dr["DatabaseType"]);
                _CoreVersion = AssignValue(_CoreVersion, dr["CoreVersion"]);
                _MachineName = AssignValue(_MachineName, dr["MachineName"]);
                _InternalIP = AssignValue(_InternalIP, dr["InternalIP"]);
                _ExternalIP = AssignValue(_ExternalIP, dr["ExternalIP"]);
                _OS = AssignValue(_OS, dr["OS"]);
			}
			catch (System.IndexOutOfRangeException ex)
			{
				// A column missing from the reader makes its indexer throw
				// IndexOutOfRangeException. Fields read before that column keep their new values,
				// the ones after it keep what they had, and the error is reported with the table
				// name.
				MissingColumnError(DatabaseTableName, ex.Message);
			}
		}
    }

}
