/*
 * Maps three stored record kinds to objects: contract product lines, links from a contract to an
 * address grouping, and links from an address grouping to a row of another table for a stated
 * reason. Each class reads its row when its ID constructor gets a positive ID. Public GetList
 * overloads build SQL and pass it to a private GetList that loads one object per reader row and
 * always calls GetListEnd. LoadDataSpecific copies columns into fields, and UpdateSpecific gathers
 * columns for DoUpdate. Related records are cached behind _CACHED flags that some ID setters
 * clear, and a standard product line reads its description, prices and currency from its product.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Garrora.Data
{
    #region TContractProduct

    /// <summary>
    /// One product line on a contract. A custom line (IsCustom true) keeps its own description,
    /// prices, product code and currency in its fields. A standard line reads those from its
    /// Product each time a getter runs, so its shown values follow later changes to the product and
    /// to the global price and cost settings.
    /// </summary>
    public class TContractProduct : TBase
    {
        #region [string constants] 

        /// <summary>
        /// Both names come from TConst.ObjectMetadata keyed by this type and are set when the type
        /// initialises. GetDatabaseTableName and GetObjectFriendlyName below hand them to the base,
        /// and every query in this class uses DatabaseTableName as its table.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TContractProduct)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TContractProduct)].FriendlyName;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        #endregion

        #region [Local variables]

        // Variables
        int _ContractID;
        /// <summary>
        /// These fields hold what was loaded or set. For a standard line the getters of
        /// description, prices, product code and currency bypass them and go to the product, so the
        /// fields matter only while IsCustom is true, except _TaxCode, which TaxCode always
        /// returns.
        /// </summary>
        int _ProductID;
        decimal _Qty;
        bool _IsCustom;
        string _Description_Formatted = String.Empty;
        string _Description;
        decimal _PriceEach;
        decimal _CostEach;
        string _ProductCode;
        int _CurrencyID;
        int _TaxCode;
        #endregion

        #region [Constructors]
        /// <summary>
        /// Passing -1 means no read takes place. This is the form used for new lines and for each
        /// row object in GetList before LoadData fills it.
        /// </summary>
        public TContractProduct() : this(-1, TBase.eReadOptions.none) { }

        public TContractProduct(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;

            // Only a positive ItemID reads the database; zero or a negative ID leaves every field
            // at its default value.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        #endregion

        #region [Get Lists]
        /// <summary>
        /// Returns every row of the table. Unlike the contractID overload, this query has no {!dad}
        /// token.
        /// </summary>
        public static List<TContractProduct> GetList()
        {
            return GetList(Sql.Format(@"select * from {0} ", DatabaseTableName));
        }

        public static List<TContractProduct> GetList(int contractID)
        {
            // Sql.Format fills {0} with the table name and {1} with the contract ID, so this lists
            // the lines of one contract, with the {!dad} token left to Sql.Format as in the other
            // queries here.
            return GetList(Sql.Format(@"select * from {0} where [ContractID] = {1} {!dad}", DatabaseTableName, contractID));
        }

        /// <summary>
        /// Shared by every GetList overload: GetListStart runs the SQL and returns a container with
        /// a reader. Each row gets a fresh object built with -1, so no per-row database read
        /// happens, and LoadData fills it from the current reader row.
        /// </summary>
        static List<TContractProduct> GetList(string sqlText)
        {
            TContractProduct row = new TContractProduct();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            List<TContractProduct> list = new List<TContractProduct>();
            int _maxRecords = -1;

            try
            {
                dbc = TSuperBase.GetListStart(sqlText);

                // A null reader gives an empty list; GetListEnd in finally still runs on every
                // path.
                if (dbc.dataReader == null) return list;

                int recordIndex = 0;
                // Each Read moves to the next row and returns false after the last one, which ends
                // the loop. recordIndex counts rows only for the limit check below.
                while (dbc.dataReader.Read())
                {
                    recordIndex++;
                    row = new TContractProduct();
                    row.LoadData(dbc.dataReader, false);
                    list.Add(row);
                    // _maxRecords is -1, so this limit never applies and every row is read.
                    if (_maxRecords >= 0)
                    {
                        if (recordIndex >= _maxRecords) break;
                    }
                }
            }

            finally
            {
                TSuperBase.GetListEnd(dbc);
            }
            return list;
        }
        #endregion
        /// <summary>
        /// Deleting a line uses the Archive method of eDeleteMethod; the other two classes in this
        /// file return the same value.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return Garrora.Data.TBase.eDeleteMethod.Archive;
        }

        #region [Database]
        /// <summary>
        /// Writes the row only when something changed or the save is a draft; with neither, no
        /// column list is sent and ID and VersionNumber stay as they are.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList colUpdate = new ArrayList();
            // The version number is copied into a local because DoUpdate takes it by ref; the
            // value DoUpdate leaves in it is copied back into VersionNumber after the save.
            int vNumber = VersionNumber;

            if (this.SomethingChanged | isDraft)
            {
                // These four columns are written for every line, custom or not, and decide which
                // product the line refers to and whether the custom columns below hold real
                // values.
                colUpdate.Add(new TBase.columnInfo("ContractID", this.ContractID));
                colUpdate.Add(new TBase.columnInfo("ProductID", this.ProductID));
                colUpdate.Add(new TBase.columnInfo("Qty", this.Qty));
                colUpdate.Add(new TBase.columnInfo("IsCustom", this.IsCustom));

                // Only custom lines store their own description, prices, product code, currency
                // and tax code; standard lines take these from the product when read, so blanks
                // and zeros are written for them.
                if (this._IsCustom)
                {
                    // Description_PlainText is read through its getter, which for a custom line
                    // works out the plain text from the HTML and formatted descriptions and caches
                    // it, so saving also fills that cache.
                    colUpdate.Add(new TBase.columnInfo("Description_PlainText", this.Description_PlainText));
                    colUpdate.Add(new TBase.columnInfo("Description_HTML", this.Description));
                    colUpdate.Add(new TBase.columnInfo("Description_Formatted", this.Description_Formatted));
                    colUpdate.Add(new TBase.columnInfo("PriceEach", this.PriceEach));
                    colUpdate.Add(new TBase.columnInfo("CostEach", this.CostEach));
                    colUpdate.Add(new TBase.columnInfo("ProductCode", this.ProductCode));
                    colUpdate.Add(new TBase.columnInfo("CurrencyID", this.CurrencyID));
                    colUpdate.Add(new TBase.columnInfo("TaxCode", this.TaxCode));
                }
                else
                {
                    // TaxCode is not in this branch, so a non-custom line keeps whatever TaxCode
                    // was last stored, unlike the other custom-only columns which are cleared.
                    colUpdate.Add(new TBase.columnInfo("Description_PlainText", ""));
                    colUpdate.Add(new TBase.columnInfo("Description_HTML", ""));
                    colUpdate.Add(new TBase.columnInfo("Description_Formatted", ""));
                    colUpdate.Add(new TBase.columnInfo("PriceEach", 0m));
                    colUpdate.Add(new TBase.columnInfo("CostEach", 0m));
                    colUpdate.Add(new TBase.columnInfo("ProductCode", ""));
                    colUpdate.Add(new TBase.columnInfo("CurrencyID", 0));
                }

                // DoUpdate returns the row's ID, which replaces this.ID, so a new line gets its ID
                // from this assignment.
                this.ID = this.DoUpdate(colUpdate, ref vNumber, isDraft);

                this.VersionNumber = vNumber;
            }
        }


        /// <summary>
        /// Copies the columns of the current reader row into the fields. A column name the reader
        /// does not have raises IndexOutOfRangeException, which is reported through
        /// MissingColumnError with the table name; fields read before the missing column keep their
        /// new values and the rest keep their old ones.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                this._ContractID = AssignValue(this._ContractID, dr["ContractID"]);
                this._ProductID = AssignValue(this._ProductID, dr["ProductID"]);
                this._Qty = AssignValue(this._Qty, dr["Qty"]);
                // IsCustom is read before the branch because it decides whether the custom columns
                // are read or replaced with blanks.
                this._IsCustom = AssignValue(this._IsCustom, dr["IsCustom"]);
                // Mirrors UpdateSpecific: a non-custom row ignores the stored custom columns and
                // resets them. _TaxCode is not reset here, so it keeps its value from before the
                // load.
                if (_IsCustom)
                {
                    this._Description = AssignValue(this._Description, dr["Description_HTML"]);
                    this._Description_Formatted = AssignValue(this._Description_Formatted, dr["Description_Formatted"]);
                    this._PriceEach = AssignValue(this._PriceEach, dr["PriceEach"]);

                    this._CostEach = AssignValue(this._CostEach, dr["CostEach"]);
                    this._ProductCode = AssignValue(this._ProductCode, dr["ProductCode"]);
                    this._CurrencyID = AssignValue(this._CurrencyID, dr["CurrencyID"]);
                    this._TaxCode = AssignValue(this._TaxCode, dr["TaxCode"]);
                }
                else
                {
                    // These blanks and zeros are what the fields hold afterwards, but the public
                    // getters of a standard line never return them; they read the product instead.
                    this._Description = "";
                    this._Description_Formatted = "";
                    this._PriceEach = 0;
                    this._CostEach = 0;
                    this._ProductCode = "";
                    this._CurrencyID = 0;
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }

        }
        #endregion

        #region [CurrencyID, RW]
        /// <summary>
        /// CurrencyID is stored for every line, but only a custom line's Currency getter uses it.
        /// </summary>
        public int CurrencyID
        {
            get { return this._CurrencyID; }
            set
            {
                // The field changes and afterPropertyChanged runs only when propertyChangeChecks
                // returns true; the same gate is used by every setter in this file.
                if (this.propertyChangeChecks(this, this._CurrencyID, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._CurrencyID = value;
                    // Clearing the cache flag makes the next Currency read look up the new ID
                    // instead of returning the old currency.
                    this.Currency_CACHED = false;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [PriceEachFormatted]
        /// <summary>
        /// Formats PriceEach with the currency's DisplayFormat as a .NET numeric format string.
        /// With no currency it falls back to the plain decimal ToString in the current culture, for
        /// example 12.50m prints as 12.50 where the decimal separator is a point.
        /// </summary>
        public string PriceEachFormatted
        {
            get
            {
                // Currency is read twice here; for a custom line the second read comes from its
                // cache, and for a standard line it goes through the cached Product again.
                if (Currency == null)
                    return PriceEach.ToString();
                else
                    return PriceEach.ToString(Currency.DisplayFormat);
            }
        }
        #endregion

        #region [CostEachFormatted]
        /// <summary>
        /// Same as PriceEachFormatted but for CostEach, so a standard line's text follows the
        /// current cost mode.
        /// </summary>
        public string CostEachFormatted
        {
            get
            {
                if (Currency == null)
                    return CostEach.ToString();
                else
                    return CostEach.ToString(Currency.DisplayFormat);
            }
        }
        #endregion

        #region [CurrencyISOCode]
        /// <summary>
        /// ISOCODEA of the line's currency, or an empty string when there is none.
        /// </summary>
        public string CurrencyISOCode
        {
            get
            {
                if (Currency == null)
                    return "";
                else
                    return Currency.ISOCODEA;
            }

        }
        #endregion

        #region [CurrencySymbol]
        /// <summary>
        /// Symbol of the line's currency, or an empty string when there is none.
        /// </summary>
        public string CurrencySymbol
        {
            get
            {
                if (Currency == null)
                    return "";
                else
                    return Currency.Symbol;
            }

        }
        #endregion

        #region [Currency, TRO]
        /// <summary>
        /// Currency_CACHED and _Currency cache the custom-line lookup. The flag is public, so
        /// outside code can also reset it; within this class only the CurrencyID setter clears it.
        /// </summary>
        [GarroraCacheFlag]
        public bool Currency_CACHED = false;
        TCurrency _Currency;
        public TCurrency Currency
        {
            // Custom lines use their own CurrencyID and fall back to the default currency when the
            // record is not found; standard lines follow the product's currency, or the default
            // when there is no product.
            get
            {
                if (IsCustom)
                {
                    if (!Currency_CACHED)
                    {
                        try
                        {
                            // For a custom line saved with CurrencyID 0, this passes 0 to
                            // GetCurrencyOrDefault; a RecordNotFoundException from that call is
                            // answered with the default currency.
                            this._Currency = TCurrency.GetCurrencyOrDefault(this._CurrencyID);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                            this._Currency = TCurrency.DefaultCurrency;
                        }
                        Currency_CACHED = true;
                    }
                    return this._Currency;
                }
                else
                {
                    // The standard branch caches nothing itself; each read goes through Product,
                    // which is cached, and then Product.Currency.
                    if (this.Product == null) return TCurrency.DefaultCurrency;
                    return this.Product.Currency;
                }
            }
        }
        #endregion

        #region [CostEach, RW]
        /// <summary>
        /// The setter always stores into _CostEach, but the getter returns it only for a custom
        /// line, and UpdateSpecific saves it only then; on a standard line a value set here is not
        /// shown or written while IsCustom stays false.
        /// </summary>
        public decimal CostEach
        {
            // With Product_CACHED false, the Product getter below reads the database again, so
            // each call can cost a query.
            get
            {
                if (IsCustom)
                    return _CostEach;
                // For standard lines the cost depends on the global cost mode: average cost (0
                // when the product has none), base price, or otherwise last cost.
                if (Product != null)
                {
                    // The mode is read from Settings on every call, so a change of mode changes
                    // the value at once. For example, in AverageCost mode a product with no
                    // average cost gives 0, not its last cost.
                    if (Settings.Products.CostPriceMode == Settings.Products.eProductCostMode.AverageCost)
                    {
                        if (Product.AverageCost.HasValue)
                            return Product.AverageCost.Value;
                        return 0;
                    }
                    else if (Settings.Products.CostPriceMode == Settings.Products.eProductCostMode.BasePrice)
                    {
                        return Product.BasePrice;
                    }
                    else
                    {
                        return Product.LastCost;
                    }
                }
                else
                    return 0;
            }
            set
            {
                if (this.propertyChangeChecks(this, this._CostEach, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._CostEach = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        #region [Contract, TRO]

        /// <summary>
        /// Unlike the other cache flags, this one has no GarroraCacheFlag attribute.
        /// </summary>
        public bool Contract_CACHED = false;
        TContract _Contract;
        /// <summary>
        /// Loads the contract on first use and caches it, including a null result when ContractID
        /// is zero or below or the contract is not found, until the ContractID setter clears the
        /// cache.
        /// </summary>
        public TContract Contract
        {
            get
            {
                if (!Contract_CACHED)
                {
                    // Cleared first so that a failed lookup leaves null rather than the contract
                    // from an earlier ID.
                    _Contract = null;

                    try
                    {
                        // Any_USE_WITH_CARE lets the product line find its contract even when that
                        // contract would not pass the Active read used by TContractAddressLink.
                        if (this.ContractID > 0)
                            _Contract = new TContract(ContractID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }
                    // Set even when nothing was found, so a missing contract is not looked up
                    // again on each read.
                    Contract_CACHED = true;
                }

                return _Contract;
            }
        }
        #endregion

        #region [PriceEach, RW]

        /// <summary>
        /// The setter stores _PriceEach for any line, but as with CostEach only a custom line
        /// returns or saves it. Example: in a mode other than the two named ones, with product ID
        /// 42 and a company price entry for product 42 of 9.00, a standard line returns 9.00; with
        /// no such entry it returns Product.SellPrice.
        /// </summary>
        public decimal PriceEach
        {
            // For standard lines the price depends on the global sell mode. Any mode other than
            // BasePrice and CopyBaseAndMarkup looks for a price agreed with the contract's company
            // and falls back to the product's sell price.
            get
            {
                if (IsCustom)
                    return _PriceEach;
                if (Product != null)
                {
                    if (Settings.Products.SellPriceMode == Settings.Products.eProductSellMode.BasePrice)
                        return Product.BasePrice;
                    else if (Settings.Products.SellPriceMode == Settings.Products.eProductSellMode.CopyBaseAndMarkup)
                        return Product.SellPrice;
                    else
                    {
                        // c stays null when there is neither a parent contract nor a contract
                        // found from ContractID, and then the product's own sell price is used.
                        TContract c;
                        // A parent contract already in memory is used first, so a contract that
                        // has not been saved, or has unsaved changes, still picks up its company's
                        // prices.
                        if (ParentObject != null && ParentObject is TContract)
                        {
                            c = ParentObject as TContract;
                        }
                        else
                        {
                            c = Contract;
                        }

                        // Find the relevent customer price
                        TProductPricesCustomer customerPrice = null;
                        if (c != null && c.Company != null)
                        {
                            // List.Find returns the first entry whose ProductID matches, or null
                            // when none does; if a company has two entries for the same product,
                            // the first one in its list wins.
                            customerPrice = c.Company.ProductPrices.Find(delegate (TProductPricesCustomer z) { return z.ProductID == Product.ID; });
                        }

                        if (customerPrice != null)
                            return customerPrice.SellPrice;
                        else
                            return Product.SellPrice;
                    }
                }
                else
                    return 0;
            }
            set
            {
                if (this.propertyChangeChecks(this, this._PriceEach, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._PriceEach = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [IsCustom, RW]

        /// <summary>
        /// Switching IsCustom changes at once which source every getter uses, and it clears no
        /// cache flag. A standard line that is loaded and then made custom shows the blanks and
        /// zeros LoadDataSpecific put in its fields until new values are set.
        /// </summary>
        public bool IsCustom
        {
            get
            {
                return this._IsCustom;
            }
            set
            {
                if (this.propertyChangeChecks(this, this._IsCustom, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._IsCustom = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [TaxCode, RW]

        /// <summary>
        /// Unlike the other custom-only values, TaxCode always returns the stored field, whether or
        /// not the line is custom.
        /// </summary>
        public int TaxCode
        {
            get
            {
                return this._TaxCode;
            }
            set
            {
                if (this.propertyChangeChecks(this, this._TaxCode, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._TaxCode = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [Description_Formatted, RW]
        /// <summary>
        /// For a standard line this returns Product.Description, the same text Description and
        /// Description_PlainText give, so all three match for such lines.
        /// </summary>
        public string Description_Formatted
        {
            get
            {
                if (IsCustom)
                {
                    // The null test is on _Description, not _Description_Formatted: with no HTML
                    // description this returns an empty string even when formatted text exists.
                    if (this._Description == null)
                        return "";
                    return this._Description_Formatted;
                }
                else
                {
                    if (Product != null)
                        return Product.Description;
                    else
                        return "";
                }
            }
            // Clearing Description_PlainText_CACHED makes the next plain-text read rebuild it from
            // the new formatted text.
            set
            {
                // The change check compares against _Description_Formatted, the field assigned.
                if (this.propertyChangeChecks(this, this._Description_Formatted, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._Description_Formatted = value;
                    Description_PlainText_CACHED = false;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [Description, RW]
        /// <summary>
        /// For a custom line this is the HTML description saved as Description_HTML; null reads as
        /// an empty string.
        /// </summary>
        public string Description
        {
            get
            {
                if (IsCustom)
                {
                    if (this._Description == null)
                        return "";
                    return this._Description;
                }
                else
                {
                    if (Product != null)
                        return Product.Description;
                    else
                        return "";
                }
            }
            // As with Description_Formatted, the plain-text cache is cleared so it is rebuilt from
            // the new HTML on the next read.
            set
            {
                if (this.propertyChangeChecks(this, this._Description, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._Description = value;
                    Description_PlainText_CACHED = false;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion
        #region [Description_PlainText, RW]
        /// <summary>
        /// Private, unlike the other cache flags here, so only the two description setters in this
        /// class clear it.
        /// </summary>
        [GarroraCacheFlag]
        private bool Description_PlainText_CACHED = false;
        string _Description_PlainText;
        [GarroraReportOptions(true, true, "Description")]
        public string Description_PlainText
        {
            get
            {
                if (IsCustom)
                {
                    // The plain text is worked out from the HTML and formatted descriptions and
                    // cached in _Description_PlainText until a description setter clears
                    // Description_PlainText_CACHED.
                    return GetPlainText(Description, Description_Formatted, ref this._Description_PlainText, ref Description_PlainText_CACHED);
                }
                else
                {
                    if (Product != null)
                        return Product.Description;
                    else
                        return "";
                }
            }
            // This setter assigns _Description_PlainText directly and leaves
            // Description_PlainText_CACHED as it was.
            set
            {
                // Setting plain text overwrites the HTML and formatted descriptions with the same
                // value.
                if (this.propertyChangeChecks(this, this._Description, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._Description = value;
                    this._Description_PlainText = value;
                    this._Description_Formatted = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [ContractID, RW]
        /// <summary>
        /// Changing ContractID makes the next Contract read look up the new contract.
        /// </summary>
        public int ContractID
        {
            get { return this._ContractID; }
            set
            {
                if (this.propertyChangeChecks(this, this._ContractID, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._ContractID = value;
                    Contract_CACHED = false;
                    // Both flag and field are cleared so the next Contract read fetches the new
                    // contract.
                    _Contract = null;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [Qty, RW]

        public decimal Qty
        {
            get { return this._Qty; }
            set
            {
                if (this.propertyChangeChecks(this, this._Qty, value, MethodBase.GetCurrentMethod().Name))
                {
                    // Negative quantities are stored as 0, for example -3 becomes 0; the change
                    // check still ran against the value passed in.
                    if (value < 0)
                        _Qty = 0;
                    else
                        this._Qty = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [ProductID, RW]

        /// <summary>
        /// Clearing Product_CACHED makes the next Product read load the new product, and with it a
        /// standard line's prices, cost, description, code and currency all follow the new product.
        /// </summary>
        public int ProductID
        {
            get { return this._ProductID; }
            set
            {
                if (this.propertyChangeChecks(this, this._ProductID, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._ProductID = value;
                    Product_CACHED = false;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [ProductCategory, R]
        /// <summary>
        /// Category description of the product, or an empty string when there is no product or it
        /// has no category.
        /// </summary>
        public string ProductCategory
        {
            get
            {
                if (this.Product != null && this.Product.ProductCategory != null) return this.Product.ProductCategory.Description;
                return "";
            }
        }
        #endregion

        #region [ProductCode, RW]

        /// <summary>
        /// Custom lines return their stored code, which can be null; standard lines return the
        /// product's code or an empty string.
        /// </summary>
        public string ProductCode
        {
            get
            {
                if (IsCustom)
                    return _ProductCode;
                else
                {
                    if (Product != null)
                        return Product.ProductCode;
                    else
                        return "";
                }
            }
            set
            {
                if (this.propertyChangeChecks(this, this._ProductCode, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._ProductCode = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion
        #region [ProductDescription, R]
        /// <summary>
        /// For a custom line this is the plain text from Description_PlainText, not the HTML; for a
        /// standard line it is the product's description or an empty string.
        /// </summary>
        public string ProductDescription
        {
            get
            {
                if (IsCustom)
                    return Description_PlainText;
                else
                {
                    if (Product != null)
                        return Product.Description;
                    else
                        return "";
                }
            }
        }

        #endregion

        #region [Product, TRO]

        /// <summary>
        /// Product_CACHED and _Product hold the product found for ProductID; the ProductID setter
        /// is what clears the flag inside this class.
        /// </summary>
        [GarroraCacheFlag]
        public bool Product_CACHED = false;
        TProduct _Product;
        public TProduct Product
        {
            get
            {
                if (!Product_CACHED)
                {
                    _Product = null;
                    try
                    {
                        // Archived read options let lines whose product has since been archived
                        // still show it. A product that is not found is cached as null until
                        // ProductID changes.
                        _Product = new TProduct(ProductID, TBase.eReadOptions.Archived);

                        // Attach Customer pricing if we have it
                        TContract c;
                        // A parent contract already in memory is used first, as in PriceEach, so
                        // pricing follows unsaved contract changes.
                        if (this.ParentObject != null && this.ParentObject is TContract)
                        {
                            c = this.ParentObject as TContract;
                        }
                        else
                        {
                            c = this.Contract;
                        }
                        if (c != null && c.Company != null)
                        {
                            // The match uses _ProductID, the ID the product was read with.
                            TProductPricesCustomer customerPrice = c.Company.ProductPrices.Find(delegate (TProductPricesCustomer z) { return z.ProductID == this._ProductID; });
                            if (customerPrice != null)
                            {
                                // Attaching the customer price to the product lets callers of
                                // Product see the agreed price without searching the company's
                                // price list again.
                                _Product.CustomerPriceOverride = customerPrice;
                            }
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }
                    // Set after a failed lookup too, so a missing product stays null until
                    // ProductID changes or the flag is reset.
                    Product_CACHED = true;
                }

                return _Product;
            }
        }

        #endregion

        /// <summary>
        /// Root is the nearest TContract above this line.
        /// </summary>
        public override TBase Root
        {
            get { return FindRoot(typeof(TContract)); }
        }
    }
    #endregion

    #region TContractAddressLink

    /// <summary>
    /// Links one contract to an address. The address is held by its grouping rather than by an ID,
    /// so the link follows the current version of the address.
    /// </summary>
    public class TContractAddressLink : TBase
    {
        #region [Constructors]
        /// <summary>
        /// Passing -1 skips the read; GetList uses this form for each row before LoadData.
        /// </summary>
        public TContractAddressLink() : this(-1, TBase.eReadOptions.none) { }

        /// <summary>
        /// Only a positive ItemID reads the database; otherwise the link starts empty.
        /// </summary>
        public TContractAddressLink(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;

            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        #endregion

        #region [Get Lists]
        /// <summary>
        /// Every link row, with no {!dad} token in the query.
        /// </summary>
        public static List<TContractAddressLink> GetList()
        {
            return GetList(Sql.Format(@"select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// Links for one contract, with the {!dad} token as in TContractProduct.GetList(int).
        /// </summary>
        public static List<TContractAddressLink> GetList(int contractID)
        {
            return GetList(Sql.Format(@"select * from {0} where [ContractID] = {1} {!dad}", DatabaseTableName, contractID));
        }


        #endregion

        #region [Helpers]

        // Returns the addresses for the specified ContractID
        public static List<TAddress> GetAddresses(int contractID)
        {
            // Addresses come back in the order GetList returns the links, since that query has no
            // ORDER BY; a link whose address cannot be found adds nothing, so the result can be
            // shorter than the link list.
            List<TAddress> retList = new List<TAddress>();

            foreach (TContractAddressLink row in TContractAddressLink.GetList(contractID))
            {
                try
                {
                    // The grouping resolves to the address's current version; addresses not found
                    // or not active are skipped instead of failing the whole list.
                    int addID = TBase.GetCurrentVersionIDFromGrouping("Address", row.AddresssGrouping);
                    // The ID from the grouping is passed through GetCurrentVersionID again before
                    // the address is read with Active options.
                    TAddress address = new TAddress(TBase.GetCurrentVersionID("Address", addID), TBase.eReadOptions.Active);
                    retList.Add(address);
                }
                catch (Core.Exceptions.RecordNotFoundException) { }
            }

            return retList;
        }

        // Returns true if we have a contract to cover the specified AddressGrouping
        public static bool DoesAddressHaveContract(int addressGrouping)
        {
            // True only for a positive ID; GetContractIDForAddress returns -1 when no contract is
            // left after its filters.
            return GetContractIDForAddress(addressGrouping) > 0;
        }

        // Returns the contractID to cover the specified AddressGrouping
        public static int GetContractIDForAddress(int addressGrouping)
        {
            // Both tables get their own {!dad} filter, so a link is dropped when either the link
            // row or its contract row is excluded by that filter.
            string includeDadOrders = Sql.Format("{!dad}", true, DatabaseTableName);
            string includeDadContracts = Sql.Format("{!dad}", true, TContract.DatabaseTableName);

            // Selecting only the link table's columns keeps LoadData to the link columns, and the
            // inner join keeps only links whose ContractID matches a row in the contract table.
            List<TContractAddressLink> items = TContractAddressLink.GetList(Sql.Format(@"select {0}.* from {0} INNER JOIN {1} ON ({0}.[ContractID]={1}.[ID]) where [AddressGrouping]={2} " + includeDadOrders + " " + includeDadContracts, DatabaseTableName, TContract.DatabaseTableName, addressGrouping));
            // Contract loads with Active read options and comes back null when the record is not
            // found or ContractID is not positive; those links go first so the later filters can
            // read Contract without a null check.
            items.RemoveAll(o => o.Contract == null);
            // Suspended contracts are dropped even when they are in force by date.
            items.RemoveAll(o => o.Contract.SuspendContract);
            // Only contracts in force today survive: an end date before today or a start date
            // after today drops the link, and dates are compared without the time of day, so a
            // contract ending today still counts.
            items.RemoveAll(o => o.Contract.EndDate.HasValue && o.Contract.EndDate.Value.Date < DateTime.Today.Date);
            // Example: a contract that ended yesterday or starts tomorrow is dropped, while one
            // ending today or starting today is kept; a contract with no start or end date passes
            // the matching test.
            items.RemoveAll(o => o.Contract.StartDate.HasValue && o.Contract.StartDate.Value.Date > DateTime.Today.Date);

            // Newest link first by DateAdded, so when several live contracts cover the same
            // address the most recently linked one wins.
            items.Sort((a, b) => b.DateAdded.CompareTo(a.DateAdded));

            // List.Sort does not keep the order of equal items, so when two links share the same
            // DateAdded either one may come first.
            if (items.Count > 0) return items[0].ContractID;

            // -1 means no contract covers the address; DoesAddressHaveContract relies on any valid
            // ID being greater than zero.
            return -1;
        }

        #endregion

        /// <summary>
        /// Same reader loop as TContractProduct's: one new object per row, filled by LoadData, with
        /// GetListEnd always called.
        /// </summary>
        static List<TContractAddressLink> GetList(string sqlText)
        {

            TContractAddressLink row = new TContractAddressLink();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            List<TContractAddressLink> list = new List<TContractAddressLink>();
            int _maxRecords = -1;

            try
            {
                dbc = TSuperBase.GetListStart(sqlText);

                if (dbc.dataReader == null) return list;

                int recordIndex = 0;
                while (dbc.dataReader.Read())
                {
                    recordIndex++;
                    row = new TContractAddressLink();
                    row.LoadData(dbc.dataReader, false);
                    list.Add(row);
                    if (_maxRecords >= 0)
                    {
                        if (recordIndex >= _maxRecords) break;
                    }
                }
            }

            finally
            {
                TSuperBase.GetListEnd(dbc);
            }
            return list;
        }
        /// <summary>
        /// Deleting a link uses the Archive method, as for the other two classes in this file.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return Garrora.Data.TBase.eDeleteMethod.Archive;
        }

        #region [Database]
        /// <summary>
        /// Only the contract ID and the address grouping are written, and only when something
        /// changed or the save is a draft.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList colUpdate = new ArrayList();
            int vNumber = VersionNumber;

            if (this.SomethingChanged | isDraft)
            {
                colUpdate.Add(new TBase.columnInfo("ContractID", this.ContractID));
                colUpdate.Add(new TBase.columnInfo("AddressGrouping", this.AddresssGrouping));

                this.ID = this.DoUpdate(colUpdate, ref vNumber, isDraft);

                this.VersionNumber = vNumber;
            }
        }

        /// <summary>
        /// A column missing from the reader is reported through MissingColumnError instead of being
        /// thrown on.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                this._ContractID = AssignValue(this._ContractID, dr["ContractID"]);
                this._AddresssGrouping = AssignValue(this._AddresssGrouping, dr["AddressGrouping"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }

        }

        #endregion

        #region [string constants] 

        /// <summary>
        /// Though declared after the methods that use it, this static field is set when the type
        /// initialises, before any of those methods can run.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TContractAddressLink)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TContractAddressLink)].FriendlyName;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        #endregion

        #region [Local variables]

        // Variables
        int _ContractID;
        /// <summary>
        /// Holds an address grouping, not an address ID; GetAddresses turns it into the current
        /// address.
        /// </summary>
        int _AddresssGrouping;
        #endregion

        #region [ContractID, RW]


        public int ContractID
        {
            get { return this._ContractID; }
            set
            {
                if (this.propertyChangeChecks(this, this._ContractID, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._ContractID = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [AddresssGrouping, RW]

        public int AddresssGrouping
        {
            get { return this._AddresssGrouping; }
            set
            {
                if (this.propertyChangeChecks(this, this._AddresssGrouping, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._AddresssGrouping = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [Contract, TRO]
        /// <summary>
        /// Caches the contract read with Active options, including a null result when it is not
        /// found.
        /// </summary>
        [GarroraCacheFlag]
        public bool Contract_CACHED = false;
        TContract _Contract;
        public TContract Contract
        {
            get
            {
                if (!Contract_CACHED)
                {
                    _Contract = null;
                    // A ContractID of zero or below gives null without trying a read.
                    if (this.ContractID > 0)
                    {
                        try
                        {
                            _Contract = new TContract(ContractID, Garrora.Data.TBase.eReadOptions.Active);
                        }
                        catch (Core.Exceptions.RecordNotFoundException) { }
                    }
                    Contract_CACHED = true;
                }

                return _Contract;
            }
        }
        #endregion
    }
    #endregion

    #region TLinkerAddress

    /// <summary>
    /// Records that an address grouping is linked to a row in another table, named by that table
    /// and the row's ID, for a stated reason.
    /// </summary>
    public class TLinkerAddress : TBase
    {
        #region "[enum eLinkReason]"

        /// <summary>
        /// Stored in the Reason column by name; UNKNOWN is what LoadDataSpecific falls back to when
        /// the stored text cannot be parsed.
        /// </summary>
        public enum eLinkReason
        {
            UNKNOWN,
            EngineerToAddress
        }

        #endregion

        #region [Constructors]
        /// <summary>
        /// Passing -1 skips the read; the list loader builds each row this way before LoadData.
        /// </summary>
        public TLinkerAddress() : this(-1, TBase.eReadOptions.none) { }

        public TLinkerAddress(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;

            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Creates and saves the link at once. A key violation means an identical link already
        /// exists and is ignored, so calling this twice for the same link is harmless.
        /// </summary>
        public TLinkerAddress(int addressGrouping, TBase linkingObject, eLinkReason reason)
        {
            // Add is called before the fields are filled, and the fields are then set directly, so
            // the property setters and their change checks do not run for these values.
            this.Add();

            this._AddressGrouping = addressGrouping;
            // The link keeps the other record's table name and its current ID.
            this._ForeignTable = linkingObject._databaseTableName;
            this._ForeignID = linkingObject.ID;
            this._Reason = reason;

            try
            {
                // UpdateSpecific already absorbs a GarroraKeyViolation from DoUpdate; this catch
                // also absorbs one raised elsewhere in Update.
                this.Update();
            }
            catch (Core.Exceptions.GarroraKeyViolation) { }
        }
        #endregion
        #region [Helpers]

        /// <summary>
        /// Looks up one link by all four keys. Example: if two identical rows match, items.Count is
        /// 2 and the result is null, the same as when none match.
        /// </summary>
        public static TLinkerAddress GetLinker(int addressGrouping, string foreignTable, int foreignID, eLinkReason reason)
        {
            // Single quotes are doubled because the table name is put inside a quoted SQL literal.
            string safeForeignTable = (foreignTable ?? "").Replace("'", "''");
            List<TLinkerAddress> items = GetList(Sql.Format(@"select * from {0} where AddressGrouping={1} and ForeignTable='{2}' and ForeignID={3} and Reason='{4}' {!dad}", DatabaseTableName, addressGrouping, safeForeignTable, foreignID, reason));
            // Zero matches or more than one both give null.
            if (items.Count == 1)
                return items[0];
            else
                return null;
        }

        #endregion

        #region [Get Lists]
        /// <summary>
        /// A null foreignTable is turned into an empty string, so it queries ForeignTable = ''
        /// instead of failing. Example: foreignID "12" queries ForeignID = 12.
        /// </summary>
        public static List<TLinkerAddress> GetList(string foreignTable, string foreignID, TLinkerAddress.eLinkReason reason)
        {
            string safeForeignTable = (foreignTable ?? "").Replace("'", "''");
            int safeForeignID;
            // A foreignID that is not a whole number becomes 0, which queries ForeignID = 0
            // instead of failing.
            int.TryParse(foreignID, out safeForeignID);
            return GetList(Sql.Format(@"select * from {0} where [ForeignTable]='{1}' and [ForeignID] = {2} and [Reason]='{3}' {!dad}", DatabaseTableName, safeForeignTable, safeForeignID, reason.ToString()));
        }

        /// <summary>
        /// Links of one reason for a single address grouping.
        /// </summary>
        public static List<TLinkerAddress> GetList(int addressGrouping, TLinkerAddress.eLinkReason reason)
        {
            return TLinkerAddress.GetList(Sql.Format(@"select * from {0} where [AddressGrouping]={1} and [Reason]='{2}' {!dad}", DatabaseTableName, addressGrouping, reason));
        }

        /// <summary>
        /// Every link of one reason, across all address groupings and foreign tables.
        /// </summary>
        public static List<TLinkerAddress> GetList(eLinkReason reason)
        {
            return GetList(Sql.Format("SELECT * FROM {0} WHERE Reason = '{1}' {!dad}", DatabaseTableName, reason));
        }

        public static List<TLinkerAddress> GetList(eLinkReason reason, DateTime minAddedDate)
        {
            // The date is formatted by the current database so the literal suits that database's
            // SQL dialect.
            string s = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(minAddedDate);
            // Strictly later than minAddedDate, oldest first.
            return GetList(Sql.Format("SELECT * FROM {0} WHERE Reason = '{1}' and DateAdded > {2} {!dad} ORDER BY DateAdded ASC", DatabaseTableName, reason, s));
        }

        /// <summary>
        /// Every link row with the {!dad} token applied, unlike the parameterless GetList of the
        /// other two classes.
        /// </summary>
        public static List<TLinkerAddress> GetList()
        {
            return GetList(Sql.Format(@"select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Same reader loop as the other two classes: one new object per row, filled by LoadData,
        /// with GetListEnd always called.
        /// </summary>
        static List<TLinkerAddress> GetList(string sqlText)
        {
            TLinkerAddress row = new TLinkerAddress();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            List<TLinkerAddress> list = new List<TLinkerAddress>();
            int _maxRecords = -1;

            try
            {
                dbc = TSuperBase.GetListStart(sqlText);

                if (dbc.dataReader == null) return list;

                int recordIndex = 0;
                while (dbc.dataReader.Read())
                {
                    recordIndex++;
                    row = new TLinkerAddress();
                    row.LoadData(dbc.dataReader, false);
                    list.Add(row);
                    if (_maxRecords >= 0)
                    {
                        if (recordIndex >= _maxRecords) break;
                    }
                }
            }

            finally
            {
                TSuperBase.GetListEnd(dbc);
            }
            return list;
        }
        #endregion
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return Garrora.Data.TBase.eDeleteMethod.Archive;
        }

        #region [Database]
        /// <summary>
        /// Reason is written as its name, for example EngineerToAddress, which is the text
        /// LoadDataSpecific parses back.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList colUpdate = new ArrayList();
            int vNumber = VersionNumber;

            if (this.SomethingChanged | isDraft)
            {
                colUpdate.Add(new TBase.columnInfo("AddressGrouping", this.AddressGrouping));
                colUpdate.Add(new TBase.columnInfo("ForeignID", this.ForeignID));
                colUpdate.Add(new TBase.columnInfo("ForeignTable", this.ForeignTable));
                colUpdate.Add(new TBase.columnInfo("Reason", this.Reason.ToString()));

                // A duplicate link is ignored. ID then keeps its old value, but VersionNumber is
                // still assigned from vNumber.
                try
                {
                    this.ID = this.DoUpdate(colUpdate, ref vNumber, isDraft);
                }
                catch (Core.Exceptions.GarroraKeyViolation)
                {
                }
                this.VersionNumber = vNumber;
            }
        }

        /// <summary>
        /// Reads the grouping, the foreign ID and table, then parses Reason from its text.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                this._AddressGrouping = AssignValue(this._AddressGrouping, dr["AddressGrouping"]);
                this._ForeignID = AssignValue(this._ForeignID, dr["ForeignID"]);
                this._ForeignTable = AssignValue(this._ForeignTable, dr["ForeignTable"]);

                // A reason that is missing, or is not a name in eLinkReason, loads as UNKNOWN.
                this._Reason = TLinkerAddress.eLinkReason.UNKNOWN;
                string test = "";
                test = AssignValue(test, dr["Reason"]);
                if ((test != null))
                {
                    try
                    {
                        // Enum.Parse here is case-sensitive, so engineertoaddress in lower case
                        // throws and gives UNKNOWN, while a numeric string such as 1 parses to
                        // EngineerToAddress.
                        this._Reason = ((TLinkerAddress.eLinkReason)(System.Enum.Parse(typeof(TLinkerAddress.eLinkReason), test)));
                    }
                    catch (ArgumentException)
                    {
                        this._Reason = Garrora.Data.TLinkerAddress.eLinkReason.UNKNOWN;
                    }
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        #endregion

        #region [string constants]

        /// <summary>
        /// Set when the type initialises, before any query in this class runs, like the constants
        /// of the other two classes.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TLinkerAddress)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TLinkerAddress)].FriendlyName;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        #endregion

        #region [Local variables]

        // Variables
        int _AddressGrouping;
        int _ForeignID;
        /// <summary>
        /// Holds the name of the other record's table, taken from its _databaseTableName when the
        /// link is created.
        /// </summary>
        string _ForeignTable;
        eLinkReason _Reason;
        #endregion

        #region [AddressGrouping, RW]
        public int AddressGrouping
        {
            get { return this._AddressGrouping; }
            set
            {
                if (this.propertyChangeChecks(this, this._AddressGrouping, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._AddressGrouping = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [ForeignID, RW]
        public int ForeignID
        {
            get { return this._ForeignID; }
            set
            {
                if (this.propertyChangeChecks(this, this._ForeignID, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._ForeignID = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [ForeignTable, RW]
        [DatabaseFieldName("ForeignTable")]
        public string ForeignTable
        {
            get { return this._ForeignTable; }
            set
            {
                if (this.propertyChangeChecks(this, this._ForeignTable, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._ForeignTable = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region [Reason, RW]

        /// <summary>
        /// The chosen reason is saved by name in UpdateSpecific and is one of the keys GetLinker
        /// and the GetList overloads match on.
        /// </summary>
        public eLinkReason Reason
        {
            get { return _Reason; }
            set
            {
                if (this.propertyChangeChecks(this, this._Reason, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._Reason = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion
    }
    #endregion
}
