/*
 * Records which incoming sync messages have been handled, keeping one row per message type,
 * sending device, object version and object sync identifier.
 * SkynetMessageToGarroraJobsMessageStateHistory looks a message up by those four values and either
 * saves the matching row again or adds a new one, reporting which happened. Rows are read through
 * LoadDataSpecific, either by ID in the constructor or in bulk through GetList. They are written
 * through UpdateSpecific, which hands this type's columns to DoUpdate.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections;
using Garrora;
using System.Runtime.Serialization;

namespace Garrora.Data
{

    [DataContract]
    public class GalbeZoJobsMessageStateHistory : TBase
    {

        #region GetObjectFriendlyName

                /// <summary>
                /// Both names are looked up once, by this type, in the shared metadata, and the
                /// overrides below return them to the base class.
                /// </summary>
                public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoJobsMessageStateHistory)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoJobsMessageStateHistory)].FriendlyName;
		
		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}

		protected override string GetDatabaseTableName
        {
			get { return DatabaseTableName;}
		}
        #endregion
        #region Properties

        /// <summary>
        /// ID -1 means nothing is read, so the object starts empty, ready for Add or LoadData.
        /// </summary>
        public GalbeZoJobsMessageStateHistory() : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// Only a positive ID triggers a read, and history keeping is switched off before it.
        /// </summary>
        public GalbeZoJobsMessageStateHistory(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();

            }
        }

        /// <summary>
        /// Returns true when a row for the same type, device, version and sync GUID already exists,
        /// false when one had to be created; the record is saved in both cases. A matched row keeps
        /// its stored values, while a new row takes its fields from the message, EngineerPlanningID
        /// coming from ForeignID.
        /// </summary>
        public static bool SkynetMessageToGarroraJobsMessageStateHistory(TSkynetMessage msg)
        {
            bool found;
            // A null result, meaning no matching row, selects the insert branch below.
            int? _id = Sql.ExecuteGetFirstValue(Sql.Format("select id from GarroraJobsMessageStateHistory where messageType = '{0}' and FromDeviceGUID = '{1}' and ObjectVersionGUID = '{2}' and ObjectSyncGUID = '{3}' {!dad}", QuoteLiteral(msg.MessageType), QuoteLiteral(msg.FromDeviceDBGUID), QuoteLiteral(msg.ForeignVersionGUID), QuoteLiteral(msg.ForeignGUID)));

            GalbeZoJobsMessageStateHistory h;
            if (_id.HasValue)
            {
                h = new GalbeZoJobsMessageStateHistory(_id.Value, eReadOptions.Active);
                // Forcing SomethingChanged makes UpdateSpecific write the columns although no
                // property was altered.
                h.SomethingChanged = true;
                found = true;
            }
            else
            {
                h = new GalbeZoJobsMessageStateHistory();
                h.Add();
                h.FromDeviceGUID = msg.FromDeviceDBGUID;
                h.ObjectVersionGUID = msg.ForeignVersionGUID;
                h.ObjectSyncGUID = msg.ForeignGUID;
                h.MessageType = msg.MessageType;
                h.EngineerPlanningID = msg.ForeignID;
                h.Message = msg.Message;
                found = false;
            }
            h.Update();


            return found;

        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null stays null.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion 

        #region GetList

        public static List<GalbeZoJobsMessageStateHistory> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// Builds one fresh object per result row. GetListEnd in the finally block releases the
        /// reader even on the early return, which yields an empty list when GetListStart gave no
        /// reader.
        /// </summary>
        public static List<GalbeZoJobsMessageStateHistory> GetList(string sqlText)
        {
            GalbeZoJobsMessageStateHistory _obj = new GalbeZoJobsMessageStateHistory();

            List<GalbeZoJobsMessageStateHistory> _list = new List<GalbeZoJobsMessageStateHistory>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            // A negative maxCount means no row limit; a value n would stop after n rows.
            int maxCount = -1;
            try
            {
                dbc = GetListStart(sqlText);
                if (dbc.dataReader == null)
                {
                    return _list;
                }

                int mainCount = 0;
                while (dbc.dataReader.Read())
                {
                    mainCount++;
                    _obj = new GalbeZoJobsMessageStateHistory();
                    _obj.LoadData(dbc.dataReader);
                    _list.Add(_obj);

                    if (maxCount >= 0 && mainCount >= maxCount)
                    {
                        break;
                    }
                }
            }
            finally
            {
                GetListEnd(dbc);
            }
            return _list;
        }

        #endregion

        #region DeleteMethod

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        #endregion

        #region UpdateSpecific

        /// <summary>
        /// Nothing is written unless a property changed or the save is a draft. vern is passed by
        /// reference so DoUpdate can return the new version number, and ID takes DoUpdate's result,
        /// which gives a newly added record its ID.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();

            int vern = VersionNumber;
            
            if (SomethingChanged || isDraft)
            {

                columns.Add(new columnInfo("EngineerPlanningID", EngineerPlanningID));
                columns.Add(new columnInfo("FromDeviceGUID", FromDeviceGUID));
                columns.Add(new columnInfo("MessageType", MessageType));
                columns.Add(new columnInfo("Message", Message));
                columns.Add(new columnInfo("ObjectVersionGUID", ObjectVersionGUID));
                columns.Add(new columnInfo("ObjectSyncGUID", ObjectSyncGUID));

                ID = DoUpdate(columns, ref vern, isDraft);
                VersionNumber = vern;
            }
        }
        #endregion

        #region LoadDataSpecific

        /// <summary>
        /// Writes the backing fields rather than the properties, so loading bypasses the change
        /// checks. A column absent from the result makes the reader throw IndexOutOfRangeException,
        /// which is reported through MissingColumnError.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _EngineerPlanningID = AssignValue(_EngineerPlanningID, dr["EngineerPlanningID"]);
                _FromDeviceGUID = AssignValue(_FromDeviceGUID, dr["FromDeviceGUID"]);
                _MessageType = AssignValue(_MessageType, dr["MessageType"]);
                _Message = AssignValue(_Message, dr["Message"]);
                _ObjectVersionGUID = AssignValue(_ObjectVersionGUID, dr["ObjectVersionGUID"]);
                _ObjectSyncGUID = AssignValue(_ObjectSyncGUID, dr["ObjectSyncGUID"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        #endregion 
		
		/// <summary>
		/// Each setter stores the value only when propertyChangeChecks accepts it, then calls
		/// afterPropertyChanged with the setter's own method name, here set_EngineerPlanningID.
		/// </summary>
		private int _EngineerPlanningID;
        [DataMember]
        public int EngineerPlanningID
        {
            get { return _EngineerPlanningID; }
            set { if (propertyChangeChecks(this, _EngineerPlanningID, value, "EngineerPlanningID")) { _EngineerPlanningID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		private string _FromDeviceGUID;
        [DataMember]
        public string FromDeviceGUID
        {
            get { return _FromDeviceGUID; }
            set { if (propertyChangeChecks(this, _FromDeviceGUID, value, "FromDeviceGUID")) { _FromDeviceGUID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		private string _MessageType;
        [DataMember]
        public string MessageType
        {
            get { return _MessageType; }
            set { if (propertyChangeChecks(this, _MessageType, value, "MessageType")) { _MessageType = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		private string _Message;
        [DataMember]
        public string Message
        {
            get { return _Message; }
            set { if (propertyChangeChecks(this, _Message, value, "Message")) { _Message = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		private string _ObjectVersionGUID;
        [DataMember]
        public string ObjectVersionGUID
        {
            get { return _ObjectVersionGUID; }
            set { if (propertyChangeChecks(this, _ObjectVersionGUID, value, "ObjectVersionGUID")) { _ObjectVersionGUID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		private string _ObjectSyncGUID;
        [DataMember]
        public string ObjectSyncGUID
        {
            get { return _ObjectSyncGUID; }
            set { if (propertyChangeChecks(this, _ObjectSyncGUID, value, "ObjectSyncGUID")) { _ObjectSyncGUID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }


    }
}
