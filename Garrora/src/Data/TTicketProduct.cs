using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Data.Common;
using System.Linq;

namespace Garrora.Data
{
    /// <summary>
    /// object to hold TicketProduct records
    /// </summary>
    public class TTicketProduct : TBase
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

        #region Order ======================================================
        /// <summary>
        /// The sort key for display. Lists from GetList come back in whatever order the query
        /// returns, since no ORDER BY is applied.
        /// </summary>
        int _Order;
        /// <summary>
        /// Display order.
        ///
        /// This will be used on the UI to determin the display order of the tiekcet groups
        /// </summary>
        [GarroraReportOptions(true, true, "Order")]
        public int Order
        {
            get { return _Order; }
            set
            {
                if (propertyChangeChecks(this, _Order, value, "Order"))
                {
                    _Order = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion Order ========================================================



        #region CreatemessageLine =========================================================
        public TTicketProduct() : this(-1, eReadOptions.none) { }

        /// <summary>
        /// default contstrutor
        /// </summary>
        /// <param name="ItemID"></param>
        /// <param name="opt"></param>
        public TTicketProduct(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // History is turned off for products.
            _keepHistory = false;

            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion CreatemessageLine ======================================================



        public static List<TTicketProduct> GetList()
        {
            // Only rows passing the {!dad} filter are returned. Archived products are left out
            // here but can still be loaded by ID.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }



        private static List<TTicketProduct> GetList(string sqlText)
        {
            TTicketProduct p = new TTicketProduct();
            List<TTicketProduct> rt = new List<TTicketProduct>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();

            int limit = -1; // -1, no limit

            try
            {
                dbc = TSuperBase.GetListStart(sqlText);

                // A null reader returns an empty list, and GetListEnd still runs.
                if (dbc.dataReader == null) return rt;

                int i = 0;

                while (dbc.dataReader.Read())
                {
                    i++;  // as the data reader does not have row numbers in it we increment it.

                    p = new TTicketProduct();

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

        #region DeleteMethod ================================================================
        /// <summary>
        /// Callculation omment (as TInvoice)
        /// </summary>
        /// <returns></returns>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            // Deleting archives the product, so tickets and components that reference it can still
            // read it with archived reads.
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

            if (SomethingChanged || isDraft)
            {
                vals.Add(new columnInfo("Description", Description));
                // The column name Order is passed as is; quoting it is left to DoUpdate.
                vals.Add(new columnInfo("Order", Order));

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

                // A missing column is reported through MissingColumnError, and any fields not yet
                // read keep their previous values.
                _Order = TBase.AssignValue(_Order, dr["Order"]);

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
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketProduct)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TTicketProduct)].FriendlyName;

    } // End of TTicketProduct
}
