/*
 * Keeps text settings per user, section and key in a database table, marked as a data contract so
 * Section, Key, Value and UserID serialize. The lookup constructor calls GetID to find, or
 * optionally create, the row and then loads it. Read overloads return the caller's default when
 * there is no user context, no row or unparsable text; Write overloads save text through Update. A
 * userID of 0 stands for the current user in most helpers. GetList loads rows into instances, and
 * GetUsersWithSetting returns the users who hold a given key and value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using Core.Exceptions;
using System.Windows.Forms;
using System.Data.Common;
using System.Runtime.Serialization;
using Garrora.Interfaces;

namespace Garrora.Data
{
	// Item class.
    [DataContract]
	public class  TUserSetting : TBase, IIsSyncable
	{
		private int		    _UserID;
		private	string	    _Section;
		private string	    _Key;
		private	string	    _Value;
        public bool IsSendToAll { get; set; }
        
		#region Constructors
		
		public TUserSetting()
			: this( -1, eReadOptions.none )
		{
            // Only this constructor switches locking off; the ItemID and lookup constructors leave
            // UseLockingForThisObject as the base class set it.
            UseLockingForThisObject = false;
        }
		/// <summary>
		/// History is off before ReadDatabase runs; an ItemID of zero or less reads nothing.
		/// </summary>
		public TUserSetting( int ItemID, eReadOptions opt )
			: base( ItemID, opt )
		{
		    _keepHistory = false;
			if ( ItemID > 0 )
				ReadDatabase();
		}

        /// <summary>
        /// Chaining with -1 reads nothing, then GetID fills ID. The row is loaded only when one was
        /// found or created; otherwise ID stays 0.
        /// </summary>
        public TUserSetting(int userID, string section, string key, bool create, string defaultString)
            : this(-1, eReadOptions.Archived)
        {
            ID = GetID(userID, section, key, create, defaultString);
            if (_ID > 0)
                ReadDatabase();
        }
		#endregion

		[DatabaseFieldName("Section")]
        [DataMember]
		public string Section
		{
			get{ return _Section;} 
			set
			{ 
				if ( propertyChangeChecks( this, _Section, value, "Section" ) )  
				{
					_Section = value; 
					// GetCurrentMethod().Name is the setter's accessor name, "set_Section", as in
					// the other setters.
					afterPropertyChanged( System.Reflection.MethodInfo.GetCurrentMethod().Name ); 
				}
			}
		}

		[DatabaseFieldName("Key")]
        [DataMember]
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
        [DataMember]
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

        [DataMember]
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

		#region static helper methods 
        /// <summary>
        /// Returns the matching row's ID, or 0 when there is none and create is false. With create
        /// set, this object becomes the row: Add, the four fields, then Update, which stores value
        /// as the first Value. On GarroraKeyViolation the query runs again and returns what it
        /// finds, or 0. The long result is cast to int.
        /// </summary>
        public int GetID(int userID, string section, string key, bool create, string value)
        {
            string sql = Sql.Format("select ID from UserSetting where [UserID] = {0} AND [Section] = '{1}' AND [Key] = '{2}' {!deleted} {!draft}"
                    , userID, section, key);
            long? idd = Sql.ExecuteGetFirstValue(sql);
            if (!idd.HasValue)
            {
                if (create)
                {
                    try
                    {
                        Add();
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
                        return (int)idd.Value;
                    }
                }
                else
                    return 0;
            }
            return (int)idd.Value;
        }

        /// <summary>
        /// A userID of 0 becomes the current user's ID. Lookup uses create false, so no row is
        /// added.
        /// </summary>
        public static bool SettingExists(string section, string key, int userID = 0)
        {
            if (userID == 0)
                userID = TBase.GetUserInfo().UserID;

            return new TUserSetting(userID, section, key, false, "").ID != 0;
        }

        /// <summary>
        /// When TContext.Current.UserInfo is null, this writes a console note and returns
        /// defaultValue before any lookup. Otherwise a missing row or text that DateTime.TryParse
        /// rejects in the current culture also gives defaultValue.
        /// </summary>
        public static DateTime Read(string section, string key, DateTime defaultValue, int userID = 0)
        {
            if (TContext.Current.UserInfo == null)
            {
                Console.WriteLine("An attempt was made to read TUserSetting before UserInfo set. Default value used. Section: [{0}] Key [{1}]", section, key);
                return defaultValue;
            }

            if (userID == 0)
                userID = TBase.GetUserInfo().UserID;

            TUserSetting p = new TUserSetting(userID, section, key, false, defaultValue.ToString());
            if (p.ID == 0)
                return defaultValue;
            DateTime temp;
            if (DateTime.TryParse(p.Value, out temp))
                return Convert.ToDateTime(p.Value);
            else
                return defaultValue;
        }

        /// <summary>
        /// With the optional arguments, Read("GENERAL", key) looks up the current user and returns
        /// "" when the row is missing. A found row returns its text unchanged.
        /// </summary>
        public static string Read(string section, string key, string defaultValue = "", int userID = 0)
        {
            if (TContext.Current.UserInfo == null)
            {
                Console.WriteLine("An attempt was made to read TUserSetting before UserInfo set. Default value used. Section: [{0}] Key [{1}]", section, key);
                return defaultValue;
            }

            if (userID == 0)
                userID = TBase.GetUserInfo().UserID;
            TUserSetting p = new TUserSetting(userID, section, key, false, defaultValue);
            if (p.ID == 0)
                return defaultValue;
            return p.Value;
        }

        /// <summary>
        /// Takes the user explicitly and skips both the UserInfo check and the 0-to-current-user
        /// swap, so a userID of 0 is looked up as given.
        /// </summary>
        public static string Read(int userID, string section, string key, string defaultValue)
        {
            TUserSetting p = new TUserSetting(userID, section, key, false, defaultValue);
            if (p.ID == 0)
                return defaultValue;
            return p.Value;
        }

        /// <summary>
        /// After the UserInfo check and user swap, stored "42" returns 42, while "abc" or a missing
        /// row returns defaultValue.
        /// </summary>
        public static int Read(string section, string key, int defaultValue, int userID = 0)
        {
            if (TContext.Current.UserInfo == null)
            {
                Console.WriteLine("An attempt was made to read TUserSetting before UserInfo set. Default value used. Section: [{0}] Key [{1}]", section, key);
                return defaultValue;
            }

            if (userID == 0)
                userID = TBase.GetUserInfo().UserID;

            TUserSetting p = new TUserSetting(userID, section, key, false, defaultValue.ToString());
            if (p.ID == 0)
                return defaultValue;
            int temp;
            if (Int32.TryParse(p.Value, out temp))
                return Convert.ToInt32(p.Value);
            else
                return defaultValue;
        }

        /// <summary>
        /// Write(bool) stores "True" or "False", which Boolean.TryParse accepts, so a written bool
        /// reads back. Other text returns defaultValue.
        /// </summary>
        public static bool Read(string section, string key, bool defaultValue, int userID = 0)
        {
            if (TContext.Current.UserInfo == null)
            {
                Console.WriteLine("An attempt was made to read TUserSetting before UserInfo set. Default value used. Section: [{0}] Key [{1}]", section, key);
                return defaultValue;
            }

            if (userID == 0)
                userID = TBase.GetUserInfo().UserID;

            TUserSetting p = new TUserSetting(userID, section, key, false, defaultValue.ToString());
            if (p.ID == 0)
                return defaultValue;
            bool temp;
            if (Boolean.TryParse(p.Value, out temp))
                return Convert.ToBoolean(p.Value);
            else
                return defaultValue;
        }

        /// <summary>
        /// Parses with Decimal.TryParse in the current culture, matching Write(decimal)'s ToString.
        /// Unparsable text returns defaultValue.
        /// </summary>
        public static decimal Read(string section, string key, decimal defaultValue, int userID = 0)
        {
            if (TContext.Current.UserInfo == null)
            {
                Console.WriteLine("An attempt was made to read TUserSetting before UserInfo set. Default value used. Section: [{0}] Key [{1}]", section, key);
                return defaultValue;
            }

            if (userID == 0)
                userID = TBase.GetUserInfo().UserID;

            TUserSetting p = new TUserSetting(userID, section, key, false, defaultValue.ToString());
            if (p.ID == 0)
                return defaultValue;
            decimal temp;
            if (Decimal.TryParse(p.Value, out temp))
                return Convert.ToDecimal(p.Value);
            else
                return defaultValue;
        }

        /// <summary>
        /// There is no UserInfo check here; userID 0 becomes GetUserInfo().UserID. create is true,
        /// so GetID adds a missing row holding value; for an existing row the initializer and
        /// Update store the new value.
        /// </summary>
        public static void Write(string section, string key, string value, int userID = 0)
        {
            if (userID == 0)
                userID = TBase.GetUserInfo().UserID;

            new TUserSetting(userID, section, key, true, value)
            {
                Value = value
            }.Update();
        }

        /// <summary>
        /// The int, decimal and DateTime overloads pass 0, so they write for the current user; only
        /// the string and bool overloads take a userID.
        /// </summary>
        public static void Write(string section, string key, int value)
        {
            Write(section, key, value.ToString (), 0);
        }

        public static void Write(string section, string key, bool value, int userID = 0)
        {
            Write(section, key, value.ToString(), userID);
        }

        public static void Write(string section, string key, decimal value)
        {
            Write(section, key, value.ToString(), 0);
        }

        public static void Write(string section, string key, DateTime value)
        {
            Write(section, key, value.ToString(), 0);
        }

		public static List<TUserSetting> GetList()
		{
			return GetList(Sql.Format("select * from {0} where 1=1 {!deleted} {!draft}",DatabaseTableName));
		}
        
		/// <summary>
		/// Public, so callers can run their own query. Each row becomes an instance, a null reader
		/// returns the empty list, GetListEnd runs in finally, and with iMax at -1 every row is
		/// read.
		/// </summary>
		public static List<TUserSetting> GetList( String sqlText )
		{
			TUserSetting s = new TUserSetting();
			List<TUserSetting> list = new List<TUserSetting>();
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
					s = new TUserSetting();
					s.LoadData( dbC.dataReader);
					list.Add(s);
					if ( iMax >= 0 && iCount >= iMax )
						break;
				}
			}
			finally{ GetListEnd( dbC ); }
			return list;
		}

        /// <summary>
        /// Joins UserSetting to User on UserID, and User to Contact on ForeignID. It matches on Key
        /// and Value in any section and keeps only users whose contact is neither archived nor
        /// deleted; results load as TUser through GetList&lt;TUser&gt;.
        /// </summary>
        public static List<TUser> GetUsersWithSetting(string Key, string value)
        {
            return GetList<TUser>(Sql.Format("Select U.* From ([UserSetting] As US inner Join(Select * From[User] Where 1 = 1) As U On U.ID = US.UserID) Inner Join(Select ID, Archived, Deleted From[Contact]) As C On C.ID = U.ForeignID Where[Key] = '{0}' And Value = '{1}' and C.Archived = {false} and C.Deleted = {false}", Key, value));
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
		/// Writes only when something changed or a draft is saved. DoUpdate returns the row ID,
		/// stored back into ID, and updates the version by reference.
		/// </summary>
		protected override void UpdateSpecific( bool isDraft, int previousID )
		{
			ArrayList paramList = new ArrayList();
			int ver = VersionNumber;
			if (SomethingChanged || isDraft)
			{
				paramList.Add(new columnInfo("UserID",UserID)); 
				paramList.Add(new columnInfo("Section",Section)); 
				paramList.Add(new columnInfo("Key",Key)); 
				paramList.Add(new columnInfo("Value",Value)); 
				ID = DoUpdate( paramList, ref ver, isDraft);
				VersionNumber = ver;
			}
		}

		/// <summary>
		/// Each field gets its column through AssignValue. A missing column throws
		/// IndexOutOfRangeException from the reader, which is reported through MissingColumnError;
		/// later fields keep their old values.
		/// </summary>
		protected override	 void LoadDataSpecific( DbDataReader dr )
		{
			try
			{
				_UserID  = AssignValue(_UserID,dr["UserID"]);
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
		/// Read once per type from TConst.ObjectMetadata and handed to the base class by the two
		/// overrides above.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[ typeof(TUserSetting) ].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[ typeof(TUserSetting) ].FriendlyName;

        /// <summary>
        /// Section names shared by the per-user settings.
        /// </summary>
        public static class eGeneral
        {
            public const string GENERAL = "GENERAL";
        }

        public static class eCRM
        {
            public const string CRM = "CRM";
        }

        public static class eSMTP
        {
            public const string EMAIL = "EMAIL";
        }
	}
}
