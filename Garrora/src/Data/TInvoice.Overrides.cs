/*
 * Extends the partial invoice entity with list queries, default values for new invoices, privilege
 * checks, stock-allocation bookkeeping, and the mapping between the invoice object and its row.
 * Every list query builds a SQL string, expands it through Sql.Format and passes it to GetListSQL.
 * GetListSQL turns each row into a new TInvoice and, when asked, attaches the account manager name
 * from two aliased columns. Setting State to Edit snapshots the stock-controlled items.
 * UpdateSpecific later hands that snapshot to StockDifferenceProcessor, then saves addresses, the
 * invoice row, items, classifications, item groups and documents in that order. Delete releases
 * allocated stock before handing over to the base delete.
 */
using Garrora.Interfaces;
using Garrora.Stock;
using static Garrora.Stock.Items;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using Core.Exceptions;
using Garrora.Accounting.Interfaces;

namespace Garrora.Data
{
    partial class TInvoice : IAccountingInvoiceObject, IIsLinkable, IHasItemsWithStockAllocation, IHasProjects, IHasCalls, IHasContracts
    {
        // these need adding by a standard process
        #region "Additional Properties"
        // ========================================================================================== Additional Properties

        public static List<TInvoice> GetList(DateTime DueDate)
        {
            // FormatDateAndTime renders the due date as a literal in the current database's date
            // syntax. Despite its name, the SQL variable holds only that date fragment, which is
            // spliced in as placeholder {1}.
            string SQL = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DueDate);

            // Returns unpaid, non-template invoices due on or before DueDate, latest due date
            // first. The {false} and {!dad} tokens are left for Sql.Format to expand. Passing
            // false skips the account manager columns, which this query does not select.
            return TInvoice.GetListSQL(Sql.Format("select * from {0} where ([Paid] = {false}) and [IsTemplate]={false} and [DueByDate] <= {1} {!dad} Order By DueByDate Desc", DatabaseTableName, SQL), false);
        }

