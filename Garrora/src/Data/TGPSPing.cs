/*
 * Maps one location ping onto a TBase record: a latitude and longitude, optional accuracy and
 * speed, a user ID and a timestamp. Setters feed the change tracking that UpdateSpecific checks
 * before it writes, and LoadDataSpecific fills the fields directly from a reader. User turns the
 * user ID into a TUser in one of two ways, depending on the application flavour, and caches the
 * result even when that result is null. UserName builds on User. GetList and GetListSQL read rows
 * through the shared reader loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

using Core;
using Core.Exceptions;

namespace Garrora.Data
{
    public class TGPSPing : TBase
    {
        /// <summary>
        /// Resolved once from the shared metadata at type initialization and exposed to TBase
        /// through the overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TGPSPing)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TGPSPing)].FriendlyName;
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
        
		#region Include Contents of DatabaseColumns.cs
        private decimal _Latitude;
        private decimal _Longitude;
        /// <summary>
        /// Accuracy and Speed are nullable, unlike the coordinates, so a ping may carry neither.
        /// </summary>
        private Nullable<decimal> _Accuracy;
        private int _UserID;
        private Nullable<decimal> _Speed;
        private DateTime _PingDateTime;             
        #endregion
        #region Cached Objects
        
        /// <summary>
        /// Holds the resolved user, possibly null, once User_CACHED is true.
        /// </summary>
        private TUser _User;
        
        #endregion
        #region Cached Object (CACHED) flags

        [GarroraCacheFlag]
        public bool User_CACHED;
        #endregion

		/// <summary>
		/// Each setter stores the value only when propertyChangeChecks allows it, then passes the
		/// setter's reflected name, such as set_Latitude, to afterPropertyChanged.
		/// </summary>
		public decimal Latitude
        {
            get { return _Latitude; }
            set
            {
                if (propertyChangeChecks(this, _Latitude, value))
                {
                    _Latitude = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal Longitude
        {
            get { return _Longitude; }
            set
            {
                if (propertyChangeChecks(this, _Longitude, value))
                {
                    _Longitude = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public Nullable<decimal> Accuracy
        {
            get { return _Accuracy; }
            set
            {
                if (propertyChangeChecks(this, _Accuracy, value))
                {
                    _Accuracy = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int UserID
        {
            get { return _UserID; }
            set
            {
                if (propertyChangeChecks(this, _UserID, value))
                {
                    _UserID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public Nullable<decimal> Speed
        {
            get { return _Speed; }
            set
            {
                if (propertyChangeChecks(this, _Speed, value))
                {
                    _Speed = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime PingDateTime
        {
            get { return _PingDateTime; }
            set
            {
                if (propertyChangeChecks(this, _PingDateTime, value))
                {
                    _PingDateTime = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no user resolves; reading it runs and caches the User
        /// lookup.
        /// </summary>
        public String UserName
        {
            get { if (User == null) return ""; return User.DisplayName; }
        }
        #region Non-database, calculated properties
        public TUser User
        {
            get
            {
                // Once the user is resolved, even to null, the result is reused until User_CACHED
                // is cleared.
                if (!User_CACHED)
                {
                    // Cleared first, so a failed lookup cannot leave an earlier user in place.
                    _User = null;
                    try
                    {
                        // A UserID of zero or below leaves _User null.
                        if (UserID > 0)
                        {
                            // In the VanSales flavour, UserID is matched against _SKYNET_ClientID
                            // together with this ping's SkyNet_DatabaseGUID to find the local User
                            // row. That row's ID is then loaded as an active user with
                            // LookupUserName switched off. If no row matches, GetValueOrDefault
                            // turns the result into ID 0.
                            if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.VanSales)
                            {
                               int id = Sql.ExecuteGetFirstValue(Sql.Format("Select ID from [User] where _SKYNET_DatabaseGUID = '{0}' And _SKYNET_ClientID = '{1}' {!dad}", SkyNet_DatabaseGUID, UserID)).GetValueOrDefault();
                                _User = new TUser(id, eReadOptions.Active);
                                _User.LookupUserName = false;
                            }
                            else
                            {
                                // Other flavours load UserID directly with the Any_USE_WITH_CARE
                                // read option rather than Active.
                                _User = new TUser(UserID, eReadOptions.Any_USE_WITH_CARE);
                            }
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }

                    // Set after the try block, so a RecordNotFoundException still caches null; any
                    // other exception escapes and leaves the flag false.
                    User_CACHED = true;
                }
                return _User;
            }
        }
        #endregion

        #region Constructors
        public TGPSPing() : this(-1, eReadOptions.none) { }
        /// <summary>
        /// Only a positive ID triggers ReadDatabase, after history has been disabled.
        /// </summary>
        public TGPSPing(Int32 ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion
        
        #region Retrieving the lists
        public static List<TGPSPing> GetList()
        {
            return GetListSQL(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// Restricts the list to pings that carry the given _SKYNET_DatabaseGUID, with {!dad}
        /// expanded by Sql.Format.
        /// </summary>
        public static List<TGPSPing> GetList(String dbguid)
        {
            return GetListSQL(Sql.Format("select * from {0} WHERE _SKYNET_DatabaseGUID = '{1}' {!dad}", DatabaseTableName, dbguid));
        }

        /// <summary>
        /// Public, unlike the loaders in the sibling classes, so callers can pass their own SELECT;
        /// the result must include every column LoadDataSpecific reads. A null reader gives an
        /// empty list, and with howMany at -1 every row is read. GetListEnd runs in finally even
        /// when loading throws.
        /// </summary>
        public static List<TGPSPing> GetListSQL(String sqlText)
        {
            TGPSPing obj = new TGPSPing();
            List<TGPSPing> output = new List<TGPSPing>();

            DbContainer db = new DbContainer();
            int howMany = -1;

            try
            {
                db = GetListStart(sqlText);

                if (db.dataReader == null) return output;

                int i = 0;
                while (db.dataReader.Read())
                {
                    i++;
                    obj = new TGPSPing();
                    obj.LoadData(db.dataReader);
                    output.Add(obj);
                    if (howMany >= 0 && i >= howMany) break;
                }
            }
            finally
            {
                GetListEnd(db);
            }
            return output;
        }
        #endregion

        /// <summary>
        /// Returns Archive, so TBase archives these records instead of deleting them.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod() { return TBase.eDeleteMethod.Archive; }

        /// <summary>
        /// Writes only when something changed or a draft is being saved; the ID and the version
        /// number come back from DoUpdate.
        /// </summary>
        protected override void UpdateSpecific(Boolean isDraft, int previousID)
        {
            ArrayList Fields = new ArrayList();
            int VN = VersionNumber;
            if (SomethingChanged || isDraft)
            {
				Fields.Add(new columnInfo("Latitude", Latitude));
				Fields.Add(new columnInfo("Longitude", Longitude));
				Fields.Add(new columnInfo("Accuracy", Accuracy));
				Fields.Add(new columnInfo("UserID", UserID));
				Fields.Add(new columnInfo("Speed", Speed));
				Fields.Add(new columnInfo("PingDateTime", PingDateTime));				
                ID = DoUpdate(Fields, ref VN, isDraft);
                VersionNumber = VN;
            }
        }

        /// <summary>
        /// A missing column throws IndexOutOfRangeException, which is reported through
        /// MissingColumnError; fields assigned before it keep their new values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
          		_Latitude = AssignValue(_Latitude, dr["Latitude"]);
          		_Longitude = AssignValue(_Longitude, dr["Longitude"]);
          		_Accuracy = AssignValue(_Accuracy, dr["Accuracy"]);
          		_UserID = AssignValue(_UserID, dr["UserID"]);
          		_Speed = AssignValue(_Speed, dr["Speed"]);
          		_PingDateTime = AssignValue(_PingDateTime, dr["PingDateTime"]);
            }
            catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
        }
    }
}
