/*
 * Stores one markup value for a pairing of a customer and a product category, together with a
 * two-way price type. The price type is kept as the bool column CalcFromBasePrice and exposed as
 * the ePriceType enum. The customer and category records are fetched lazily and cached behind
 * public flags that the ID setters clear. Each static query method feeds SQL to one private
 * GetList that turns rows into objects via LoadDataSpecific, and UpdateSpecific writes the four
 * columns back through DoUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Exceptions;
using System.Data.Common;


namespace Garrora.Data
{
	public class TProductPricesCustomerCategory: TBase
	{
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProductPricesCustomerCategory)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TProductPricesCustomerCategory)].FriendlyName;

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
        /// Only two states exist because the value is stored as a bool: true maps to CalcFromBase
        /// and false to CalcFromSell.
        /// </summary>
        public enum ePriceType
        {
            CalcFromBase,
            CalcFromSell
        }

        /// <summary>
        /// Gives "Base Price" for CalcFromBase and "Sell Price" for every other value, matching the
        /// two-way split in PriceType.
        /// </summary>
        [GarroraReportOptions(true, true, "Price Type")]
        public string PriceTypeFriendly
        {
            get {
                if (PriceType == ePriceType.CalcFromBase)
                    return "Base Price";
                else
                    return "Sell Price";
            }
        }

        private int _CustomerID;
        private int _ProductCategoryID;
        private decimal _Markup;
        private bool _CalcFromBasePrice;

        public ePriceType PriceType
        {
            get
            {
                if (_CalcFromBasePrice)
                    return ePriceType.CalcFromBase;
                else
                    return ePriceType.CalcFromSell;
            }
            set
            {
                // Any value other than CalcFromBase becomes false. Example: (ePriceType)5 stores
                // false and later reads back as CalcFromSell.
                bool newValue = value == ePriceType.CalcFromBase;
                if (propertyChangeChecks(this, _CalcFromBasePrice, newValue))
                {
                    _CalcFromBasePrice = newValue;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }        

        /// <summary>
        /// Holds the company for CustomerID and means something only while Customer_CACHED is true.
        /// </summary>
        private TCompany _Customer;
        public int CustomerID
        {
            get { return _CustomerID; }
            set
            {
                if (propertyChangeChecks(this, _CustomerID, value))
                {
                    _CustomerID = value;
                    // Clearing the flag makes the next Customer read load the company for the new
                    // ID.
                    Customer_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no company resolves, for example with CustomerID 0 or with
        /// an ID whose record is missing.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer")]
        public string CustomerName
        {
            get
            {
                if (Customer == null)
                    return "";
                else
                    return Customer.DisplayName;
            }
        }

        [GarroraCacheFlag]
        public bool Customer_CACHED = false;

        public TCompany Customer
        {
            get
            {
                // The lookup runs once until the flag is cleared; a missing company is caught and
                // cached as null, so CustomerName keeps returning an empty string without reading
                // again.
                if (!Customer_CACHED)
                {
                    _Customer = null;
                    if (CustomerID > 0)
                    {
                        try
                        {
                            _Customer = new TCompany(CustomerID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    Customer_CACHED = true;
                }
                return _Customer;
            }
        }
        public int ProductCategoryID
        {
            get { return _ProductCategoryID; }
            set
            {
                if (propertyChangeChecks(this, _ProductCategoryID, value))
                {
                    _ProductCategoryID = value;
                    ProductCategory_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public decimal Markup
        {
            get { return _Markup; }
            set
            {
                if (propertyChangeChecks(this, _Markup, value))
                {
                    _Markup = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Markup")]
        public string MarkupFormatted
        {
            get
            {
                // Uses decimal.ToString with the current culture and keeps the stored scale.
                // Example: Markup 12.50 gives "12.50%" where the culture's decimal separator is a
                // dot.
                return Markup.ToString() + "%";
            }
        }

        [GarroraCacheFlag]
        public bool ProductCategory_CACHED = false;

        public TProductCategory ProductCategory
        {
            get
            {
                if (!ProductCategory_CACHED)
                {
                    // This getter reads with AnyButDraft, while the customer lookup uses
                    // Any_USE_WITH_CARE, so the two related records load under different read
                    // options.
                    _ProductCategory = null;
                    if (_ProductCategoryID > 0)
                    {
                        try
                        {
                            _ProductCategory = new TProductCategory(_ProductCategoryID, eReadOptions.AnyButDraft);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    ProductCategory_CACHED = true;
                }
                return _ProductCategory;
            }
            
            // Assigning here replaces only the cached object and marks it loaded.
            // _ProductCategoryID, which UpdateSpecific saves, does not change, and a later
            // ProductCategoryID set clears the flag and reloads from the ID.
            set
            {
                _ProductCategory = value;
                ProductCategory_CACHED = true;
            }
        }
        [GarroraReportOptions(true, true, "Product Category")]
        public string ProductCategoryDescription
        {
            get
            {
                if (ProductCategory == null)
                    return "";
                else
                    return ProductCategory.Description;
            }
        }
        private TProductCategory _ProductCategory;

        // Default constructor
        public TProductPricesCustomerCategory()
          : this(-1, eReadOptions.none)
        {
            
        }

        public TProductPricesCustomerCategory(int ItemID, TBase.eReadOptions opt)
          : base(ItemID, opt)
        {
            _keepHistory = false;
            // Locking is switched off for this type before any read; as with the other types, an
            // ID of zero or less skips ReadDatabase.
            this.UseLockingForThisObject = false;

            if (ItemID > 0)
            {

                ReadDatabase();
                
            }
        }

        public static System.Collections.Generic.List<TProductPricesCustomerCategory> GetList()
        {
            // Because 1=1 is always true, the rows kept depend only on the {!dad} fragment.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        public static System.Collections.Generic.List<TProductPricesCustomerCategory> GetListByCategoryID(int categoryID)
        {
            // The {!dad} fragment is formatted once for each table name so each side of the join
            // gets its own, and select {0}.* keeps only this table's columns, which
            // LoadDataSpecific expects.
            string priceNotDeleted = Sql.Format("{!dad}", true, DatabaseTableName);
            string companyNotDeleted = Sql.Format("{!dad}", true, TCompany.DatabaseTableName);
            // The inner join drops rows whose customer is missing or filtered out by companyNotDeleted.
            return GetList(Sql.Format("select {0}.* from {0} INNER JOIN [Company] ON ([Company].ID = {0}.[CustomerID]) where [ProductCategoryID]={1} " + priceNotDeleted + " " + companyNotDeleted, DatabaseTableName, categoryID));
        }

        public static System.Collections.Generic.List<TProductPricesCustomerCategory> GetListByCategoryIDCustomerID(int categoryID, int customerID)
        {
            // customerID fills {1} and categoryID fills {2}, the reverse of the parameter order.
            return GetList(Sql.Format("select * from {0} where [CustomerID]={1} AND [ProductCategoryID]={2} {!dad}", DatabaseTableName, customerID, categoryID));
        }

        public static System.Collections.Generic.List<TProductPricesCustomerCategory> GetList(int customerID)
        {
            {
                string priceNotDeleted = Sql.Format("{!dad}", true, DatabaseTableName);
                string categoryNotDeleted = Sql.Format("{!dad}", true, TProductCategory.DatabaseTableName);
                // Mirrors GetListByCategoryID with the join turned to ProductCategory, so a price
                // whose category row is absent or excluded by its {!dad} fragment is dropped.
                return GetList(Sql.Format("select {0}.* from {0} INNER JOIN [ProductCategory] ON ([ProductCategory].ID = {0}.[ProductCategoryID]) where [CustomerID]={1} " + priceNotDeleted + " " + categoryNotDeleted, DatabaseTableName, customerID));
            }
        }

        public static System.Collections.Generic.List<TProductPricesCustomerCategory> GetListByProductCategoryID(int productID)
        {
            // The argument is matched against ProductCategoryID. Unlike GetListByCategoryID there
            // is no join to Company, so rows come back regardless of their customer row.
            return GetList(Sql.Format("select * from {0} where [ProductCategoryID]={1} {!dad}", DatabaseTableName, productID));
        }

        /// <summary>
        /// Runs caller-supplied SQL through the private GetList and returns the same objects typed
        /// as TSuperBase; the query must yield the four columns LoadDataSpecific reads, or
        /// MissingColumnError is reached.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> returnList = new List<TSuperBase>();

            List<TProductPricesCustomerCategory> categoryList = GetList(SQL);

            foreach (TProductPricesCustomerCategory categ in categoryList)
            {
                returnList.Add(categ);
            }

            return returnList;
        }

        /// <summary>
        /// Same reader loop as the other data types but with no parent object attached to the
        /// loaded items; GetListEnd in finally runs on every exit, including the early return on a
        /// null reader.
        /// </summary>
        private static System.Collections.Generic.List<TProductPricesCustomerCategory> GetList(string sqlText)
        {
            TProductPricesCustomerCategory tmp = new TProductPricesCustomerCategory();
            System.Collections.Generic.List<TProductPricesCustomerCategory> results = new System.Collections.Generic.List<TProductPricesCustomerCategory>();

            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();

            int resultCount = -1;
            try
            {
                dbc = TSuperBase.GetListStart(sqlText);

                if (dbc.dataReader == null)
                    return results;

                int i = 0;
                while (dbc.dataReader.Read())
                {
                    i++;

                    tmp = new TProductPricesCustomerCategory();

                    tmp.LoadData(dbc.dataReader);

                    results.Add(tmp);

                    if ((resultCount >= 0) && (i >= resultCount))
                        break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbc);
            }

            return results;
        }

        protected override TBase.eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();
            int oldVersion = VersionNumber;

            // Writes all four columns when the object changed or is a draft; the price type goes
            // out as the raw _CalcFromBasePrice bool, not as the enum.
            if (this.SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("CustomerID", CustomerID));
                columns.Add(new columnInfo("ProductCategoryID", ProductCategoryID));                  
                columns.Add(new columnInfo("Markup", Markup));
                columns.Add(new columnInfo("CalcFromBasePrice", _CalcFromBasePrice));

                // oldVersion comes back from DoUpdate by ref and becomes the new VersionNumber.
                ID = DoUpdate(columns, ref oldVersion, isDraft);
                VersionNumber = oldVersion;
            }           
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {


                // Reads by column name; a missing column throws IndexOutOfRangeException, which is
                // passed to MissingColumnError with the table name.
                _CustomerID = AssignValue(_CustomerID, dr["CustomerID"]);
                _ProductCategoryID = AssignValue(_ProductCategoryID, dr["ProductCategoryID"]);
                _Markup = AssignValue(_Markup, dr["Markup"]);
                _CalcFromBasePrice = AssignValue(_CalcFromBasePrice, dr["CalcFromBasePrice"]);

            }
            catch (System.IndexOutOfRangeException ioore)
            {
                TBase.MissingColumnError(DatabaseTableName, ioore.Message);
            }
        }
    }
}
