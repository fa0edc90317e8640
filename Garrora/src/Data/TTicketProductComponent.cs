using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Data.Common;
using System.Linq;

namespace Garrora.Data
{
    /// <summary>
    /// Object to hold ticket product components
    /// Each component belongs to a ticket product (ProductID)
    /// </summary>
    public class TTicketProductComponent : TBase
    {

        /// <summary>
        /// This is for 'Object_GetFriendlyName'
        /// </summary>
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }


        #region GetDatabaseTableName =====================================================
        /// <summary>
        /// Comment class (1 class per table)
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }
        #endregion GetDatabaseTableName ==================================================

        #region Description ================================================================
        string _Description;
        /// <summary>
        /// Description
        /// </summary>
        [GarroraReportOptions(true, true, "Description")]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion Description ==============================================================

        #region ProductID ==================================================================
        int _ProductID;
        /// <summary>
        /// ProductID
        /// </summary>
        public int ProductID
        {
            get { return _ProductID; }
            set
            {
                if (propertyChangeChecks(this, _ProductID, value, "ProductID"))
                {
                    _ProductID = value;
                    Product_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// ProductDescription link
        /// </summary>
        public string ProductDescription
        {
            get
            {
                if (Product != null)
                    return Product.Description;

                return string.Empty;
            }
        }
        #endregion ProductID ===============================================================

        #region Product ===================================================================
        /// <summary>
        /// Cached product. ProductID changes clear Product_CACHED, so the product is read again
        /// for the new ProductID.
        /// </summary>
        TTicketProduct _Product;

        /// <summary>
        /// Cached flag for Product
        /// </summary>
        [GarroraCacheFlag()]
        public bool Product_CACHED;

        /// <summary>
        /// Payment cached product (check link before running 'gets')
        /// Default to active only, to return 'null' for archived items
        /// </summary>
        public TTicketProduct Product
        {
            get
            {
                if (!Product_CACHED)
                {
                    _Product = null;
                    if (ProductID > 0)
                    {
                        try
                        {
                            // Only active products are read, so an archived parent gives null and
                            // ProductDescription returns an empty string.
                            _Product = new TTicketProduct(ProductID, TBase.eReadOptions.Active);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                        }
                    }
                    // The flag is set even after a failed lookup, so the product is looked up at
                    // most once while cached.
                    Product_CACHED = true;
                }
                return _Product;
            }
        }
        #endregion Product ================================================================


        #region CreatemessageLine =========================================================
        public TTicketProductComponent() : this(-1, eReadOptions.none) { }

        /// <summary>
        /// default contstrutor
        /// </summary>
        /// <param name="ItemID"></param>
        /// <param name="opt"></param>
        public TTicketProductComponent(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // History is turned off for components.
            _keepHistory = false; 

            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion CreatemessageLine ======================================================


        #region Get Lists =================================================================
        /// <summary>
        /// Get product components for ticket products
        /// </summary>
        public static List<TTicketProductComponent> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Get product componenents for a specific product
        /// </summary>
        /// <param name="productID"></param>
        /// <returns></returns>
        public static List<TTicketProductComponent> GetList(int productID)
        {
            // The productID is an int, so it is formatted straight into the SQL without quoting.
            return GetList(Sql.Format("select * from {0} where [ProductID]={1} {!dad}", DatabaseTableName, productID));
        }

        private static List<TTicketProductComponent> GetList(string sqlText)
        {
            TTicketProductComponent p = new TTicketProductComponent();
            List<TTicketProductComponent> rt = new List<TTicketProductComponent>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();

            int limit = -1; // -1, no limit

            try
            {
                dbc = TSuperBase.GetListStart(sqlText);

                // A null reader returns an empty list, and the finally block still releases the
                // container.
                if (dbc.dataReader == null) return rt;

                int i = 0;

                while (dbc.dataReader.Read())
                {
                    i++;  // as the data reader does not have row numbers in it we increment it.

                    // A new object per row is needed, otherwise every list entry would be the same
                    // instance.
                    p = new TTicketProductComponent();

                    p.LoadData(dbc.dataReader, false);

                    rt.Add(p);

                    if ((limit >= 0) && (i >= limit)) break;

                }

            }
            finally
            {
                TSuperBase.GetListEnd(dbc);
            }

            return rt;
        }

        #endregion Get Lists ===============================================================

        #region DeleteMethod ================================================================
        /// <summary>
        /// Callculation omment (as TInvoice)
        /// </summary>
        /// <returns></returns>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            // Deleting archives the component, so tickets that still reference it can load it with
            // archived reads.
            return TBase.eDeleteMethod.Archive;
        }
        #endregion DeleteMethod =============================================================

        #region UpdateSpecific ==============================================================
        /// <summary>
        /// Version of UpdateSpecific
        ///
        /// Overides base class to add specific stuff for this class
        /// Also passes the specific SQL parameters down, and re-calls the base class if neccessary
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList vals = new ArrayList();

            int vNo = VersionNumber;

            // Only Description and ProductID are saved, and only when something changed or the
            // save is a draft.
            if (SomethingChanged || isDraft)
            {
                vals.Add(new columnInfo("Description", Description));
                vals.Add(new columnInfo("ProductID", ProductID));

                ID = DoUpdate(vals, ref vNo, isDraft);
                VersionNumber = vNo;
            }
        }
        #endregion UpdateSpecific ===========================================================



        #region LoadDataSpecific ==================================================================
        /// <summary>
        /// Callculation comment (as TInvoice)
        /// </summary>
        /// <param name="dr"></param>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                //Assign variables to read data directly to the class
                _Description = TBase.AssignValue(_Description, dr["Description"]);

                // A missing column is reported through MissingColumnError instead of being thrown.
                _ProductID = TBase.AssignValue(_ProductID, dr["ProductID"]);

            }
            catch (IndexOutOfRangeException ex)
            {
                // Database out of date  (temporary fix for now)
                MissingColumnError(DatabaseTableName, ex.Message);
            }

        }
        #endregion LoadDataSpecific ===============================================================

        /// <summary>
        /// Resolved once from metadata when the type is first used. A missing entry makes type
        /// initialisation fail.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketProductComponent)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TTicketProductComponent)].FriendlyName;

    } // End of TTicketProductComponent
}
