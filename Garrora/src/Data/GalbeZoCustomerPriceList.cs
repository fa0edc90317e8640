/*
 * Holds one customer's prices for a pair of major and minor flavours, as a database-backed record
 * built on TBase with a base price and a secondary base price. There are two ways to build one.
 * The ID constructors read a row by its ID. The company-and-flavours constructor finds the row's
 * ID through GetID and reads it, and when no row exists it fills prices from the built-in defaults
 * table. LoadDataSpecific fills the fields when a row is read. UpdateSpecific passes the same five
 * columns to DoUpdate when saving, storing flavours by their enum names.
 */
using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Reflection.Emit;
using static Core.eMajorFlavour;
using static Core.eMinorFlavour;

namespace Garrora.Data
{
    /// <summary>
    /// Each instance maps to one row of the table named by DatabaseTableName, and GetID locates
    /// that row by Garrora4CustomerID together with the flavour pair.
    /// </summary>
    public class GalbeZoCustomerPriceList : TBase
    {
        #region Db Management
        protected override string GetObjectFriendlyName => FriendlyName;
        protected override string GetDatabaseTableName => DatabaseTableName;
        /// <summary>
        /// Resolved once per type from the metadata entry keyed by this class, so GetID,
        /// LoadDataSpecific and MissingColumnError all share the same table name.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoCustomerPriceList)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoCustomerPriceList)].FriendlyName;


        #endregion

