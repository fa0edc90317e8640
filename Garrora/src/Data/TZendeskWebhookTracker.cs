using Core;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace Garrora.Data
{
    /// <summary>
    /// Records which help-desk webhook events, keyed by ZId, have already been handled.
    /// </summary>
    public class TZendeskWebhookTracker : TBase
    {
        #region Db Management
        protected override string GetObjectFriendlyName => FriendlyName;
        protected override string GetDatabaseTableName => DatabaseTableName;
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TZendeskWebhookTracker)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TZendeskWebhookTracker)].FriendlyName;
        #endregion

        #region Data Definitions
        /// <summary>
        /// long because the event IDs can exceed the int range.
        /// </summary>
        long _ZId;
        public long ZId
        {
            get
            {
                return _ZId;
            }
            set
            {
                if (propertyChangeChecks(this, _ZId, value))
                {
                    _ZId = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        bool _IsProcessed;
        public bool IsProcessed
        {
            get
            {
                return _IsProcessed;
            }
            set
            {
                if (propertyChangeChecks(this, _IsProcessed, value))
                {
                    _IsProcessed = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor - creates an empty instance of this class
        /// </summary>
        public TZendeskWebhookTracker() : this(-1, eReadOptions.none)
        {
        }


        /// <summary>
        /// Constructor that reads data from the database - reads whole object
        /// </summary>
        /// <param name="ItemID">The ID of the instance to be read from the database</param>
        /// <param name="opt">Specifies what level of read is required: one of its columns, the entire data record, or open and lock for editing</param>
        public TZendeskWebhookTracker(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            UseLockingForThisObject = false;
            _keepHistory = false;
            if (ItemID > 0) // Read from database
            {
                ReadDatabase();
            }
        }
        #endregion


        /// <summary>
        /// Returns a list of all instances of this class in the database
        /// </summary>
        public static List<TZendeskWebhookTracker> GetList()
        {
            // No archive filter here, so archived rows are also returned.
            string sql = Sql.Format("select * from {0} ", DatabaseTableName);
            return GetList(sql);
        }

        private static List<TZendeskWebhookTracker> GetList(string sqlText)
        {
            TZendeskWebhookTracker dataItem = new TZendeskWebhookTracker();

            // Use the base methods to gather a common format list
            List<TZendeskWebhookTracker> dataList = new List<TZendeskWebhookTracker>();
            TSuperBase.DbContainer container = new TSuperBase.DbContainer();
            // -1 means no limit on the number of rows.
            int numberOfItemsToReturn = -1;
            int index = 0;
            try
            {
                container = TSuperBase.GetListStart(sqlText, null, null, false);
                // A null reader gives an empty list; the finally block still releases the
                // container.
                if (container.dataReader == null)
                {
                    return dataList;
                }

                while (container.dataReader.Read())
                {
                    index++;
                    // Create a new dataItem
                    dataItem = new TZendeskWebhookTracker();
                    // Load its data
                    dataItem.LoadData(container.dataReader);
                    // And add it to our list
                    dataList.Add(dataItem);
                    // Bail out if there are more than we were asked to return
                    if (numberOfItemsToReturn >= 0 && index >= numberOfItemsToReturn) { break; }
                }
                // Sort the results
                dataList.Sort((a, b) => a.ZId.CompareTo(b.ZId));
            }
            finally
            {
                TSuperBase.GetListEnd(container, null);
            }

            return dataList;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();
            int versionNumber = VersionNumber;
            // Unchanged objects are not written, so saving an untouched tracker does nothing.
            if (SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("ZId", ZId));
                columns.Add(new columnInfo("IsProcessed", IsProcessed));
                this.ID = DoUpdate(columns, ref versionNumber, isDraft);
                this.VersionNumber = versionNumber;
            }
        }

        /// <summary>
        /// Loads this object's member data from the provided DataReader.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // Read the values out of the open dataReader and into the class's data values
            try
            {
                _ZId = AssignValue(_ZId, dr["ZId"]);
                _IsProcessed = AssignValue(_IsProcessed, dr["IsProcessed"]);
            }
            catch (System.IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
