using Core;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace Garrora.Data
{

    /// <summary>
    /// One training record per customer and training type. A newer record replaces an older one by
    /// setting the older one's SupersededByID; 0 marks the live record.
    /// </summary>
    public class GalbeZoCustomerTraining : TBase
    {
        #region Db Management
        protected override string GetObjectFriendlyName => FriendlyName;
        protected override string GetDatabaseTableName => DatabaseTableName;
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoCustomerTraining)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoCustomerTraining)].FriendlyName;


        #endregion

        #region Data Definitions
        /// <summary>
        /// 0 means live; any other value is the ID of the record that replaced this one.
        /// </summary>
        int _SupersededByID;
        public int SupersededByID
        {
            get
            {
                return _SupersededByID;
            }
            set
            {
                if (propertyChangeChecks(this, _SupersededByID, value))
                {
                    _SupersededByID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        int _Garrora4ID;
        /// <summary> The Garrora4CustomerID of the owner of this item. </summary>
        public int Garrora4ID
        {
            get
            {
                return _Garrora4ID;
            }
            set
            {
                if (propertyChangeChecks(this, _Garrora4ID, value))
                {
                    _Garrora4ID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        eGarroraCustomerTrainingType _TrainingType;
        public eGarroraCustomerTrainingType TrainingType
        {
            get
            {
                return _TrainingType;
            }
            set
            {
                if (propertyChangeChecks(this, _TrainingType, value))
                {
                    _TrainingType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }


        decimal _Total;
        public decimal Total
        {
            get
            {
                return _Total;
            }
            set
            {
                if (propertyChangeChecks(this, _Total, value))
                {
                    _Total = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor - creates an empty instance of this class
        /// </summary>
        public GalbeZoCustomerTraining() : this(-1)
        {
        }

        /// <summary>
        /// Constructor that reads data from the database - reads whole object ONLY
        /// </summary>
        /// <param name="ItemID">The ID of the instance to be read from the database</param>
        public GalbeZoCustomerTraining(int ItemID) : this(ItemID, eReadOptions.Archived)
        { }

        /// <summary>
        /// Constructor that reads data from the database - reads whole object
        /// </summary>
        /// <param name="ItemID">The ID of the instance to be read from the database</param>
        /// <param name="opt">Specifies what level of read is required: one of its columns, the entire data record, or open and lock for editing</param>
        public GalbeZoCustomerTraining(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;

            if (ItemID > 0) // Read from database
            {
                ReadDatabase();
            }
        }
        #endregion

        /// <summary>
        /// Finds the live record for a customer and type, or null when there is none. When several
        /// live rows exist, only the first is returned.
        /// </summary>
        public static int? GetLiveID(int garrora4ID, eGarroraCustomerTrainingType type)
        {
            string sql = Sql.Format("Select ID From {0} where Garrora4ID = {1} and TrainingType = '{2}' and SupersededByID = 0 {!dad}", DatabaseTableName, garrora4ID, type.ToString());
            return Sql.ExecuteGetFirstValue(sql);
        }

        public static List<GalbeZoCustomerTraining> GetListForCustomer(int garrora4ID, bool includeSuperseded)
        {
            // The superseded filter is appended after the base text, so it must remain the last
            // clause.
            string sql = Sql.Format("Select * From {0} where Garrora4ID = {1} {!dad}", DatabaseTableName, garrora4ID); ;
            if (!includeSuperseded)
            {
                sql += " and SupersededByID = 0";
            }

            return GetList<GalbeZoCustomerTraining>(sql);
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Loads this object's member data from the provided DataReader.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // Read the values out of the open dataReader and into the class's data values
            try
            {
                _SupersededByID = AssignValue(_SupersededByID, dr["SupersededByID"]);
                _Garrora4ID = AssignValue(_Garrora4ID, dr["Garrora4ID"]);
                // A value that cannot be read as a training type becomes Unknown.
                _TrainingType = AssignEnumValue(dr["TrainingType"], eGarroraCustomerTrainingType.Unknown);
                _Total = AssignValue(_Total, dr["Total"]);
            }
            catch (System.IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        // Base Update - this should be overidden as the base version of this method handles all of it's own stuff
        //    - updates specific fields for the subclass;
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // tell the base method what columns need updating
            ArrayList columns = new ArrayList();

            // Unlike the other record types, this one writes every save, whether or not anything
            // changed.
            int versionNumber = VersionNumber;
            columns.Add(new columnInfo("SupersededByID", SupersededByID));
            columns.Add(new columnInfo("Garrora4ID", Garrora4ID));
            columns.Add(new columnInfo("TrainingType", TrainingType.ToString()));
            columns.Add(new columnInfo("Total", Total));
            this.ID = DoUpdate(columns, ref versionNumber, isDraft);
            this.VersionNumber = versionNumber;
        }
    }

    /// <summary>
    /// The kind of training a record totals, stored by its name in the TrainingType column;
    /// Unknown stands for a name that is not one of these.
    /// </summary>
    public enum eGarroraCustomerTrainingType
    {
        Unknown
    }
}