        #region Data Definitions
        int _Garrora4CustomerID;
        public int Garrora4CustomerID
        {
            get
            {
                return _Garrora4CustomerID;
            }
            // The field is written only when propertyChangeChecks allows it, and the change is
            // then reported under the setter's own method name, set_Garrora4CustomerID; the other
            // four properties follow the same pattern.
            set
            {
                if (propertyChangeChecks(this, _Garrora4CustomerID, value))
                {
                    _Garrora4CustomerID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        eMajorFlavour _MajorFlavour;
        public eMajorFlavour MajorFlavour
        {
            get
            {
                return _MajorFlavour;
            }
            set
            {
                if (propertyChangeChecks(this, _MajorFlavour, value))
                {
                    _MajorFlavour = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        eMinorFlavour _MinorFlavour;
        public eMinorFlavour MinorFlavour
        {
            get
            {
                return _MinorFlavour;
            }
            set
            {
                if (propertyChangeChecks(this, _MinorFlavour, value))
                {
                    _MinorFlavour = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        decimal _BasePrice;
        public decimal BasePrice
        {
            get
            {
                return _BasePrice;
            }
            set
            {
                if (propertyChangeChecks(this, _BasePrice, value))
                {
                    _BasePrice = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        decimal _SecondaryBasePrice;
        public decimal SecondaryBasePrice
        {
            get
            {
                return _SecondaryBasePrice;
            }
            set
            {
                if (propertyChangeChecks(this, _SecondaryBasePrice, value))
                {
                    _SecondaryBasePrice = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor - creates an empty instance of this class
        /// </summary>
        public GalbeZoCustomerPriceList() : this(-1)
        {

        }

        /// <summary> Constructor that reads data from the database - reads the whole object </summary>
        /// <param name="ItemID">The ID of the instance to be read from the database</param>
        public GalbeZoCustomerPriceList(int ItemID) : this(ItemID, eReadOptions.Archived)
        { }

        /// <summary>
        /// Constructor that reads data from the database - reads whole object
        /// </summary>
        /// <param name="ItemID">The ID of the instance to be read from the database</param>
        /// <param name="opt">Specifies what level of read is required: one of its columns, the entire data record, or open and lock for editing</param>
        public GalbeZoCustomerPriceList(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // Set before ReadDatabase so the flag is already off when the row is loaded.
            _keepHistory = false;

            // Only positive IDs trigger a read; the default constructor passes -1, leaving every
            // field at its zero value.
            if (ItemID > 0) // Read from database
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Constructor that reads the existing entry for the customer and flavours
        /// if there is no existing GarroraCustomerPriceList then the new object will have the default values
        /// </summary>
        public GalbeZoCustomerPriceList(int companyID, eMajorFlavour major, eMinorFlavour minor) : this(-1)
        {
            _keepHistory = false;

            // first look for an existing entry
            int id = GetID(companyID, major, minor) ?? 0;
            if (id > 0)
            {
                // ID must be assigned before ReadDatabase, because the chained constructor ran
                // with -1 and did not read anything.
                ID = id;
                ReadDatabase();
            }
            else
            {
                // These go through the property setters rather than the fields, so they pass the
                // change checks; that is why SomethingChanged is cleared afterwards.
                Garrora4CustomerID = companyID;
                MajorFlavour = major;
                MinorFlavour = minor;

                // Lookup Default Prices
                var defaultList = GarroraCustomerPriceListDefaults.DefaultValues()?.Find(p => p.MajorFlavour == major && p.MinorFlavour == minor);
                // With no matching entry, both prices stay at 0.
                if (defaultList != null)
                {
                    BasePrice = defaultList.BasePrice;
                    SecondaryBasePrice = defaultList.SecondaryBasePrice;
                }

                // Clears the flag that the setters above may have raised, so a new object holding
                // only looked-up defaults is not treated as edited; UpdateSpecific then writes
                // nothing unless isDraft is true.
                SomethingChanged = false;
            }
        }
        #endregion

        public static int? GetID(int companyID, eMajorFlavour majorFlavour, eMinorFlavour minorFlavour)
        {
            // Flavours are compared by their enum names, matching how UpdateSpecific stores them,
            // while companyID goes in unquoted as a number.
            string sql = Sql.Format("Select ID From {0} where Garrora4CustomerID = {1} and MajorFlavour = '{2}' and MinorFlavour = '{3}'",
                DatabaseTableName, companyID, majorFlavour, minorFlavour);
            // Yields the first ID found, or null when nothing matches, which the constructor's ??
            // 0 relies on.
            return Sql.ExecuteGetFirstValue(sql);
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting this record archives it rather than removing it.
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
                _Garrora4CustomerID = AssignValue(_Garrora4CustomerID, dr["Garrora4CustomerID"]);
                // Flavours come back as text. If the stored name does not parse, the field keeps
                // whatever value it held before this load. Enum.TryParse also accepts a numeric
                // string and maps it straight to that underlying value.
                if (Enum.TryParse(dr["MajorFlavour"].ToString(), out eMajorFlavour major))
                {
                    _MajorFlavour = major;
                }
                if (Enum.TryParse(dr["MinorFlavour"].ToString(), out eMinorFlavour minor))
                {
                    _MinorFlavour = minor;
                }
                _BasePrice = AssignValue(_BasePrice, dr["BasePrice"]);
                _SecondaryBasePrice = AssignValue(_BasePrice, dr["SecondaryBasePrice"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // A column absent from the reader throws at its dr[...] lookup. Fields read before
                // that point keep their new values and later ones are left as they were, and the
                // table name and message go to MissingColumnError.
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        // Base Update - this should be overidden as the base version of this method handles all of it's own stuff
        //    - updates specific fields for the subclass;
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // tell the base method what columns need updating
            ArrayList columns = new ArrayList();

            int versionNumber = VersionNumber;
            // Nothing is written unless a property changed or a draft save is requested; otherwise
            // ID and VersionNumber stay as they were.
            if (SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("Garrora4CustomerID", Garrora4CustomerID));
                // Flavours are stored as names so that GetID can match them in SQL and
                // LoadDataSpecific can parse them back.
                columns.Add(new columnInfo("MajorFlavour", MajorFlavour.ToString()));
                columns.Add(new columnInfo("MinorFlavour", MinorFlavour.ToString()));
                columns.Add(new columnInfo("BasePrice", BasePrice));
                columns.Add(new columnInfo("SecondaryBasePrice", SecondaryBasePrice));
                // DoUpdate returns the row's ID, which becomes this object's ID, and may revise
                // versionNumber through ref; copying it back keeps VersionNumber in step with the
                // saved row.
                this.ID = DoUpdate(columns, ref versionNumber, isDraft);
                this.VersionNumber = versionNumber;
            }
        }

        /// <summary>
        /// Plain value holder for the built-in price table, never saved to the database. Entries
        /// are matched on MajorFlavour and MinorFlavour, and any price an entry does not set is 0.
        /// </summary>
        public class GarroraCustomerPriceListDefaults
        {
            public eMajorFlavour MajorFlavour { get; set; }
            public eMinorFlavour MinorFlavour { get; set; }
            public decimal BasePrice { get; set; }
            public decimal SecondaryBasePrice { get; set; }
            public static List<GarroraCustomerPriceListDefaults> DefaultValues()
            {
                return new List<GarroraCustomerPriceListDefaults>
                {
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = Garrora_Database, MinorFlavour = Garrora_4__For_Visual_Studio_, BasePrice = 120, SecondaryBasePrice = 360},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = ContactManager, MinorFlavour = ContactManager_LITE_32_bit, BasePrice = 60},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Order_Processing, MinorFlavour = One_Click_Order_Processing__QuickBooks__Local, BasePrice = 60},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Order_Processing, MinorFlavour = One_Click_Order_Processing__QuickBooks__Online, BasePrice = 60},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Order_Processing, MinorFlavour = One_Click_Order_Processing__SAGE_PEACHTREE, BasePrice = 60},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Order_Processing, MinorFlavour = One_Click_Order_Processing__SAGE_50_, BasePrice = 60},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Order_Processing, MinorFlavour = One_Click_Order_Processing__SAGE_200, BasePrice = 60},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Order_Processing, MinorFlavour = One_Click_Order_Processing__SAGE_200_EXTRA, BasePrice = 120},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Requestor, MinorFlavour = One_Click_Requestor__SAGE_ACCT_ONLSUPP, BasePrice = 80},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Requestor, MinorFlavour = One_Click_Requestor__SAGE_200__non_UK_Zenratra__SUPP_, BasePrice = 80},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Requestor, MinorFlavour = One_Click_Requestor__SAGE_200_EXTRA, BasePrice = 80},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Deliveries, MinorFlavour = One_Click_Deliveries__Deliveries, BasePrice = 60},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Deliveries, MinorFlavour = One_Click_Requestor__SAGE_ACCT_ONLSUPP, BasePrice = 80},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Deliveries, MinorFlavour = One_Click_Requestor__SAGE_200__non_UK_Zenratra__SUPP_, BasePrice = 80},
                    new GarroraCustomerPriceListDefaults{ MajorFlavour = One_Click_Deliveries, MinorFlavour = One_Click_Requestor__SAGE_200_EXTRA, BasePrice = 80}
                };
            }
        }
    }
}
