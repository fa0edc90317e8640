/*
 * Maps one batch record to an object derived from TBase. Five backing fields mirror table columns,
 * and each property setter writes its field only when propertyChangeChecks allows, then calls
 * afterPropertyChanged. LoadDataSpecific fills the fields straight from a data reader, and
 * UpdateSpecific sends them back as column name and value pairs through DoUpdate. The static
 * GetList methods run a select, build one object per row and release the reader in a finally
 * block. The table name and friendly name come from TConst.ObjectMetadata keyed by the type, and
 * the two overrides hand them to the base class.
 */
using System.Reflection;
using System.Collections;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Garrora.Utilities;
using System.Xml.Serialization;
using System.Linq;
using System.Data.Common;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
using System.Net.Http;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace Garrora.Data
{
    // *********************************************
    // Data-object file for TBatch
    // *********************************************

    public class TBatch : TBase
    {

        //Private fields
        private string _BatchRef; //nvarchar(50)
        private System.DateTime _ExpiryDate;
        private string _SerialNo; //nvarchar(50)
        private System.DateTime _ReceivedDate;
        private string _Carrier; //nvarchar(50)

        /// <summary>
        /// These overrides pass the static metadata values declared further down to the base class.
        /// </summary>
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        [DatabaseFieldName("BatchRef")]
        public string BatchRef
        {
            get
            {
                return _BatchRef;
            }
            set
            {
                // The new value is stored and afterPropertyChanged fires only when
                // propertyChangeChecks returns true; otherwise the setter leaves everything as it
                // was. Inside a setter, GetCurrentMethod().Name yields the accessor name, here
                // set_BatchRef, not the bare name passed to propertyChangeChecks.
                if (propertyChangeChecks(this, _BatchRef, value, "BatchRef"))
                {
                    _BatchRef = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        
        public System.DateTime ExpiryDate
        {
            get
            {
                return _ExpiryDate;
            }
            set
            {
                if (propertyChangeChecks(this, _ExpiryDate, value, "ExpiryDate"))
                {
                    _ExpiryDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("SerialNo")]
        public string SerialNo
        {
            get
            {
                return _SerialNo;
            }
            set
            {
                if (propertyChangeChecks(this, _SerialNo, value, "SerialNo"))
                {
                    _SerialNo = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        
        public System.DateTime ReceivedDate
        {
            get
            {
                return _ReceivedDate;
            }
            set
            {
                if (propertyChangeChecks(this, _ReceivedDate, value, "ReceivedDate"))
                {
                    _ReceivedDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Carrier")]
        public string Carrier
        {
            get
            {
                return _Carrier;
            }
            set
            {
                if (propertyChangeChecks(this, _Carrier, value, "Carrier"))
                {
                    _Carrier = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Constructor
        /// </summary> 
        public TBatch() : this(-1, eReadOptions.Any_USE_WITH_CARE) { }

        /// <summary>
        /// The parameterless constructor chains here with -1, so a new object skips the read. Any
        /// ItemID above zero loads the record at once, after _keepHistory has been cleared.
        /// </summary>
        public TBatch(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0) { ReadDatabase(); }
        }


        /// <summary>
        /// Static methods
        /// </summary>

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TBatch)].DatabaseTable;
        /// <summary>
        /// Both static values are looked up when the type is initialised, from
        /// TConst.ObjectMetadata keyed by typeof(TBatch). GetList and the overrides above read them
        /// from here.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TBatch)].FriendlyName;

        //Gets all records
        public static List<TBatch> GetList()
        {
            // Builds the select for the whole table and hands it to the private overload, which
            // does the reading.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        //Main function that returns data, used by all the above
        private static List<TBatch> GetList(string sqlText)
        {
            Data.TBatch returnObj = new TBatch();
            List<TBatch> ItemsList = new List<TBatch>();
            //
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            // At -1 the cap below never triggers, so every row the reader returns becomes an
            // object.
            int maxRows = -1;
            try
            {
                // dbContainer starts as an empty container, so if GetListStart throws, the finally
                // block still has an object to pass to GetListEnd.
                dbContainer = TSuperBase.GetListStart(sqlText);
                // A null reader means no matching rows. Returning here still runs the finally
                // block, so GetListEnd is called on every path.
                if (dbContainer.dataReader == null)
                {
                    // No data matching criteria
                    return ItemsList;
                }
                int rowsRead = 0;

                // Add any found items
                while (dbContainer.dataReader.Read())
                {
                    rowsRead += 1;
                    // A fresh object per row keeps each list entry separate from the others.
                    returnObj = new TBatch();	
                    returnObj.LoadData(dbContainer.dataReader, false);
                    ItemsList.Add(returnObj);
                    if (maxRows >= 0 && rowsRead >= maxRows)
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbContainer);
            }

            return ItemsList;

        }//GetList

        protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        /// <summary>
        /// Creates a new database record (if ID is "new") or updates an existing one 
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList TBObjectData = new ArrayList();
            // VersionNumber is copied into a local so DoUpdate can change it by ref. The result is
            // written back only when an update ran.
            int tempVersionNumber = VersionNumber;

            // Only do database update if something has actually changed
            if (SomethingChanged || isDraft)
            {
                // These column names match the ones read in LoadDataSpecific, so a saved record
                // loads back into the same fields.
                TBObjectData.Add(new columnInfo("BatchRef", BatchRef));
                TBObjectData.Add(new columnInfo("ExpiryDate", ExpiryDate));
                TBObjectData.Add(new columnInfo("SerialNo", SerialNo));
                TBObjectData.Add(new columnInfo("ReceivedDate", ReceivedDate));
                TBObjectData.Add(new columnInfo("Carrier", Carrier));

                // DoUpdate's return value becomes ID, so a newly created record picks up its
                // identifier here.
                ID = DoUpdate(TBObjectData, ref tempVersionNumber, isDraft);

                VersionNumber = tempVersionNumber;
            }
        }

        //Load object data from database
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Fields are filled directly rather than through the setters, so loading runs no
                // change checks and no afterPropertyChanged calls.
                _BatchRef = AssignValue(_BatchRef, dr["BatchRef"]);
                _ExpiryDate = AssignValue(_ExpiryDate, dr["ExpiryDate"]);
                _SerialNo = AssignValue(_SerialNo, dr["SerialNo"]);
                _ReceivedDate = AssignValue(_ReceivedDate, dr["ReceivedDate"]);
                _Carrier = AssignValue(_Carrier, dr["Carrier"]);

            }
            catch (IndexOutOfRangeException e)
            {
                // The reader's string indexer throws IndexOutOfRangeException for an unknown
                // column. Fields read before that column keep their new values and the rest keep
                // what they had.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }//LoadDataSpecific

    }
    
}
