/*
 * Holds one text setting per machine, user, section and key in a database table, with typed
 * helpers that read and write it for the current machine and user. Every helper goes through the
 * lookup constructor, which calls GetID to find the row's ID, creating the row when asked, and
 * then loads the row if an ID came back. Read overloads turn a missing row or unparsable text into
 * the caller's default. Write overloads convert the value to text and save it with Update. GetList
 * turns query results into instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using Core.Exceptions;
using System.Windows.Forms;
using System.Data.Common;


namespace Garrora.Data
{
	// Item class.
	public class TUserMachineSetting : TBase
	{
		private int		    _UserID;
		private string	    _Machine;
		private string	    _Section;
		private string	    _Key;
        private	string	    _Value;
        
		#region Constructors
		
		public TUserMachineSetting()
			: this( -1, eReadOptions.none )
		{
		}
		/// <summary>
		/// Every constructor chains here, so locking and history are off for all instances; a
		/// positive ItemID loads that row at once.
		/// </summary>
		public TUserMachineSetting( int ItemID, eReadOptions opt )
			: base( ItemID, opt )
		{
		    UseLockingForThisObject = false;
		    _keepHistory = false;
			if ( ItemID > 0 )
				ReadDatabase();
		}

        /// <summary>
        /// Chaining with -1 reads nothing, then GetID fills ID. The row is loaded only when GetID
        /// found or created it; a missing setting leaves ID at 0 and the fields empty.
        /// </summary>
        public TUserMachineSetting(string machine,int userID, string section, string key, bool create,  string defaultString)
            : this(-1, eReadOptions.Archived)
        {
            ID = GetID(machine,userID, section, key, create, defaultString);
            if (_ID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// Same lookup as the constructor above, with the machine taken from
        /// Environment.MachineName.
        /// </summary>
        public TUserMachineSetting(int userID, string section, string key, bool create, string defaultString)
            : this(-1, eReadOptions.Archived)
        {
            ID = GetID(Environment.MachineName, userID, section, key, create, defaultString);
            if (_ID > 0)
                ReadDatabase();
        }
		#endregion

		[DatabaseFieldName("Section")]
		public string Section
		{
			get{ return _Section;} 
			set
			{ 
				if ( propertyChangeChecks( this, _Section, value, "Section" ) )  
				{
					_Section = value; 
					// GetCurrentMethod().Name here is the accessor name, "set_Section", as in the
					// other setters.
					afterPropertyChanged( System.Reflection.MethodInfo.GetCurrentMethod().Name ); 
				}
			}
		}

		[DatabaseFieldName("Key")]
		public string Key
		{
			get{ return _Key;} 
			set
			{ 
				if ( propertyChangeChecks( this, _Key, value, "Key" ) )  
				{
					_Key = value; 
					afterPropertyChanged( System.Reflection.MethodInfo.GetCurrentMethod().Name ); 
				}
			}
		}

		[DatabaseFieldName("Value")]
		public string Value
		{
			get{ return _Value;} 
			set
			{ 
				if ( propertyChangeChecks( this, _Value, value, "Value" ) )  
				{
					_Value = value; 
					afterPropertyChanged( System.Reflection.MethodInfo.GetCurrentMethod().Name ); 
				}
			}
		}

		public int UserID
		{
			get{ return _UserID;} 
			set
			{ 
				if ( propertyChangeChecks( this, _UserID, value, "UserID" ) )  
				{
					_UserID = value; 
					afterPropertyChanged( System.Reflection.MethodInfo.GetCurrentMethod().Name ); 
				}
			}
		}

        [DatabaseFieldName("Machine")]
        public string Machine
        {
            get { return _Machine; }
            set
            {
                if (propertyChangeChecks(this, _Machine, value, "Machine"))
                {
                    _Machine = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

		#region static helper methods
        /// <summary>
        /// Returns the matching row's ID, or 0 when there is none and create is false. With create
        /// set, this object becomes the new row: Add, then the five fields, then Update, which
        /// stores value as the first Value. If that raises GarroraKeyViolation, the same query runs
        /// again and returns its ID, or 0 if still nothing matches. The long from the query is cast
        /// to int.
        /// </summary>
        public int GetID(string machine, int userID, string section, string key, bool create, string value)
        {
            string sql = Sql.Format("select ID from UserMachineSetting where [Machine] = '{0}' AND [UserID] = {1} AND [Section] = '{2}' AND [Key] = '{3}' {!deleted} {!draft}", machine, userID, section, key);
            long? idd = Sql.ExecuteGetFirstValue(sql);
            if (!idd.HasValue)
            {
                if (create)
                {
                    try
                    {
                        Add();
                        Machine = machine;
                        UserID = userID;
                        Section = section;
                        Key = key;
                        Value = value;
                        Update();
                        return ID;
                    }
                    catch (GarroraKeyViolation)
                    {
                        idd = Sql.ExecuteGetFirstValue(sql);
                        if (!idd.HasValue)
                            return 0;
                        return(int)idd.Value;
                    }
                }
                else
                    return 0;
            }
            return (int)idd.Value;
        }


        /// <summary>
        /// Looks up with create false, so no row is added; an ID of 0 means the setting is absent.
        /// </summary>
        public static bool SettingExists(string section, string key)
        {
            return new TUserMachineSetting(Environment.MachineName, TBase.GetUserInfo().UserID,section, key, false, "").ID != 0;
        }

        /// <summary>
        /// A missing row gives defaultValue. A found row returns its stored text, even when that
        /// text is empty.
        /// </summary>
        public static string Read(string section, string key, string defaultValue)
        {
            TUserMachineSetting p = new TUserMachineSetting(Environment.MachineName, TBase.GetUserInfo().UserID, section, key, false, defaultValue);
            if (p.ID == 0)
                return defaultValue;
            return p.Value;
        }

        /// <summary>
        /// The stored text goes through Int32.TryParse: "42" returns 42, while "abc" or a missing
        /// row returns defaultValue. defaultValue.ToString() only reaches GetID, which does not use
        /// it when create is false.
        /// </summary>
        public static int Read(string section, string key, int defaultValue)
        {
            TUserMachineSetting p = new TUserMachineSetting(Environment.MachineName, TBase.GetUserInfo().UserID, section, key, false, defaultValue.ToString());
            if (p.ID == 0)
                return defaultValue;
            int temp;
            if (Int32.TryParse(p.Value, out temp))
                return Convert.ToInt32(p.Value);
            else
                return defaultValue;
        }

        /// <summary>
        /// Write(bool) stores true.ToString(), which is "True"; Boolean.TryParse accepts it, so a
        /// written bool reads back.
        /// </summary>
        public static bool Read(string section, string key, bool defaultValue)
        {
            TUserMachineSetting p = new TUserMachineSetting(Environment.MachineName, TBase.GetUserInfo().UserID, section, key, false, defaultValue.ToString());
            if (p.ID == 0)
                return defaultValue;
            bool temp;
            if (Boolean.TryParse(p.Value, out temp))
                return Convert.ToBoolean(p.Value);
            else
                return defaultValue;
        }

        /// <summary>
        /// The TryParse here and the ToString in Write(decimal) both use the current culture. Text
        /// that does not parse returns defaultValue.
        /// </summary>
        public static decimal Read(string section, string key, decimal defaultValue)
        {
            TUserMachineSetting p = new TUserMachineSetting(Environment.MachineName, TBase.GetUserInfo().UserID, section, key, false, defaultValue.ToString());
            if (p.ID == 0)
                return defaultValue;
            decimal temp;
            if (Decimal.TryParse(p.Value, out temp))
                return Convert.ToDecimal(p.Value);
            else
                return defaultValue;
        }

        /// <summary>
        /// DateTime values round-trip through DateTime.ToString and TryParse in the current
        /// culture. Unparsable text returns defaultValue.
        /// </summary>
        public static DateTime Read(string section, string key, DateTime defaultValue)
        {
            TUserMachineSetting p = new TUserMachineSetting(Environment.MachineName, TBase.GetUserInfo().UserID, section, key, false, defaultValue.ToString());
            if (p.ID == 0)
                return defaultValue;
            DateTime temp;
            if (DateTime.TryParse(p.Value, out temp))
                return Convert.ToDateTime(p.Value);
            else
                return defaultValue;
        }

        /// <summary>
        /// create is true, so GetID adds a missing row holding value. For a row that already
        /// existed, the assignment and Update below store the new value.
        /// </summary>
        public static void Write(string section, string key, string value)
        {
            TUserMachineSetting p = new TUserMachineSetting(Environment.MachineName, TBase.GetUserInfo().UserID, section, key, true, value);
            p.Value = value;
            p.Update();
        }

        /// <summary>
        /// The int, bool, decimal and DateTime overloads store ToString() text, which the matching
        /// Read overload parses back.
        /// </summary>
        public static void Write(string section, string key, int value)
        {
            Write(section, key, value.ToString());
        }

        public static void Write(string section, string key, bool value)
        {
            Write(section, key, value.ToString());
        }

        public static void Write(string section, string key, decimal value)
        {
            Write(section, key, value.ToString());
        }

        public static void Write(string section, string key, DateTime value)
        {
            Write(section, key, value.ToString());
        }

        /// <summary>
        /// Matches rows for any machine and user with the given section and key.
        /// </summary>
        public static List<TUserMachineSetting> GetList(string section, string key)
        {
            return GetList(Sql.Format("select * from {0} where [Section]='{1}' AND [Key]='{2}' {!deleted} {!draft}", DatabaseTableName,section, key));
        }

        public static List<TUserMachineSetting> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!deleted} {!draft}", DatabaseTableName));
        }

        /// <summary>
        /// Each row becomes a new instance. A null reader returns the empty list, and GetListEnd
        /// runs in finally even then. With iMax at -1 every row is read.
        /// </summary>
        private static List<TUserMachineSetting> GetList(string sqlText)
		{
			TUserMachineSetting s = new TUserMachineSetting();
			List<TUserMachineSetting> list = new List<TUserMachineSetting>();
			TSuperBase.DbContainer dbC = null;
			int iMax = -1;
			try
			{
				dbC = GetListStart( sqlText );
				if (dbC.dataReader == null)
					return list;
				int iCount = 0;
				while (dbC.dataReader.Read()) 
				{
					iCount++;
					s = new TUserMachineSetting();
					s.LoadData( dbC.dataReader );
					list.Add(s);
					if ( iMax >= 0 && iCount >= iMax )
						break;
				}
			}
			finally{ GetListEnd( dbC ); }
			return list;
		}

        #endregion

        /// <summary>
        /// Tells the base class to use its Archive delete method for this type.
        /// </summary>
        protected override eDeleteMethod DeleteMethod() 
		{ 
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// Writes only when something changed or a draft is saved. DoUpdate updates the version by
		/// reference and returns the row ID, which is stored back into ID.
		/// </summary>
		protected override void UpdateSpecific( bool isDraft, int previousID )
		{
			ArrayList paramList = new ArrayList();
			int ver = VersionNumber;
			if (SomethingChanged || isDraft)
			{
				paramList.Add(new columnInfo("UserID",UserID)); 
				paramList.Add(new columnInfo("Machine",Machine)); 
				paramList.Add(new columnInfo("Section",Section)); 
				paramList.Add(new columnInfo("Key",Key)); 
				paramList.Add(new columnInfo("Value",Value)); 
				ID = DoUpdate( paramList, ref ver, isDraft);
				VersionNumber = ver;
			}
		}

		/// <summary>
		/// Each field gets its column through AssignValue. A missing column makes the reader's name
		/// indexer throw IndexOutOfRangeException, which is passed to MissingColumnError; fields
		/// after that column keep their old values.
		/// </summary>
		protected override	 void LoadDataSpecific( DbDataReader dr )
		{
			try
			{
				_UserID  = AssignValue(_UserID,dr["UserID"]);
                _Machine = AssignValue(_Section, dr["Machine"]);
				_Section = AssignValue(_Section,dr["Section"]);
				_Key     = AssignValue(_Key    ,dr["Key"    ]);
				_Value   = AssignValue(_Value  ,dr["Value"  ]);
			}
			catch (IndexOutOfRangeException e )
			{
				MissingColumnError( DatabaseTableName, e.Message );
			}			
		}

		protected override string GetObjectFriendlyName{get{return FriendlyName;}}
		protected override string GetDatabaseTableName {get{return DatabaseTableName;}}
		/// <summary>
		/// Read once per type from TConst.ObjectMetadata and exposed to the base class through the
		/// two overrides above.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[ typeof(TUserMachineSetting) ].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[ typeof(TUserMachineSetting) ].FriendlyName;
	}
}
