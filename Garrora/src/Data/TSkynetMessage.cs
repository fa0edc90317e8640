/*
 * Maps one row of the skynet message table onto an object with twelve properties, each backed by a
 * private field. LoadDataSpecific fills the fields from a data reader, and UpdateSpecific writes
 * them back as named columns. Setters go through the base class's propertyChangeChecks and
 * afterPropertyChanged, so a value is stored only when that check accepts it. A positive id given
 * to the constructor loads that row at once, and GetList builds one fresh object per row of any
 * select statement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Garrora.Data
{
    /******************************************************************

    The main TBase class of TSkynetMessage.

    ******************************************************************/
    [System.Runtime.Serialization.DataContract]
    public class TSkynetMessage : TBase
    {
        /// <summary>
        /// LoadDataSpecific writes these fields directly, which bypasses the setters and their
        /// checks. Because the class is a DataContract, only the DataMember properties below are
        /// serialized, not these fields.
        /// </summary>
        private int      _ForeignID;
        private string   _ForeignTable;
        private string   _ForeignObject;
        private string   _ForeignGUID;
        private string   _ForeignVersionGUID;
        private int      _ToContactID;
        private string   _ToDeviceDBGUID;
        private int      _FromContactID;
        private string   _FromDeviceDBGUID;
        private string   _MessageType;
        private string   _Message;
        private bool     _Received;

        /// <summary>
        /// Both names are looked up by type in TConst.ObjectMetadata once, during type
        /// initialization. They are then returned by the two overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSkynetMessage)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSkynetMessage)].FriendlyName;

        /// <summary>
        /// These overrides give TBase the cached metadata names without it needing to know the
        /// concrete type.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }

        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }

        /// <summary>
        /// DataContract serialization reads through the getter and writes through the setter, so
        /// deserialized values also pass through propertyChangeChecks.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ForeignID
        {
            get
            {
                return _ForeignID;
            }
            set
            {
                // Every setter here follows one pattern: old value, new value and plain name go to
                // propertyChangeChecks, and only on true is the field written. Inside a setter,
                // GetCurrentMethod().Name is the accessor's name, so afterPropertyChanged receives
                // "set_ForeignID", not "ForeignID".
                if (propertyChangeChecks(this, _ForeignID, value, "ForeignID")) 
                {
                    _ForeignID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public string ForeignTable
        {
            get
            {
                return _ForeignTable;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value, "ForeignTable")) 
                {
                    _ForeignTable = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public string ForeignObject
        {
            get
            {
                return _ForeignObject;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignObject, value, "ForeignObject")) 
                {
                    _ForeignObject = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public string ForeignGUID
        {
            get
            {
                return _ForeignGUID;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignGUID, value, "ForeignGUID")) 
                {
                    _ForeignGUID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public string ForeignVersionGUID
        {
            get
            {
                return _ForeignVersionGUID;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignVersionGUID, value, "ForeignVersionGUID")) 
                {
                    _ForeignVersionGUID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public int ToContactID
        {
            get
            {
                return _ToContactID;
            }
            set
            {
                if (propertyChangeChecks(this, _ToContactID, value, "ToContactID")) 
                {
                    _ToContactID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public string ToDeviceDBGUID
        {
            get
            {
                return _ToDeviceDBGUID;
            }
            set
            {
                if (propertyChangeChecks(this, _ToDeviceDBGUID, value, "ToDeviceDBGUID")) 
                {
                    _ToDeviceDBGUID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public int FromContactID
        {
            get
            {
                return _FromContactID;
            }
            set
            {
                if (propertyChangeChecks(this, _FromContactID, value, "FromContactID")) 
                {
                    _FromContactID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public string FromDeviceDBGUID
        {
            get
            {
                return _FromDeviceDBGUID;
            }
            set
            {
                if (propertyChangeChecks(this, _FromDeviceDBGUID, value, "FromDeviceDBGUID")) 
                {
                    _FromDeviceDBGUID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public string MessageType
        {
            get
            {
                return _MessageType;
            }
            set
            {
                if (propertyChangeChecks(this, _MessageType, value, "MessageType")) 
                {
                    _MessageType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                if (propertyChangeChecks(this, _Message, value, "Message")) 
                {
                    _Message = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public bool Received
        {
            get
            {
                return _Received;
            }
            set
            {
                if (propertyChangeChecks(this, _Received, value, "Received")) 
                {
                    _Received = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The default constructor passes -1, which fails the ItemID &gt; 0 test, so it makes a
        /// blank object without touching the database; GetList relies on this.
        /// </summary>
        public TSkynetMessage() : this(-1, eReadOptions.none) { }
        public TSkynetMessage(int ItemID, eReadOptions opt) : base(ItemID, opt) 
        {
            // The flag is set before the optional ReadDatabase, so it is already false during that
            // load.
            _keepHistory = false;
            // Zero and negative ids leave the object blank.
            if (ItemID > 0) 
            {
                ReadDatabase();
            }
        }

        public static List<TSkynetMessage> GetList() 
        { 
            // There is no filter, so every row of the table is loaded into memory.
            return GetList(Sql.Format("select * from {0} ",DatabaseTableName)); 
        }

        /// <summary>
        /// The SQL text goes to GetListStart unchanged, so its columns must include every one that
        /// LoadDataSpecific reads.
        /// </summary>
        public static List<TSkynetMessage> GetList(string sqlText)
        {
            TSkynetMessage item = new TSkynetMessage();
            List<TSkynetMessage> ret = new List<TSkynetMessage>();

            DbContainer db = new DbContainer();
            // With maxCount at -1 the break test in the loop is never true, so every row the
            // reader returns is loaded.
            int maxCount = -1;
            try
            {
                db = TSuperBase.GetListStart(sqlText);
                // A null reader gives an empty list, and the finally block still hands the
                // container to GetListEnd.
                if (db.dataReader == null)
                {
                    return ret;
                }
                int count = 0;
                while (db.dataReader.Read())
                {
                    count ++;
                    item = new TSkynetMessage();
                    // A new object per row means no field values carry over from the previous row.
                    item.LoadData(db.dataReader, false);
                    ret.Add(item);
                    if ((maxCount >= 0) && (count >= maxCount)) break;
                }
                return ret;
            }
            finally
            {
                // This runs on normal return, early return and exception alike. If GetListStart
                // itself throws, the empty container created above is what GetListEnd receives.
                TSuperBase.GetListEnd(db, null);
            }
        }       

        /// <summary>
        /// Tells the base delete logic to use the Archive method for this type.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        } 

        /// <summary>
        /// Nothing is written unless a property changed or a draft save is requested. Otherwise ID
        /// and VersionNumber stay as they are.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList cols = new ArrayList();
            int previousVersionNumber = VersionNumber;
            if (SomethingChanged || isDraft)
            {
                // These column names must match the ones LoadDataSpecific reads, or a saved value
                // would not come back on the next load.
                cols.Add(new columnInfo("ForeignID", ForeignID));
                cols.Add(new columnInfo("ForeignTable", ForeignTable));
                cols.Add(new columnInfo("ForeignObject", ForeignObject));
                cols.Add(new columnInfo("ForeignGUID", ForeignGUID));
                cols.Add(new columnInfo("ForeignVersionGUID", ForeignVersionGUID));
                cols.Add(new columnInfo("ToContactID", ToContactID));
                cols.Add(new columnInfo("ToDeviceDBGUID", ToDeviceDBGUID));
                cols.Add(new columnInfo("FromContactID", FromContactID));
                cols.Add(new columnInfo("FromDeviceDBGUID", FromDeviceDBGUID));
                cols.Add(new columnInfo("MessageType", MessageType));
                cols.Add(new columnInfo("Message", Message));
                cols.Add(new columnInfo("Received", Received));

                // DoUpdate takes the version number by ref and returns the row id. The possibly
                // changed version is copied back afterwards, so both are refreshed from the save.
                ID = DoUpdate(cols, ref previousVersionNumber, isDraft);
                VersionNumber = previousVersionNumber;
            }
        }

        /// <summary>
        /// AssignValue receives the current field value together with the raw column value from the
        /// reader.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // The DbDataReader indexer throws IndexOutOfRangeException for an unknown column
                // name. Fields before that column already hold new values, and those after it keep
                // their old ones.
                _ForeignID = AssignValue( _ForeignID , dr["ForeignID"]);
                _ForeignTable = AssignValue( _ForeignTable , dr["ForeignTable"]);
                _ForeignObject = AssignValue( _ForeignObject , dr["ForeignObject"]);
                _ForeignGUID = AssignValue( _ForeignGUID , dr["ForeignGUID"]);
                _ForeignVersionGUID = AssignValue( _ForeignVersionGUID , dr["ForeignVersionGUID"]);
                _ToContactID = AssignValue( _ToContactID , dr["ToContactID"]);
                _ToDeviceDBGUID = AssignValue( _FromDeviceDBGUID , dr["ToDeviceDBGUID"]);
                _FromContactID = AssignValue( _FromContactID , dr["FromContactID"]);
                _FromDeviceDBGUID = AssignValue( _FromDeviceDBGUID , dr["FromDeviceDBGUID"]);
                _MessageType = AssignValue( _MessageType , dr["MessageType"]);
                _Message = AssignValue( _Message , dr["Message"]);
                _Received = AssignValue( _Received , dr["Received"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // The missing column is handed to MissingColumnError with the table name and
                // exception message instead of being rethrown here.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