        /// <summary>
        /// Counts the rows GetList(DateTime) would return, using the same filter without the
        /// ordering. The two filters must be changed together or the count and the list will
        /// disagree.
        /// </summary>
        public static int GetListCount(DateTime DueDate)
        {
            string SQL = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DueDate);
            return Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from {0} where ([Paid] = {false}) and [IsTemplate]={false} and [DueByDate] <= {1} {!dad} ", DatabaseTableName, SQL)).Value;
        }

        /// <summary>
        /// Gets Invoices to which the given account manager is attached via their associated 
        /// customers.
        /// </summary>
        /// <param name="accountManagerID">ID of the account manager as the search key</param>
        /// <param name="start">Optional start date to search from.</param>
        /// <param name="end">Optional end date to search to.</param>
        /// <returns>Returns a list of the invoices to which the account manager is attached.
        /// If the account manager isn't attached to any customers, or the they do not
        /// have any associated invoices, the list will be empty.</returns>
        public static List<TInvoice> GetList(int accountManagerID, DateTime? start, DateTime? end)
        {
            var SQL = "";

            // Note: This must remain an inner join.
            SQL = "select * from ({0}  " +
                "inner join Company on Company.ID = {0}.[CompanyID]) where " +
                "([company].[AccountManagerID] = {1} ) and {0}.[IsTemplate]={false} ";

            // The date range applies only when both bounds are given. With one bound or none,
            // every non-template invoice for the manager's companies is returned. Both bounds are
            // inclusive.
            if (start.HasValue && end.HasValue)
            {
                string sDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(start.Value);
                string eDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(end.Value);
                // The date literals are appended straight after the IsTemplate condition. The
                // trailing space in the base string is what separates the two.
                SQL += "AND [InvoiceDate]>=" + sDate + " AND [InvoiceDate]<=" + eDate;
            }

            // {0} becomes the invoice table name and {1} the manager ID, and {false} is expanded
            // in the same call. Because select * spans the join, the rows also carry Company
            // columns alongside the invoice columns.
            SQL = Sql.Format(SQL, DatabaseTableName, accountManagerID);
            return TInvoice.GetListSQL(SQL, false);
        }

        /// <summary>
        /// Returns every non-template invoice with the account manager's first name and surname in
        /// aliased columns. The left joins keep invoices that have no company or no manager,
        /// leaving those two columns null.
        /// </summary>
        public static List<TInvoice> GetList_PreloadAccountManager()
        {
            return TInvoice.GetListSQL(Sql.Format(
                "select {0}.*, Contact.Firstname as [ACC_MAN_FIRST], Contact.Surname as [ACC_MAN_SUR] from ((Invoice left join Company on Invoice.CompanyID = Company.ID) left join Contact on company.AccountManagerID = Contact.ID ) where [IsTemplate]={false} {!dad} ", true, DatabaseTableName, DatabaseTableName), true);
        }

        /// <summary>
        /// Same query as the parameterless overload, limited to invoice dates from startDate to
        /// endDate inclusive. Unlike GetListWithAccountManager, both dates are required here.
        /// </summary>
        public static List<TInvoice> GetList_PreloadAccountManager(DateTime startDate, DateTime endDate)
        {
            string sDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string eDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            // InvoiceDate and IsTemplate are unqualified in this query. A column of the same name
            // added to Company or Contact would make the reference ambiguous.
            return TInvoice.GetListSQL(Sql.Format(
                "select {0}.*, Contact.Firstname as [ACC_MAN_FIRST], Contact.Surname as [ACC_MAN_SUR] from ((Invoice left join Company on Invoice.CompanyID = Company.ID) left join Contact on company.AccountManagerID = Contact.ID ) where [IsTemplate]={false} AND [InvoiceDate]>=" + sDate + " AND [InvoiceDate]<=" + eDate + " {!dad} ", true, DatabaseTableName, DatabaseTableName), true);
        }

        /// <summary>
        /// Get a list of the invoices with account manager information using the optional start and end dates as filters.
        /// </summary>
        /// <param name="start">Optional. The start date of invoice date.</param>
        /// <param name="end">Optiona. The end date of invoice date.</param>
        public static List<TInvoice> GetListWithAccountManager(DateTime? start, DateTime? end)
        {
            // Unlike GetList_PreloadAccountManager, this query has no {!dad} token. Rows are
            // filtered only by the template flag and the optional date range.
            string SQL = "select {0}.*, Contact.Firstname as [ACC_MAN_FIRST], Contact.Surname as [ACC_MAN_SUR] from" +
                "((Invoice ";
            SQL += "left join Company on Invoice.CompanyID = Company.ID) ";
            // The string ends at where, so each branch below must supply at least one condition.
            // The leading spaces in both branches keep where apart from the first column.
            SQL += "left join Contact on company.AccountManagerID = Contact.ID ) where";

            // Date filtering needs both bounds. A lone start or end falls through to the
            // template-only filter.
            if (start.HasValue && end.HasValue)
            {
                string sDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(start.Value);
                string eDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(end.Value);
                SQL += "  Invoice.[InvoiceDate]>=" + sDate + " and Invoice.[InvoiceDate]<=" + eDate;
                // THIS IS NOT AN ERROR! It assumes that the previous SQL is [Invoice].[IsTemplate] when joining!
                SQL += " and Invoice.IsTemplate = {false} ";
            }
            else
            {
                // THIS IS NOT AN ERROR! It assumes that the previous SQL is [Invoice].[IsTemplate] when joining!
                SQL += "  Invoice.IsTemplate = {false} ";
            }

            // Only {0} and {false} remain to expand here, because the dates were inserted as
            // literals already.
            SQL = Sql.Format(SQL, DatabaseTableName);
            return TInvoice.GetListSQL(SQL, true);
        }

        /// <summary>
        /// Shared reader for every list query in this class. It returns an empty list, not null,
        /// when no rows match. The finally block passes the container to GetListEnd even when
        /// reading or loading throws, so callers never close the reader themselves. The TInvoice
        /// created before the loop is replaced by the first row and never added.
        /// </summary>
        private static List<TInvoice> GetListSQL(string SQL, bool preloadAccountManager)
        {
            TInvoice tb = new TInvoice();
            List<TInvoice> ret = new List<TInvoice>();
            // Created up front so the finally block has a container to pass even if GetListStart
            // throws before assigning one.
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();

            // A MaxRows of -1 disables the cap. Setting it to N stops the loop once N invoices
            // have been added; for example, 50 stops after the fiftieth row.
            int MaxRows = -1;

            try
            {
                dbContainer = TSuperBase.GetListStart(SQL, null, null, false);
                int Count = 0;

                while (dbContainer.dataReader.Read())
                {
                    Count = Count + 1;
                    tb = new TInvoice();

                    tb.LoadData(dbContainer.dataReader, false);
                    // Pass true only with queries that select ACC_MAN_FIRST and ACC_MAN_SUR.
                    // Otherwise the by-name lookup in PreloadAccountManager throws
                    // IndexOutOfRangeException.
                    if (preloadAccountManager)
                    {
                        tb.PreloadAccountManager(dbContainer.dataReader);
                    }

                    ret.Add(tb);

                    if (MaxRows >= 0)
                    {
                        if (Count >= MaxRows) break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbContainer);
            }
            return ret;
        }

        /// <summary>
        /// Performs no lookup of its own. It returns only what PreloadAccountManager stored, so
        /// invoices read without the preload return the field unset.
        /// </summary>
        public String CompanyAccountManager_PRELOAD
        {
            get
            {
                return _CompanyAccountManager;
            }
        }

        private void PreloadAccountManager(DbDataReader dr)
        {
            // Joins first name and surname with a space. A null column converts to an empty
            // string, so an invoice with no manager gets a single space, and a first name with a
            // null surname keeps a trailing space.
            _CompanyAccountManager = dr["ACC_MAN_FIRST"].ToString() + " " + dr["ACC_MAN_SUR"].ToString();
        }

        #endregion
        #region "Overrides"
        // ========================================================================================== Overrides

        public static List<TInvoice> GetList(int? companyID, eReadOptions readOptions)
        {
            string SQL = "";

            // With a company ID, the list is limited to that company. Without one, every
            // non-template invoice is listed. In both branches {!dad} is added only for
            // eReadOptions.Active; other read options leave it out of the query.
            if (companyID != null)
            {
                SQL = "select Invoice.* from Invoice ";
                SQL += "where [IsTemplate]={false} AND Invoice.CompanyID = {0} ";

                if (readOptions == eReadOptions.Active)
                {
                    SQL += " {!dad} ";
                }
                // Here {0} is the company ID. {false} and any {!dad} token are expanded in the
                // same call.
                SQL = Sql.Format(SQL, companyID);
            }
            else
            {
                SQL = "select * FROM Invoice WHERE [IsTemplate]={false} ";
                if (readOptions == eReadOptions.Active)
                {
                    SQL += "{!dad} ";
                }
                SQL = Sql.Format(SQL, "[Invoice]");
            }
            return TInvoice.GetListSQL(SQL, false);
        }

        /// <summary>
        /// Fills a new invoice from application settings. When a company is already set, it also
        /// takes that company's currency, payment terms, carriage tax code and commission flag;
        /// without one, the CRM and tax defaults are used instead. Both Add overloads call this
        /// after base.Add, so it overwrites any of these values set earlier.
        /// </summary>
        public void SetDefaultValues()
        {
            this.AutoAllocateStock = Settings.Products.AutoAllocate;
            this.AutoDespatch = Settings.Products.AutoDespatch;

            this.InvoiceDate = DateTime.Today;
            this.DespatchDate = DateTime.Today;
            this.RoundItemTax = Settings.Tax.RoundVATPerItem;
            // This description comes from the same provider settings group as the fallback
            // carriage nominal code below, whichever accounts provider is configured.
            this.AccountsDescription = Settings.Accounts.SageL50.InvoiceText;

            this.InvoiceCategoryClassificationID = Settings.Invoices.Defaults.DefaultCategoryID;

            this.Prefix = Settings.Invoices.Defaults.DefaultPrefix;

            if (this.Company != null)
            {
                this.Currency = this.Company.Currency;
                this.NettMonthly = this.Company.NettMonthly;
                this.Terms = this.Company.Terms;
                this.CarriageTaxCodeID = TTaxCode.GetIDFromCode(this.Company.CarriageVATCode);
                // Commissioned is copied only from a company. With no company it keeps whatever
                // value the new object already had.
                this.Commissioned = this.Company.Commissioned;
            }
            else
            {
                this.Currency = TCurrency.DefaultCurrency;
                this.NettMonthly = Settings.CRM.CompanyNettMonthly;
                this.Terms = Settings.CRM.CompanyPaymentTerms;
                this.CarriageTaxCodeID = TTaxCode.GetIDFromCode(Settings.Tax.CarriageTaxCode);
            }

            // The carriage nominal fields follow the configured accounts provider. The first
            // branch also requires integration to be enabled, but the second checks only the
            // provider. So with integration off, the first provider drops to the last branch while
            // the second still gets its own code. Cost centre and department are set only in the
            // first branch.
            if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
            {
                CarriageNominalCode = Settings.Accounts.Sage200.CarriageSalesNominal;
                Sage200CarriageCostCentre = Settings.Accounts.Sage200.CarriageSalesNominalCC;
                Sage200CarriageDept = Settings.Accounts.Sage200.CarriageSalesNominalDept;
            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
            {
                CarriageNominalCode = Settings.Accounts.Xero.CarriageSalesNominal;
            }
            else
            {
                CarriageNominalCode = Settings.Accounts.SageL50.CarriageSalesNominal;
            }

            GroupedView = Settings.Grouping.Defaults.GroupingInvoices;
        }

        /// <summary>
        /// The privilege check comes first, so a user without create rights gets NoRights before
        /// the base class does any setup. Defaults are applied only after base.Add returns.
        /// </summary>
        public override void Add()
        {
            if (!this.HasPrivs(TConst.ePriv.CanCreateInvoices)) { throw new NoRights("Cannot create Invoice, you do not have the correct privileges"); }

            base.Add();

            SetDefaultValues();
        }

        /// <summary>
        /// Same as Add() except that CreateDraft is passed through to the base. The same privilege
        /// and default rules apply.
        /// </summary>
        public override void Add(bool CreateDraft)
        {
            if (!this.HasPrivs(TConst.ePriv.CanCreateInvoices)) { throw new NoRights("Cannot create Invoice, you do not have the correct privileges"); }

            base.Add(CreateDraft);

            SetDefaultValues();
        }

        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        public override void Delete()
        {
            // Requires the delete privilege. Allocated stock is released before the base delete,
            // which uses the Archive method returned by DeleteMethod.
            if (!this.HasPrivs(TConst.ePriv.CanDeleteInvoices)) { throw new NoRights("Cannot delete Invoice, you do not have the correct privileges"); }

            // release allocated quantities
            List<StockDifferenceProcessor.DifferenceContainer> pcs = new List<StockDifferenceProcessor.DifferenceContainer>();
            // Items are re-read from the database by invoice ID, not taken from the in-memory
            // list. Allocation release therefore reflects saved items only.
            foreach (TInvoiceItem item in TInvoiceItem.GetListByInvoiceID(this.ID))
            {
                // The conditions stop at the first false one. Product is dereferenced only for
                // items that have an allocation and control stock, and only stock-type products
                // with a positive allocated quantity qualify.
                if (item.ProductAllocation != null && item.ControlsStock && (item.Product.ProductType == TProduct.eProductType.Stock) && item.AllocatedQuantity > 0)
                {
                    pcs.Add(new StockDifferenceProcessor.DifferenceContainer(item));
                }
            }
            // All releases in this delete pass the same generated identifier.
            string uniqueIdentifier = Guid.NewGuid().ToString();
            // Candidates are collected first and released in a second loop. If checking any item
            // throws, nothing has been released yet.
            foreach (StockDifferenceProcessor.DifferenceContainer pc in pcs)
            {
                // The item's table name is looked up by its runtime type in TConst.ObjectMetadata.
                // The cast to TInvoiceItem holds because every container here was built from a
                // TInvoiceItem.
                StockRoutines.DeAllocateAll(
                    pc.ProductAllocation.StockControl_GetAllocatedQtyForProductID(pc.PA_ProductID), pc.StockAllocations,
                    TConst.ObjectMetadata[pc.Item.GetType()].DatabaseTable, pc.Item.ID,
                    TInvoice.DatabaseTableName, ((TInvoiceItem)pc.Item).InvoiceID, uniqueIdentifier, pc.ProductAllocation.ID, true);
            }

            // Runs after deallocation, so if any release throws, the invoice is not deleted.
            base.Delete();
        }

        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Exposes the snapshot taken the last time State changed to Edit. It may be null if that
        /// has never happened. UpdateSpecific passes it to ProcessStockChanges as the prior state.
        /// </summary>
        public List<StockDifferenceProcessor.DifferenceContainer> ProductAllocationsSnapshot
        {
            get
            {
                return _productAllocations;
            }
        }

        /// <summary>
        /// Invoices based on their IsDraft property
        /// Returns boolean
        /// Uses this.HasPrivs to check for appriote privilages
        /// sets error string and raises it to the parent
        /// </summary>
        /// <param name="sender">Object for back reference</param>
        /// <param name="propertyName">Property Name for which the privilage is changed</param>
        /// <param name="newValue">New Value</param>
        /// <returns>True or false on weather or not the privilage has been checked</returns>
        public override bool CheckPrivilgesOnPropertyChange(
                            object sender,
                            string propertyName,
                            object newValue)
        {
            try
            {
                // Draft invoices can be edited without the edit privilege; only non-draft invoices
                // need it. NoRights is thrown and caught locally, so HandlePrivilgeError receives
                // it and the method returns false instead of letting it propagate.
                if (!IsDraft && !this.HasPrivs(TConst.ePriv.CanEditInvoices)) { throw new NoRights("Cannot edit Invoices, you do not have the correct privileges"); }
                return true;
            }
            catch (NoRights ex)
            {
                HandlePrivilgeError(ex);
                return false;
            }
        }

        /// <summary>
        /// The setter snapshots stock state when a non-template invoice enters Edit. The snapshot
        /// is taken only on a real transition, so setting Edit while already in Edit keeps the
        /// earlier snapshot instead of capturing edited values. The list is reused: created on
        /// first use and cleared after that.
        /// </summary>
        public override eState State // overriden to take a snapshot for stock control
        {
            get { return base.State; }
            set
            {
                // Compared before base.State is assigned, because the old value is lost
                // afterwards.
                bool changed = !(base.State == value);

                base.State = value;
                if (!IsTemplate && value == Garrora.eState.Edit && changed)
                {
                    if (_productAllocations == null)
                    {
                        _productAllocations = new List<StockDifferenceProcessor.DifferenceContainer>();
                    }
                    else
                    {
                        _productAllocations.Clear();
                    }
                    // Skips items deleted in memory, the same filter UpdateSpecific applies. Only
                    // stock-controlled items with a product allocation are captured.
                    foreach (TInvoiceItem iInv in Items_IncludingDeleted.FindAll(delegate (TInvoiceItem o) { return !o.InMemoryDeleted; }))
                    {
                        if (iInv.ControlsStock && iInv.ProductAllocation != null)
                        {
                            _productAllocations.Add(new StockDifferenceProcessor.DifferenceContainer(iInv));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save order for a non-template invoice: stock differences are processed and dispatch
        /// quantities set first. Edited addresses are saved next, so their IDs exist before the
        /// invoice row refers to them. The invoice row follows, then items, which need the invoice
        /// ID, then classifications, groups and documents.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            if (!IsTemplate)
            {
                List<IHasStockAllocation> items = new List<IHasStockAllocation>();
                foreach (TInvoiceItem itInv in Items_IncludingDeleted.FindAll(delegate (TInvoiceItem o) { return !o.InMemoryDeleted; }))
                {
                    items.Add(itInv);
                }
                // ProcessStockChanges receives the current non-deleted items, the
                // AutoAllocateStock flag and the snapshot from the last switch to Edit.
                StockDifferenceProcessor.ProcessStockChanges(AutoAllocateStock, items, ProductAllocationsSnapshot);

                // With AutoDespatch on, every live item is marked changed and given a dispatched
                // quantity. The full quantity is used for items with no allocation, items with a
                // positive V3ID that do not control stock, items with no product, and non-stock
                // products. The Product null check comes before the ProductType checks. An item
                // matching none of these keeps its dispatched quantity.
                if (AutoDespatch)
                {
                    foreach (TInvoiceItem itInv in Items_IncludingDeleted.FindAll(delegate (TInvoiceItem o) { return !o.InMemoryDeleted; }))
                    {
                        itInv.SomethingChanged = true;
                        if (itInv.ProductAllocation == null)
                        {
                            itInv.DispatchedStockQty = itInv.Quantity;
                        }
                        else if (itInv.V3ID > 0 && !itInv.ControlsStock)
                        {
                            itInv.DispatchedStockQty = itInv.Quantity;
                        }
                        else if (itInv.Product == null)
                        {
                            itInv.DispatchedStockQty = itInv.Quantity;
                        }
                        else if (itInv.Product.ProductType == TProduct.eProductType.Stock)
                        {
                            // The cache flag is cleared before AllocatedQuantity is read, after
                            // ProcessStockChanges has run above. For example, a stock item with
                            // quantity 10 and 6 allocated is dispatched as 6, while a non-stock
                            // item with quantity 10 is dispatched as 10.
                            itInv.ProductAllocation.StockAllocations_CACHED = false;
                            itInv.DispatchedStockQty = itInv.AllocatedQuantity;
                        }
                        else if (itInv.Product.ProductType == TProduct.eProductType.NonStock)
                        {
                            itInv.DispatchedStockQty = itInv.Quantity;
                        }
                    }
                }
            }

            int VersNo = VersionNumber;
            ArrayList updates = new ArrayList();
            int NewID = 0;

            // A user delivery address is saved only when UseUserDeliveryAddress is set. A changed,
            // live address is added if it has no ID and then updated. A saved address marked
            // deleted is deleted. An address that is both new and marked deleted is left alone.
            if (_DeliveryAddress != null && this.UseUserDeliveryAddress)
            {
                if (_DeliveryAddress.SomethingChanged || _DeliveryAddress.InMemoryDeleted)
                {
                    if ((_DeliveryAddress.SomethingChanged) && (!_DeliveryAddress.InMemoryDeleted))
                    {
                        if (_DeliveryAddress.ID <= 0) _DeliveryAddress.Add_WithoutSiteRef();
                        _DeliveryAddress.Update();
                    }
                    if ((_DeliveryAddress.ID > 0) && (_DeliveryAddress.InMemoryDeleted))
                    {
                        _DeliveryAddress.Delete();
                    }
                }
            }

            // The invoice address follows the same rules as the delivery address above.
            if (_InvoiceAddress != null && this.UseUserInvoiceAddress)
            {
                if (_InvoiceAddress.SomethingChanged || _InvoiceAddress.InMemoryDeleted)
                {
                    if ((_InvoiceAddress.SomethingChanged) && (!_InvoiceAddress.InMemoryDeleted))
                    {
                        if (_InvoiceAddress.ID <= 0) _InvoiceAddress.Add_WithoutSiteRef();
                        _InvoiceAddress.Update();
                    }
                    if ((_InvoiceAddress.ID > 0) && (_InvoiceAddress.InMemoryDeleted))
                    {
                        _InvoiceAddress.Delete();
                    }
                }
            }

            // The invoice row is written when something changed or when saving a draft. A
            // non-template with no number gets the next number first; templates are never numbered
            // here.
            if (this.SomethingChanged || isDraft)
            {
                if (this.InvoiceNumber == 0 && !IsTemplate)
                {
                    InvoiceNumber = GetNextInvoiceNumber();
                }

                // The loop retries until DoUpdate returns a non-zero ID. A key violation on a
                // non-draft save is rethrown. On a draft, the invoice takes a fresh number from
                // GetNextInvoiceNumber and the column list is rebuilt. For example, if the draft's
                // number is already taken, it retries with whatever number comes next.
                do
                {
                    updates.Clear();
                    updates.Add(new TBase.columnInfo("IsTemplate", IsTemplate));
                    updates.Add(new TBase.columnInfo("TemplateDescription", TemplateDescription));

                    if (IsTemplate)
                    {
                        updates.Add(new TBase.columnInfo("TemplateGUID", TemplateGUID));
                    }
                    else
                    {
                        // An invoice saved as a non-template has any TemplateGUID cleared.
                        updates.Add(new TBase.columnInfo("TemplateGUID", ""));
                    }
                    updates.Add(new TBase.columnInfo("CompanyID", _CompanyID));
                    // Address ID columns are included only when the matching v3 address text is
                    // empty; otherwise they are not part of the update. A missing address object
                    // writes 0.
                    if (string.IsNullOrEmpty(v3InvoiceAddress)) { updates.Add(new TBase.columnInfo("InvoiceAddressID", InvoiceAddress == null ? 0 : InvoiceAddress.ID)); }
                    if (string.IsNullOrEmpty(v3DeliveryAddress)) { updates.Add(new TBase.columnInfo("DeliveryAddressID", DeliveryAddress == null ? 0 : DeliveryAddress.ID)); }
                    updates.Add(new TBase.columnInfo("InvoiceNumber", InvoiceNumber));
                    updates.Add(new TBase.columnInfo("Prefix", Prefix));
                    updates.Add(new TBase.columnInfo("InvoiceDate", InvoiceDate));
                    updates.Add(new TBase.columnInfo("DueByDate", DueByDate));
                    updates.Add(new TBase.columnInfo("Paid", Paid));
                    updates.Add(new TBase.columnInfo("PaidDate", PaidDate));
                    updates.Add(new TBase.columnInfo("InvoiceReference", InvoiceReference));
                    updates.Add(new TBase.columnInfo("OrderReference", OrderReference));
                    updates.Add(new TBase.columnInfo("CurrencyID", _CurrencyID));
                    updates.Add(new TBase.columnInfo("ExchangeRate", _ExchangeRate));
                    updates.Add(new TBase.columnInfo("ExchangeRateDate", _ExchangeRateDate));
                    updates.Add(new TBase.columnInfo("Carriage", _Carriage));
                    // Totals are written from the calculated values, and LoadDataSpecific reads
                    // them back into the stored fields.
                    updates.Add(new TBase.columnInfo("TotalNett", TotalNettCalculated));
                    updates.Add(new TBase.columnInfo("TotalTax", TotalTaxCalculated));
                    updates.Add(new TBase.columnInfo("RoundItemTax", RoundItemTax));
                    updates.Add(new TBase.columnInfo("CarriageTaxCodeID", CarriageTaxCodeID));
                    updates.Add(new TBase.columnInfo("CarriageTaxRate", CarriageTaxRate));
                    updates.Add(new TBase.columnInfo("CarriageTaxAmount", CarriageTaxAmount));
                    updates.Add(new TBase.columnInfo("CarriageTaxAmountNotRounded", CarriageTaxAmountNotRounded));
                    updates.Add(new TBase.columnInfo("NettMonthly", NettMonthly));
                    updates.Add(new TBase.columnInfo("Terms", Terms));
                    updates.Add(new TBase.columnInfo("DespatchDate", DespatchDate));
                    updates.Add(new TBase.columnInfo("InvoiceCategoryClassificationID", InvoiceCategoryClassificationID));
                    updates.Add(new TBase.columnInfo("Commissioned", Commissioned));
                    // The CarriageNominalCode property maps to the CarriageNominalCode2 column,
                    // both here and in LoadDataSpecific.
                    updates.Add(new TBase.columnInfo("CarriageNominalCode2", CarriageNominalCode));
                    updates.Add(new TBase.columnInfo("PostedAccounts", PostedAccounts));
                    updates.Add(new TBase.columnInfo("PostedAccountsDate", PostedAccountsDate));
                    updates.Add(new TBase.columnInfo("AccountsDescription", AccountsDescription));
                    updates.Add(new TBase.columnInfo("CreatedFromRecurringItemID", CreatedFromRecurringItemID));
                    updates.Add(new TBase.columnInfo("RecurringOccurrenceDate", RecurringOccurrenceDate));
                    updates.Add(new TBase.columnInfo("AutoAllocateStock", AutoAllocateStock));
                    updates.Add(new TBase.columnInfo("v3InvoiceAddress", v3InvoiceAddress));
                    updates.Add(new TBase.columnInfo("v3DeliveryAddress", v3DeliveryAddress));
                    updates.Add(new TBase.columnInfo("Sage200CarriageCostCentre", _Sage200CarriageCostCentre));
                    updates.Add(new TBase.columnInfo("Sage200CarriageDept", _Sage200CarriageDept));
                    updates.Add(new TBase.columnInfo("GroupedView", GroupedView));
                    updates.Add(new TBase.columnInfo("AutoDespatch", AutoDespatch));
                    updates.Add(new TBase.columnInfo("CarriageDRCRate", CarriageDRCRate));
                    updates.Add(new TBase.columnInfo("CarriageDRCAmount", CarriageDRCAmount));
                    updates.Add(new TBase.columnInfo("CarriageDRCAmountNotRounded", CarriageDRCAmountNotRounded));
                    updates.Add(new TBase.columnInfo("TotalDRC", TotalDRCCalculated));
                    try
                    {
                        // DoUpdate returns the row ID and updates VersNo by reference. Both are
                        // copied back only after success, so a failed attempt leaves VersionNumber
                        // unchanged.
                        NewID = DoUpdate(updates, ref VersNo, isDraft);
                        VersionNumber = VersNo;
                        ID = NewID; // Only for invoices and quotes
                    }
                    catch (GarroraKeyViolation Ex)
                    {
                        if (!isDraft) throw Ex;
                        if (!IsTemplate)
                        {
                            string oldInvNum = InvoiceNumber.ToString();
                            InvoiceNumber = GetNextInvoiceNumber();
                            TDebug.Write("Non-unique InvoiceNumber Exception");
                            TDebug.Write("   InvoiceNumber was: [" + oldInvNum + "], trying [" + InvoiceNumber + "].");
                        }
                    }
                }
                while (NewID == 0);
            }

            // Item order is normalised before the item loop. Each changed live item is added if
            // new, pointed at this invoice's ID (which may have just been assigned) and updated.
            // Saved items marked deleted are deleted, and new items marked deleted are skipped.
            NormaliseItemOrder();
            if (_Items_IncludingDeleted != null)
            {
                foreach (TInvoiceItem item in _Items_IncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0) item.Add();
                        item.InvoiceID = ID;
                        item.Update();
                    }
                    if ((item.ID > 0) && (item.InMemoryDeleted))
                    {
                        item.Delete();
                    }
                }
            }

            if (_ClassificationContainer != null)
            {
                TClassificationLink.SaveMethod(ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(ClassificationContainer.ClassificationsIncludingDefaults);
            }

            // Live groups are re-pointed at this invoice's table and ID before saving, which
            // matters on a first save when the ID has just been assigned. Changed groups are added
            // if new and then updated, and saved groups marked deleted are deleted.
            if (_ItemGroups_IncludingDeleted != null)
            {
                NormaliseGroupOrder();


                foreach (TItemGroup group in _ItemGroups_IncludingDeleted)
                {
                    if (!group.InMemoryDeleted)
                    {
                        if (group.ForeignTable != DatabaseTableName)
                        {
                            group.ForeignTable = DatabaseTableName;
                        }
                    }

                    if (!group.InMemoryDeleted)
                    {
                        if (group.ForeignID != this.ID)
                        {
                            group.ForeignID = this.ID;
                        }
                    }

                    if (group.SomethingChangedDeep && !group.InMemoryDeleted)
                    {
                        if (group.ID <= 0) { group.Add(); }
                        group.Update();
                    }

                    if ((group.ID > 0) && (group.InMemoryDeleted))
                    {
                        group.Delete();
                    }
                }
            }

            // Each changed document is added if new, linked to this invoice through ForeignObject,
            // then updated. The second loop below applies the same rules to the no-data document
            // list.
            if (_DocumentsIncludingDeleted != null)
            {
                foreach (TDocument doc in _DocumentsIncludingDeleted)
                {
                    if (doc.SomethingChangedDeep && !doc.InMemoryDeleted)
                    {
                        if (doc.ID <= 0)
                        {
                            doc.Add();
                        }

                        doc.ForeignObject = this;
                        doc.Update();
                    }

                    if ((doc.ID > 0) && (doc.InMemoryDeleted))
                    {
                        doc.Delete();
                    }
                }
            }


            if (_DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument doc in _DocumentsNoDataIncludingDeleted)
                {
                    if (doc.SomethingChangedDeep && !doc.InMemoryDeleted)
                    {
                        if (doc.ID <= 0)
                        {
                            doc.Add();
                        }

                        doc.ForeignObject = this;
                        doc.Update();
                    }

                    if ((doc.ID > 0) && (doc.InMemoryDeleted))
                    {
                        doc.Delete();
                    }
                }
            }

            // Runs last. Any exception it throws is discarded, so it cannot fail a save whose rows
            // are already written.
            try
            {
                OnCustomProcessQuotes();
            }
            catch { }
        }

        /// <summary>
        /// Reads each column by name into its backing field, passing the current value to
        /// AssignValue. A column absent from the reader throws IndexOutOfRangeException, which is
        /// reported through MissingColumnError with the table name. Fields before the missing
        /// column keep their new values, and those after it keep their old ones.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _IsTemplate = AssignValue(_IsTemplate, dr["IsTemplate"]);
                _TemplateDescription = AssignValue(_TemplateDescription, dr["TemplateDescription"]);
                _TemplateGUID = AssignValue(_TemplateGUID, dr["TemplateGUID"]);

                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _InvoiceAddressID = AssignValue(_InvoiceAddressID, dr["InvoiceAddressID"]);
                _DeliveryAddressID = AssignValue(_DeliveryAddressID, dr["DeliveryAddressID"]);
                _InvoiceNumber = AssignValue(_InvoiceNumber, dr["InvoiceNumber"]);
                _Prefix = AssignValue(_Prefix, dr["Prefix"]);
                _InvoiceDate = AssignValue(_InvoiceDate, dr["InvoiceDate"]);
                _DueByDate = AssignValue(_DueByDate, dr["DueByDate"]);
                _Paid = AssignValue(_Paid, dr["Paid"]);
                _PaidDate = AssignValue(_PaidDate, dr["PaidDate"]);
                _InvoiceReference = AssignValue(_InvoiceReference, dr["InvoiceReference"]);
                _OrderReference = AssignValue(_OrderReference, dr["OrderReference"]);
                _CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
                _ExchangeRate = AssignValue(_ExchangeRate, dr["ExchangeRate"]);
                _ExchangeRateDate = AssignValue(_ExchangeRateDate, dr["ExchangeRateDate"]);
                _Carriage = AssignValue(_Carriage, dr["Carriage"]);
                _TotalNettStored = AssignValue(_TotalNettStored, dr["TotalNett"]);
                _TotalTaxStored = AssignValue(_TotalTaxStored, dr["TotalTax"]);
                _RoundItemTax = AssignValue(_RoundItemTax, dr["RoundItemTax"]);
                _CarriageTaxCodeID = AssignValue(_CarriageTaxCodeID, dr["CarriageTaxCodeID"]);
                _CarriageTaxRate = AssignValue(_CarriageTaxRate, dr["CarriageTaxRate"]);
                _CarriageTaxAmount = AssignValue(_CarriageTaxAmount, dr["CarriageTaxAmount"]);
                _CarriageTaxAmountNotRounded = AssignValue(_CarriageTaxAmountNotRounded, dr["CarriageTaxAmountNotRounded"]);
                _NettMonthly = AssignValue(_NettMonthly, dr["NettMonthly"]);
                _Terms = AssignValue(_Terms, dr["Terms"]);
                _DespatchDate = AssignValue(_DespatchDate, dr["DespatchDate"]);
                _InvoiceCategoryClassificationID = AssignValue(_InvoiceCategoryClassificationID, dr["InvoiceCategoryClassificationID"]);
                _Commissioned = AssignValue(_Commissioned, dr["Commissioned"]);
                _CarriageNominalCode = AssignValue(_CarriageNominalCode, dr["CarriageNominalCode2"]);
                _PostedAccounts = AssignValue(_PostedAccounts, dr["PostedAccounts"]);
                _PostedAccountsDate = AssignValue(_PostedAccountsDate, dr["PostedAccountsDate"]);
                _AccountsDescription = AssignValue(_AccountsDescription, dr["AccountsDescription"]);
                _CreatedFromRecurringItemID = AssignValue(_CreatedFromRecurringItemID, dr["CreatedFromRecurringItemID"]);
                _RecurringOccurrenceDate = AssignValue(_RecurringOccurrenceDate, dr["RecurringOccurrenceDate"]);
                _AutoAllocateStock = AssignValue(_AutoAllocateStock, dr["AutoAllocateStock"]);
                _v3InvoiceAddress = AssignValue(_v3InvoiceAddress, dr["v3InvoiceAddress"]);
                _v3DeliveryAddress = AssignValue(_v3DeliveryAddress, dr["v3DeliveryAddress"]);
                _Sage200CarriageCostCentre = AssignValue(_Sage200CarriageCostCentre, dr["Sage200CarriageCostCentre"]);
                _Sage200CarriageDept = AssignValue(_Sage200CarriageDept, dr["Sage200CarriageDept"]);
                _GroupedView = AssignValue(_GroupedView, dr["GroupedView"]);
                _AutoDespatch = AssignValue(_AutoDespatch, dr["AutoDespatch"]);
                _CarriageDRCRate = AssignValue(_CarriageDRCRate, dr["CarriageDRCRate"]);
                _CarriageDRCAmount = AssignValue(_CarriageDRCAmount, dr["CarriageDRCAmount"]);
                _CarriageDRCAmountNotRounded = AssignValue(_CarriageDRCAmountNotRounded, dr["CarriageDRCAmountNotRounded"]);
                _TotalDRCStored = AssignValue(_TotalDRCStored, dr["TotalDRC"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        #endregion
        #region "Templates"
        // ========================================================================================== Templates

        public void AddAsTemplate()
        {
            // Marks the invoice as a template with a fresh GUID before base.Add. Unlike Add, this
            // skips the create-privilege check and SetDefaultValues. Later saves of a template
            // skip stock processing and numbering.
            _IsTemplate = true;
            _TemplateGUID = System.Guid.NewGuid().ToString();

            base.Add();
        }

        #endregion

        #region IObjectLinkDescription Members

        public TBase ObjectLinkItem
        {
            get { return this; }
        }

        public string Title
        {
            get { return LinkTitle; }
        }

        public string LinkTitle
        {
            // For example, invoice number 1005 gives "Invoice 1005". The prefix is not included.
            get { return "Invoice " + this.InvoiceNumber; }
        }

        public DateTime? StartDate
        {
            get { return InvoiceDate; }
        }

        public string Reference
        {
            // An empty InvoiceReference still yields "Invoice " with a trailing space.
            get { return "Invoice " + this.InvoiceReference; }
        }

        public DateTime LinkDate
        {
            // The link date is when the record was added, whereas StartDate and the search date
            // use InvoiceDate.
            get { return DateAdded; }
        }

        public string ObjectType
        {
            get { return _objectFriendlyName; }
        }

        public string ObjectTotal
        {
            // Uses the calculated nett total, not the value stored on the row, formatted with its
            // default ToString.
            get { return this.TotalNettCalculated.ToString(); }
        }

        #endregion

        #region ISearchableObject

        public string SearchTitle
        {
            get { return Title; }
        }

        public DateTime? SearchDateCreated
        {
            get { return InvoiceDate; }
        }

        public string SearchRef
        {
            // The search reference is the company name, not an invoice reference.
            get { return CompanyName; }
        }
        #endregion

        #region IHasContracts

        /// <summary>
        /// Contracts are fetched when Contract_CACHED is false and then served from _Contracts;
        /// clearing the flag forces a reload. The lookup uses the current ID, so reading this
        /// before the first save caches the result for the pre-save ID until the flag is cleared.
        /// </summary>
        public List<TContract> Contracts
        {
            get
            {
                if (!this.Contract_CACHED)
                {
                    _Contracts = TContract.GetListForInvoice(this.ID);
                    Contract_CACHED = true;
                }
                return _Contracts;
            }
        }

        #endregion
    }
}
