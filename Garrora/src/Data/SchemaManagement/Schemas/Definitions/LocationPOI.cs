/*
 * Declares the database table layouts for quotes, purchase orders, purchase invoices, purchase
 * credits, invoices, item groups and cylinder history, each as a class deriving from
 * TableSchemaBase. Each constructor passes a record Type to the base. Each class overrides Columns
 * to return a grid of rows, where each row pairs a bracketed column name with its SQL Server type
 * text. Some classes also override Constraint, GetSQLServerBaseIndexes or GetExtraIndexes to
 * describe indexes as IndexInfo objects, built from a name, a comma-separated column list, an
 * empty string, a table name and a string list. No member here calls another, and the only state
 * read is the inherited DatabaseTable and StrippedTableName.
 */
using Core;
using static Garrora.Data.Sql;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Line rows that hang off a quote through QuoteID. The rate columns come in four-column groups
    /// (_Description, _FirstX, _FirstXRate, _Rate). There is one group each for charge-out and cost
    /// rates, for work, mileage and travel. Adding a new rate kind in the same style means adding
    /// all four columns together.
    /// </summary>
    public class QuoteItem : TableSchemaBase
    {
        /// <summary>
        /// Only the Type object is handed to the base; no TQuoteItem instance is created here.
        /// </summary>
        public QuoteItem() : base(typeof(TQuoteItem)) { }

        /// <summary>
        /// Returns a freshly built one-element list on every call, and the list is the same for
        /// every dbType value passed in.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            // QuoteID leads the key, so a SQL Server seek can use it. For example, WHERE QuoteID =
            // 5 AND Deleted = 0 can seek on this index, but WHERE Deleted = 0 alone cannot,
            // because Deleted is not the leading column. Archived, Deleted, __Draft and Queued are
            // not among the rows in Columns below. The index is bound to DatabaseTable rather than
            // StrippedTableName.
            return new List<IndexInfo>()
                {
                    new IndexInfo("QuoteIDIndex", "QuoteID, Archived, Deleted, __Draft, Queued", "", DatabaseTable, new List<string>(){ "f7c99ba6-5054-42d6-aff4-676c16a162a0" } )
                };
        }

        /// <summary>
        /// Each get builds a new array, so a caller that edits the returned grid changes only its
        /// own copy. Column 0 of each row is the bracketed name and column 1 is its type text. Row
        /// count comes from GetLength(0).
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                // Price and CostEach keep four decimal places at (20,4), while Total and most
                // rates keep two at (18,2). SQL Server rounds on conversion, so 1.2345 stored in
                // Total becomes 1.23. TaxAmountNotRounded at (22,6) keeps six places beside the
                // two-place TaxAmount. Description is the braced token {HTML} rather than
                // bracketed SQL type text like every other row.
                return new string[,]
                {{"[QuoteID]" ,"[int] NULL" },
{"[LocationID]" ,"[int] NULL" },
{"[ItemType]" ,"[nvarchar](50) NULL" },
{"[ItemDate]" ,"[datetime] null" },
{"[ItemOrder]" ,"[decimal](18,2) NULL" },
{"[ContactID]" ,"[int] NULL" },
{"[Quantity]" ,"[decimal](18,2) NULL" },
{"[Price]" ,"[decimal](20,4) NULL" },
{"[Markup]" ,"[decimal](18,2) NULL" },
{"[PartRef]" ,"[nvarchar](100) null" },
{"[Description]" ,"{HTML}" },
{"[StartTime]" ,"[datetime] null" },
{"[EndTime]" ,"[datetime] null" },
{"[WorkRate]" ,"[decimal](18,2) NULL" },
{"[WorkCostRate]" ,"[decimal](18,2) NULL" },
{"[TravelTime]" ,"[decimal](18,2) NULL" },
{"[TravelRate]" ,"[decimal](18,2) NULL" },
{"[TravelCostRate]" ,"[decimal](18,2) NULL" },
{"[Mileage]" ,"[decimal](18,2) NULL" },
{"[MileageRate]" ,"[decimal](18,2) NULL" },
{"[MileageCostRate]" ,"[decimal](18,2) NULL" },
{"[CostEach]" ,"[decimal](20,4) NULL" },
{"[CostRate]" ,"[decimal](18,2) NULL" },
{"[CostTotal]" ,"[decimal](18,2) NULL" },
{"[ChargeOutRate_Description]" ,"[nvarchar](100) NULL " },
{"[ChargeOutRate_FirstX]" ,"[decimal](18,2) NULL" },
{"[ChargeOutRate_FirstXRate]" ,"[decimal](18,2) NULL" },
{"[ChargeOutRate_Rate]" ,"[decimal](18,2) NULL" },
{"[CostRate_Description]" ,"[nvarchar](100) NULL " },
{"[CostRate_FirstX]" ,"[decimal](18,2) NULL" },
{"[CostRate_FirstXRate]" ,"[decimal](18,2) NULL" },
{"[CostRate_Rate]" ,"[decimal](18,2) NULL" },
{"[MileageChargeOutRate_Description]" ,"[nvarchar](100) NULL " },
{"[MileageChargeOutRate_FirstX]" ,"[decimal](18,2) NULL" },
{"[MileageChargeOutRate_FirstXRate]" ,"[decimal](18,2) NULL" },
{"[MileageChargeOutRate_Rate]" ,"[decimal](18,2) NULL" },
{"[MileageCostRate_Description]" ,"[nvarchar](100) NULL " },
{"[MileageCostRate_FirstX]" ,"[decimal](18,2) NULL" },
{"[MileageCostRate_FirstXRate]" ,"[decimal](18,2) NULL" },
{"[MileageCostRate_Rate]" ,"[decimal](18,2) NULL" },
{"[TravelChargeOutRate_Description]" ,"[nvarchar](100) NULL " },
{"[TravelChargeOutRate_FirstX]" ,"[decimal](18,2) NULL" },
{"[TravelChargeOutRate_FirstXRate]" ,"[decimal](18,2) NULL" },
{"[TravelChargeOutRate_Rate]" ,"[decimal](18,2) NULL" },
{"[TravelCostRate_Description]" ,"[nvarchar](100) NULL " },
{"[TravelCostRate_FirstX]" ,"[decimal](18,2) NULL" },
{"[TravelCostRate_FirstXRate]" ,"[decimal](18,2) NULL" },
{"[TravelCostRate_Rate]" ,"[decimal](18,2) NULL" },
{"[TravelAtWorkRates]" ,"[bit] NULL" },
{"[UnitOfSale]" ,"[int] NULL" },
{"[TaxCodeID]" ,"[int] NULL" },
{"[TaxRate]" ,"[decimal](18,2) NULL" },
{"[TaxAmount]" ,"[decimal](18,2) NULL" },
{"[TaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[ProductID]" ,"[int] NULL" },
{"[CostFromPOItem]" ,"[bit] NULL" },
{"[Total]" ,"[decimal](18,2) NULL" },
{"[v3Total]" ,"[decimal](18,2) NULL" },
{"[CommissionRate]" ,"[decimal](18,2) NULL" },
{"[IsActive]" ,"[bit] NULL" },
{"[StatusClassificationID]" ,"[int] NULL" },
{"[HoursDurationDecimal]" ,"[decimal](20,4) NULL" },
{"[OutwardTravelStartTime]" ,"[datetime] null" },
{"[OutwardTravelEndTime]" ,"[datetime] null" },
{"[ReturnTravelStartTime]" ,"[datetime] null" },
{"[ReturnTravelEndTime]" ,"[datetime] null" },
{"[OutwardTravelDate]" ,"[datetime] null" },
{"[ReturnTravelDate]" ,"[datetime] null" },
{"[GroupID]","[int] NULL"},
{"[SupplierID]","[int] NULL"}
                };
            }
        }
    }

    /// <summary>
    /// Header table for quotes. QuoteNumber is the only column declared NOT NULL; every other
    /// column here accepts NULL.
    /// </summary>
    public class Quote : TableSchemaBase
    {
        public Quote() : base(typeof(TQuote)) { }

        /// <summary>
        /// The key pairs QuoteNumber with TemplateGUID, so the same QuoteNumber can appear with
        /// different TemplateGUID values. Both columns are declared in Columns below.
        /// </summary>
        public override IndexInfo Constraint
        {
            get
            {
                // Built against DatabaseTable, unlike the base index below, which uses
                // StrippedTableName.
                return new IndexInfo("C_QuoteNumber", "[QuoteNumber], [TemplateGUID]", "", DatabaseTable, new List<string>() { "ca14de7f-78b9-426e-8f44-a389053b5786" });
            }
        }

        /// <summary>
        /// The ?? "" turns a null StrippedTableName into an empty string, so IndexInfo never
        /// receives null for the table name from this method.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            // The leading equality columns Archived, Deleted and __Draft come before QuoteDate. A
            // query with those three fixed and a QuoteDate range can seek through the range.
            // Queued and IsTemplate sit after the range column, so they narrow rows during the
            // scan rather than the seek.
            return new List<IndexInfo>()
                {
                    new IndexInfo("BASE_Index", "Archived, Deleted, __Draft, QuoteDate, Queued, IsTemplate", "", this.StrippedTableName??"", new List<string>(){ "c0d29430-3078-4059-8696-b32241bddb38" })
                } ;
        }

        /// <summary>
        /// ExchangeRate keeps six decimal places at (22,6), so a rate like 1.234567 is stored
        /// without rounding. CustomerRemoteAcceptReject_Notes is the only nvarchar(max) column
        /// here; every other text column has a fixed upper length.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {{"[QuoteAddressID]" ,"[int] NULL" },
{"[LocationAddressID]" ,"[int] NULL" },
{"[CompanyID]" ,"[int] NULL" },
{"[Total]" ,"[decimal](18,2) NULL" },
{"[QuoteNumber]" ,"[int] NOT NULL" },
{"[Prefix]" ,"[nvarchar](50) NULL" },
{"[Title]" ,"[nvarchar](200) NULL" },
{"[Revision]" ,"[nvarchar](200) NULL" },
{"[QuoteDate]" ,"[datetime] NULL" },
{"[CustRef]" ,"[nvarchar](200) NULL" },
{"[CurrencyID]" ,"[int] NULL" },
{"[ExchangeRate]" ,"[decimal](22,6) NULL" },
{"[ExchangeRateDate]" ,"[datetime] NULL" },
{"[Prospect]" ,"[int] NULL" },
{"[SalesProcessID]" ,"[int] NULL" },
{"[Callout]" ,"[decimal](18,2) NULL" },
{"[Carriage]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxCodeID]" ,"[int] NULL" },
{"[CarriageTaxRate]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxAmount]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[CalloutTaxCodeID]" ,"[int] NULL" },
{"[CalloutTaxRate]" ,"[decimal](18,2) NULL" },
{"[CalloutTaxAmount]" ,"[decimal](18,2) NULL" },
{"[CalloutTaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[TravelAtWorkRates]" ,"[bit] NULL" },
{"[Commissioned]" ,"[bit] NULL" },
{"[ResponsibleUserID]" ,"[int] NULL" },
{"[QuoteCategoryClassificationID]" ,"[int] NULL" },
{"[StatusClassificationID]" ,"[int] NULL" },
{"[Active]" ,"[bit] NULL" },
{"[OurRef]" ,"[nvarchar](200) NULL" },
{"[RoundItemTax]" ,"[bit] NULL" },
{"[Terms]" ,"[int] NULL" },
{"[NettMonthly]" ,"[bit] NULL" },
{"[RequiredDate]" ,"[datetime] NULL" },
{"[IncidentItemID]" ,"[int] NULL" },
{"[v3Address]" ,"[nvarchar](255) NULL" },
{"[v3LocationAddress]" ,"[nvarchar](255) NULL" },
{"[GroupedView]","[bit] NULL"},
{"[ActionListsCompleteStored]","[int] NULL"},
{"[IsTemplate]","[bit] NULL"},
{"[TemplateGUID]","[nvarchar](100) NULL"},
{"[TemplateDescription]","[nvarchar](100) NULL"},
{"[CustomerRemoteAcceptReject_CompanyID]", "[int] NULL"},
{"[CustomerRemoteAcceptReject_Name]", "[nvarchar](255) NULL"},
{"[CustomerRemoteAcceptReject_AcceptRejectTime]", "[datetime] NULL"},
{"[CustomerRemoteAcceptReject_Status]", "[nvarchar](255) NULL"},
{"[CustomerRemoteAcceptReject_Accepted]", "[bit] NULL"},
{"[CustomerRemoteAcceptReject_Notes]", "[nvarchar](max) NULL"}

                };
            }
        }
    }

    /// <summary>
    /// Line rows that hang off a purchase order through PurchaseOrderID. Unlike QuoteItem, there
    /// are no grouped rate columns.
    /// </summary>
    public class PurchaseOrderItem : TableSchemaBase
    {
        public PurchaseOrderItem() : base(typeof(TPurchaseOrderItem)) { }

        /// <summary>
        /// Same pattern as QuoteItem: a new one-index list per call, the same for every dbType,
        /// bound to DatabaseTable.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            // PurchaseOrderID leads the key, so filtering lines by their parent order can seek on
            // this index.
            return new List<IndexInfo>()
                {
                    new IndexInfo("PurchaseOrderIDIndex", "PurchaseOrderID, Archived, Deleted, __Draft, Queued", "", DatabaseTable, new List<string>(){ "cbd0ffc8-f982-40e7-8994-7fec7688ab40" } )
                };
        }

        /// <summary>
        /// PriceEach keeps four places at (20,4) while Total keeps two at (18,2). QuantityReceived
        /// sits beside Quantity at the same (18,2) precision. Sage200CostCentre and Sage200Dept are
        /// capped at 10 characters and SageNominalCode2 at 8, so longer values will not fit.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {{"[PurchaseOrderID]" ,"[int] NULL" },
{"[ItemType]" ,"[nvarchar](50) NULL" },
{"[ItemOrder]" ,"[decimal](18,2) NULL" },
{"[PartReference]" ,"[nvarchar](200) NULL" },
{"[Description]" ,"{HTML}" },
{"[Quantity]" ,"[decimal](18,2) NULL" },
{"[UnitOfPurchase]" ,"[int] NULL" },
{"[PriceEach]" ,"[decimal](20,4) NULL" },
{"[Discount]" ,"[decimal](18,2) NULL" },
{"[ProductID]" ,"[int] NULL" },
{"[Total]" ,"[decimal](18,2) NULL" },
{"[TaxCodeID]" ,"[int] NULL" },
{"[TaxRate]" ,"[decimal](18,2) NULL" },
{"[TaxAmount]" ,"[decimal](18,2) NULL" },
{"[TaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[QuantityReceived]" ,"[decimal](18,2) NULL" },
{"[SageNominalCode2]" ,"[nvarchar](8) NULL" },
{"[AccountsDepartment]" ,"[int] NULL" },
{"[FYIForeignID]" ,"[int] NULL" },
{"[FYIForeignTable]" ,"[nvarchar](100) NULL" },
{"[LocationID]" ,"[int] NULL" },
{"[Sage200CostCentre]" ,"[nvarchar](10) NULL" },
{"[Sage200Dept]" ,"[nvarchar](10) NULL" },
{"[Sage50ProjectId]", "[int] NULL"},
{"[Sage50ProjectRef]", "[nvarchar](50) NULL"},
{"[Sage50ProjectCostCode]", "[nvarchar](50) NULL"}



                };
            }
        }
    }

    /// <summary>
    /// Header table for purchase orders, with PONumber as its only NOT NULL column.
    /// </summary>
    public class PurchaseOrder : TableSchemaBase
    {
        public PurchaseOrder() : base(typeof(TPurchaseOrder)) { }

        /// <summary>
        /// Unlike Quote and Invoice, this key is PONumber alone, with no TemplateGUID partner.
        /// </summary>
        public override IndexInfo Constraint
        {
            get
            {
                // Because PONumber is NOT NULL in Columns, every row has a value in this key
                // column.
                return new IndexInfo("C_PONumber", "[PONumber]", "", DatabaseTable, new List<string>() { "87f60057-41bf-4d2f-9b05-6c0682536b28" });
            }
        }

        /// <summary>
        /// Null StrippedTableName falls back to an empty string, as in the other base-index
        /// overrides.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            // The fixed-flag columns lead the key and OrderDate comes last. Equality on Archived,
            // Deleted, __Draft and Queued, plus an OrderDate range, can use the whole key for a
            // seek.
            return new List<IndexInfo>()
                {
                    new IndexInfo("BASE_Index", "Archived, Deleted, __Draft, Queued, OrderDate", "", this.StrippedTableName??"", new List<string>(){ "aa991ace-ad33-4a30-8a12-09c2a2ed7f4e" } )
                };
        }

        /// <summary>
        /// RequiredBy is nvarchar(50) text while RequiredByDate is a datetime; both are kept as
        /// separate columns. TotalNett and TotalTax are stored at two places alongside
        /// CarriageTaxAmountNotRounded at six.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {{"[PONumber]" ,"[int] NOT NULL" },
{"[Prefix]" ,"[nvarchar](50) NULL" },
{"[Title]" ,"[nvarchar](200) NULL" },
{"[AddressGrouping]" ,"[int] NULL" },
{"[CompanyID]" ,"[int] NULL" },
{"[DeliveryAddressID]" ,"[int] NULL" },
{"[CurrencyID]" ,"[int] NULL" },
{"[ExchangeRate]" ,"[decimal](22,6) NULL" },
{"[ExchangeRateDate]" ,"[datetime] NULL" },
{"[OrderDate]" ,"[datetime] NULL" },
{"[OurRef]" ,"[nvarchar](200) NULL" },
{"[SupplierRef]" ,"[nvarchar](200) NULL" },
{"[Carriage]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxCodeID]" ,"[int] NULL" },
{"[CarriageTaxRate]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxAmount]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[TotalNett]" ,"[decimal](18,2) NULL" },
{"[TotalTax]" ,"[decimal](18,2) NULL" },
{"[RoundItemTax]" ,"[bit] NULL" },
{"[CategoryClassificationID]" ,"[int] NULL" },
{"[CarriageNominalCode2]" ,"[nvarchar](8) NULL" },
{"[AccountsDescription]" ,"[nvarchar](100) NULL" },
{"[PostedAccounts]" ,"[int] NULL" },
{"[PostedAccountsDate]" ,"[datetime] NULL" },
{"[RequiredBy]" ,"[nvarchar](50) NULL" },
{"[OrderPlaced]" ,"[bit] NULL" },
{"[CreatedByContactID]" ,"[int] NULL" },
{"[v3InvoiceAddress]" ,"[nvarchar](255) NULL" },
{"[v3DeliveryAddress]" ,"[nvarchar](255) NULL" },
{"[Sage200CarriageCostCentre]" ,"[nvarchar](10) NULL" },
{"[Sage200CarriageDept]" ,"[nvarchar](10) NULL" },
{"[RequiredByDate]","[datetime] NULL"}
                };
            }
        }
    }

    /// <summary>
    /// Line rows that hang off a purchase invoice through PurchaseInvoiceID. The shape matches
    /// PurchaseOrderItem, but Accepted replaces QuantityReceived.
    /// </summary>
    public class PurchaseInvoiceItem : TableSchemaBase
    {
        public PurchaseInvoiceItem() : base(typeof(TPurchaseInvoiceItem)) { }

        /// <summary>
        /// Returns a new one-index list per call, identical for every dbType and bound to
        /// DatabaseTable.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            // PurchaseInvoiceID leads the key, so lookups of one invoice's lines can seek here.
            return new List<IndexInfo>()
                {
                    new IndexInfo("PurchaseInvoiceIDIndex", "PurchaseInvoiceID, Archived, Deleted, __Draft, Queued", "", DatabaseTable, new List<string>(){ "19920bc0-040d-47ba-b5e6-ee5bf03f9660" } )
                };
        }

        /// <summary>
        /// The tax trio repeats the pattern used elsewhere. TaxRate and TaxAmount are at (18,2),
        /// and TaxAmountNotRounded is at (22,6), so 4.123456 keeps all six places there.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {{"[PurchaseInvoiceID]" ,"[int] NULL" },
{"[ItemType]" ,"[nvarchar](50) NULL" },
{"[ItemOrder]" ,"[decimal](18,2) NULL" },
{"[PartReference]" ,"[nvarchar](200) NULL" },
{"[Description]" ,"{HTML}" },
{"[Quantity]" ,"[decimal](18,2) NULL" },
{"[UnitOfPurchase]" ,"[int] NULL" },
{"[PriceEach]" ,"[decimal](20,4) NULL" },
{"[Discount]" ,"[decimal](18,2) NULL" },
{"[ProductID]" ,"[int] NULL" },
{"[Total]" ,"[decimal](18,2) NULL" },
{"[TaxCodeID]" ,"[int] NULL" },
{"[TaxRate]" ,"[decimal](18,2) NULL" },
{"[TaxAmount]" ,"[decimal](18,2) NULL" },
{"[TaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[Accepted]" ,"[bit] NULL" },
{"[SageNominalCode2]" ,"[nvarchar](8) NULL" },
{"[AccountsDepartment]" ,"[int] NULL" },
{"[Sage200CostCentre]" ,"[nvarchar](10) NULL" },
{"[Sage200Dept]" ,"[nvarchar](10) NULL" },
{"[Sage50ProjectId]", "[int] NULL"},
{"[Sage50ProjectRef]", "[nvarchar](50) NULL"},
{"[Sage50ProjectCostCode]", "[nvarchar](50) NULL"}
                };
            }
        }
    }

    /// <summary>
    /// Header table for purchase invoices. It overrides no Constraint, and every column in Columns
    /// accepts NULL.
    /// </summary>
    public class PurchaseInvoice : TableSchemaBase
    {
        public PurchaseInvoice() : base(typeof(TPurchaseInvoice)) { }

        /// <summary>
        /// Null StrippedTableName becomes an empty string before reaching IndexInfo.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            // InvoiceDate trails the flag columns, so a date range filtered under fixed flag
            // values can seek through the range.
            return new List<IndexInfo>()
                {
                    new IndexInfo("BASE_Index", "Archived, Deleted, __Draft, Queued, InvoiceDate", "", this.StrippedTableName??"", new List<string>(){ "a2808d67-ed73-4af2-9ff0-3cf85d53ff36" } )
                } ;
        }

        /// <summary>
        /// Every column here is nullable, including InvoiceRef and DueDate. Rows can therefore be
        /// stored with only the inherited columns set.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {{"[Title]" ,"[nvarchar](200) NULL" },
{"[AddressGrouping]" ,"[int] NULL" },
{"[CompanyID]" ,"[int] NULL" },
{"[DeliveryAddressID]" ,"[int] NULL" },
{"[CurrencyID]" ,"[int] NULL" },
{"[ExchangeRate]" ,"[decimal](22,6) NULL" },
{"[ExchangeRateDate]" ,"[datetime] NULL" },
{"[InvoiceDate]" ,"[datetime] NULL" },
{"[InvoiceRef]" ,"[nvarchar](200) NULL" },
{"[Carriage]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxCodeID]" ,"[int] NULL" },
{"[CarriageTaxRate]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxAmount]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[TotalNett]" ,"[decimal](18,2) NULL" },
{"[TotalTax]" ,"[decimal](18,2) NULL" },
{"[RoundItemTax]" ,"[bit] NULL" },
{"[CategoryClassificationID]" ,"[int] NULL" },
{"[CarriageNominalCode2]" ,"[nvarchar](8) NULL" },
{"[AccountsDescription]" ,"[nvarchar](100) NULL" },
{"[PostedAccounts]" ,"[int] NULL" },
{"[PostedAccountsDate]" ,"[datetime] NULL" },
{"[Sage200CarriageCostCentre]" ,"[nvarchar](10) NULL" },
{"[Sage200CarriageDept]" ,"[nvarchar](10) NULL" },
{"[DueDate]","[datetime] NULL" },
{"[OurRef]","[nvarchar](200) NULL" }
                } ;
            }
        }
    }

    /// <summary>
    /// Line rows that hang off a purchase credit through PurchaseCreditID. This class overrides
    /// only Columns and declares no extra index here.
    /// </summary>
    public class PurchaseCreditItem : TableSchemaBase
    {
        public PurchaseCreditItem() : base(typeof(TPurchaseCreditItem)) { }

        /// <summary>
        /// Same line shape as PurchaseInvoiceItem, with Accepted placed after the Sage200 columns
        /// instead of before them.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                // PriceEach at (20,4) keeps 12.3456 exactly, while Total at (18,2) would store
                // that value as 12.35.
                return new string[,]
                {{"[PurchaseCreditID]" ,"[int] NULL" },
{"[ItemType]" ,"[nvarchar](50) NULL" },
{"[ItemOrder]" ,"[decimal](18,2) NULL" },
{"[PartReference]" ,"[nvarchar](200) NULL" },
{"[Description]" ,"{HTML}" },
{"[Quantity]" ,"[decimal](18,2) NULL" },
{"[UnitOfPurchase]" ,"[int] NULL" },
{"[PriceEach]" ,"[decimal](20,4) NULL" },
{"[Discount]" ,"[decimal](18,2) NULL" },
{"[ProductID]" ,"[int] NULL" },
{"[Total]" ,"[decimal](18,2) NULL" },
{"[TaxCodeID]" ,"[int] NULL" },
{"[TaxRate]" ,"[decimal](18,2) NULL" },
{"[TaxAmount]" ,"[decimal](18,2) NULL" },
{"[TaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[SageNominalCode2]" ,"[nvarchar](8) NULL" },
{"[AccountsDepartment]" ,"[int] NULL" },
{"[Sage200CostCentre]" ,"[nvarchar](10) NULL" },
{"[Sage200Dept]" ,"[nvarchar](10) NULL" },
{"[Accepted]" ,"[bit] NULL" },
{"[Sage50ProjectId]", "[int] NULL"},
{"[Sage50ProjectRef]", "[nvarchar](50) NULL"},
{"[Sage50ProjectCostCode]", "[nvarchar](50) NULL"}
                } ;
            }
        }
    }

    /// <summary>
    /// Header table for purchase credits, keyed for listing by CreditDate under the usual flag
    /// columns.
    /// </summary>
    public class PurchaseCredit : TableSchemaBase
    {
        public PurchaseCredit() : base(typeof(TPurchaseCredit)) { }

        /// <summary>
        /// StrippedTableName ?? "" keeps the table name non-null for IndexInfo.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            // CreditDate is the last key column, after the four equality flag columns.
            return new List<IndexInfo>()
                {
                    new IndexInfo("BASE_Index", "Archived, Deleted, __Draft, Queued, CreditDate", "", this.StrippedTableName??"", new List<string>(){ "4b3f25d9-1f04-4b56-a75d-fc32ba7f4d5d" } )
                };
        }

        /// <summary>
        /// All columns are nullable. CreditRef and CreditDate take the places that InvoiceRef and
        /// InvoiceDate hold in PurchaseInvoice.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {{"[Title]" ,"[nvarchar](200) NULL" },
{"[AddressGrouping]" ,"[int] NULL" },
{"[CompanyID]" ,"[int] NULL" },
{"[DeliveryAddressID]" ,"[int] NULL" },
{"[CurrencyID]" ,"[int] NULL" },
{"[ExchangeRate]" ,"[decimal](22,6) NULL" },
{"[ExchangeRateDate]" ,"[datetime] NULL" },
{"[CreditDate]" ,"[datetime] NULL" },
{"[CreditRef]" ,"[nvarchar](200) NULL" },
{"[Carriage]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxCodeID]" ,"[int] NULL" },
{"[CarriageTaxRate]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxAmount]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[TotalNett]" ,"[decimal](18,2) NULL" },
{"[TotalTax]" ,"[decimal](18,2) NULL" },
{"[RoundItemTax]" ,"[bit] NULL" },
{"[CategoryClassificationID]" ,"[int] NULL" },
{"[CarriageNominalCode2]" ,"[nvarchar](8) NULL" },
{"[AccountsDescription]" ,"[nvarchar](100) NULL" },
{"[PostedAccounts]" ,"[int] NULL" },
{"[PostedAccountsDate]" ,"[datetime] NULL" },
{"[Sage200CarriageCostCentre]" ,"[nvarchar](10) NULL" },
{"[Sage200CarriageDept]" ,"[nvarchar](10) NULL" },
{"[OurRef]","[nvarchar](200) NULL"}
                } ;
            }
        }
    }

    /// <summary>
    /// Rows that attach to any other table through a ForeignID plus a ForeignTable name. The target
    /// table is identified by that text column rather than by a fixed key.
    /// </summary>
    public class ItemGroup : TableSchemaBase
    {
        public ItemGroup() : base(typeof(TItemGroup)) { }

        /// <summary>
        /// [Order] is bracket-quoted, which lets SQL Server accept ORDER, a reserved word, as a
        /// column name. Any SQL written against it must keep the brackets.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {{"[ForeignID]" ,"[int] NULL" },
{"[ForeignTable]" ,"[nvarchar](100) NULL" },
{"[Description]" ,"[nvarchar](255) NULL" },
{"[Qty]" ,"[decimal](18,2) NULL" },
{"[Order]" ,"[decimal](18,2) NULL" }
                };
            }
        }
    }

    /// <summary>
    /// Line rows that hang off an invoice through InvoiceID. This class overrides both the
    /// base-index and extra-index methods.
    /// </summary>
    public class InvoiceItem : TableSchemaBase
    {
        public InvoiceItem() : base(typeof(TInvoiceItem)) { }

        /// <summary>
        /// Bound to StrippedTableName with an empty-string fallback, unlike the extra index below,
        /// which is bound to DatabaseTable.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            // InvoiceID leads, so fetching one invoice's lines can seek here.
            return new List<IndexInfo>()
                {
                    new IndexInfo("BASE_Index", "InvoiceID, Archived, Deleted, __Draft, Queued", "", this.StrippedTableName??"", new List<string>(){ "15e84ac5-d8ff-4fdc-8489-a7b548ed5d85" } )
                };
        }

        /// <summary>
        /// Returns a new list per call, the same for every dbType.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<IndexInfo>()
                {
                    new IndexInfo("InvoiceIDIndex", "InvoiceID, Archived, Deleted, __Draft, Queued", "", DatabaseTable, new List<string>(){ "f4d744c2-d4e3-48f7-9ec7-254526eef09c" } )
                };
        }

        /// <summary>
        /// The DRC trio mirrors the tax trio. DRCRate and DRCAmount are at (18,2) and
        /// DRCAmountNotRounded is at (22,6), so 7.654321 keeps six places there but becomes 7.65 if
        /// stored in DRCAmount.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {{"[InvoiceID]" ,"[int] NULL" },
{"[ItemDate]" ,"[datetime] null" },
{"[ItemOrder]" ,"[decimal](18,2) NULL" },
{"[PartReference]" ,"[nvarchar](200) NULL" },
{"[Description]" ,"{HTML}" },
{"[Quantity]" ,"[decimal](18,2) NULL" },
{"[QuantityDispatched]" ,"[decimal](18,2) NULL" },
{"[UnitOfSale]" ,"[int] NULL" },
{"[Price]" ,"[decimal](20,4) NULL" },
{"[Markup]" ,"[decimal](18,2) NULL" },
{"[ProductAllocationID]" ,"[int] NULL" },
{"[Total]" ,"[decimal](18,2) NULL" },
{"[TaxCodeID]" ,"[int] NULL" },
{"[TaxRate]" ,"[decimal](18,2) NULL" },
{"[TaxAmount]" ,"[decimal](18,2) NULL" },
{"[TaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[CostFromPOItem]" ,"[bit] NULL" },
{"[CostEach]" ,"[decimal](20,4) NULL" },
{"[CommissionRate]" ,"[decimal](18,2) NULL" },
{"[SageNominalCode2]" ,"[nvarchar](8) NULL" },
{"[AccountsDepartment]" ,"[int] NULL" },
{"[StatusClassificationID]" ,"[int] NULL" },
{"[LocationID]" ,"[int] NULL" },
{"[Sage200CostCentre]" ,"[nvarchar](10) NULL" },
{"[Sage200Dept]" ,"[nvarchar](10) NULL" },
{"[GroupID]","[int] NULL"},
{"[Sage50ProjectId]", "[int] NULL"},
{"[Sage50ProjectRef]", "[nvarchar](50) NULL"},
{"[DRCRate]","[decimal](18,2) NULL"},
{"[DRCAmount]","[decimal](18,2) NULL"},
{"[DRCAmountNotRounded]","[decimal](22,6) NULL" }
                } ;
            }
        }
    }

    /// <summary>
    /// Header table for invoices, including template rows marked by IsTemplate and TemplateGUID.
    /// </summary>
    public class Invoice : TableSchemaBase
    {
        public Invoice() : base(typeof(TInvoice)) { }


        /// <summary>
        /// The key pairs InvoiceNumber with TemplateGUID, so an InvoiceNumber can repeat across
        /// different TemplateGUID values.
        /// </summary>
        public override IndexInfo Constraint
        {
            get
            {
                // Built against DatabaseTable, while the base indexes below use StrippedTableName.
                return new IndexInfo("C_Invoice", "[InvoiceNumber], [TemplateGUID]", "", DatabaseTable, new List<string>() { "ddcc610e-5138-4a7d-a6e8-a6de296f96e8" });
            }
        }

        /// <summary>
        /// Returns two indexes, each bound to StrippedTableName with an empty-string fallback.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            // BASE_Index leads with CompanyID then InvoiceDate, so one company's invoices over a
            // date range can seek. Paid_Index leads with IsTemplate then Paid, so WHERE IsTemplate
            // = 0 AND Paid = 0 can seek without a CompanyID.
            return new List<IndexInfo>()
                {
                    new IndexInfo("BASE_Index", "CompanyID, InvoiceDate, IsTemplate, Archived, Deleted, __Draft, Queued", "", this.StrippedTableName??"", new List<string>(){ "489111f9-593c-43d1-9f21-2775cf8936b0" } ),
                    new IndexInfo("Paid_Index", "IsTemplate, Paid, Archived, Deleted, __Draft, Queued", "", this.StrippedTableName??"", new List<string>(){ "1d9c4185-a01d-4789-a3c0-17a08da5ed76" })
                } ;
        }

        /// <summary>
        /// TemplateGUID is written as [nvarchar](100) with neither NULL nor NOT NULL, so its
        /// nullability follows the SQL Server connection's ANSI null default. InvoiceNumber is the
        /// only column declared NOT NULL.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                // Carriage has its own tax trio and DRC trio at the same precisions as the line
                // columns. TotalDRC sits at two places beside TotalNett and TotalTax.
                return new string[,]
                {{"[IsTemplate]","[bit] NULL" },
{"[TemplateDescription]","[nvarchar](100) NULL" },
{"[TemplateGUID]","[nvarchar](100)" },
{"[CompanyID]" ,"[int] NULL" },
{"[InvoiceAddressID]" ,"[int] NULL" },
{"[DeliveryAddressID]" ,"[int] NULL" },
{"[CurrencyID]" ,"[int] NULL" },
{"[ExchangeRate]" ,"[decimal](22,6) NULL" },
{"[ExchangeRateDate]" ,"[datetime] NULL" },
{"[InvoiceNumber]" ,"[int] NOT NULL" },
{"[Prefix]" ,"[nvarchar](50) NULL" },
{"[InvoiceDate]" ,"[datetime] NULL" },
{"[DueByDate]" ,"[datetime] NULL" },
{"[Paid]" ,"[bit] NULL" },
{"[PaidDate]" ,"[datetime] NULL" },
{"[Printed]" ,"[bit] NULL" },
{"[PostedAccounts]" ,"[int] NULL" },
{"[PostedAccountsDate]" ,"[datetime] NULL" },
{"[InvoiceReference]" ,"[nvarchar](200) NULL" },
{"[OrderReference]" ,"[nvarchar](200) NULL" },
{"[SageDescription]" ,"[nvarchar](255) NULL" },
{"[Carriage]" ,"[decimal](18,2) NULL" },
{"[TotalNett]" ,"[decimal](18,2) NULL" },
{"[TotalTax]" ,"[decimal](18,2) NULL" },
{"[RoundItemTax]" ,"[bit] NULL" },
{"[CarriageTaxCodeID]" ,"[int] NULL" },
{"[CarriageTaxRate]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxAmount]" ,"[decimal](18,2) NULL" },
{"[CarriageTaxAmountNotRounded]" ,"[decimal](22,6) NULL" },
{"[Terms]" ,"[int] NULL" },
{"[NettMonthly]" ,"[bit] NULL" },
{"[DespatchDate]" ,"[datetime] NULL" },
{"[InvoiceCategoryClassificationID]" ,"[int] NULL" },
{"[Commissioned]" ,"[bit] NULL" },
{"[CarriageNominalCode2]" ,"[nvarchar](8) NULL" },
{"[AccountsDescription]" ,"[nvarchar](100) NULL" },
{"[CreatedFromRecurringItemID]" ,"[int] NULL" },
{"[RecurringOccurrenceDate]" ,"[datetime] NULL" },
{"[AutoAllocateStock]" ,"[bit] NULL" },
{"[v3InvoiceAddress]" ,"[nvarchar](255) NULL" },
{"[v3DeliveryAddress]" ,"[nvarchar](255) NULL" },
{"[Sage200CarriageCostCentre]" ,"[nvarchar](10) NULL" },
{"[Sage200CarriageDept]" ,"[nvarchar](10) NULL" },
{"[GroupedView]","[bit] NULL"},
{"[AutoDespatch]","[bit] NULL"},
{"[CarriageDRCRate]","[decimal](18,2) NULL"},
{"[CarriageDRCAmount]","[decimal](18,2) NULL"},
{"[CarriageDRCAmountNotRounded]","[decimal](22,6) NULL"},
{"[TotalDRC]","[decimal](18,2) NULL"}
                };
            }
        }
    }

    /// <summary>
    /// Rows recording where a cylinder was on a date, by SiteID or VehicleID, with its
    /// CurrentContent at two decimal places. All columns are nullable.
    /// </summary>
    public class CylinderHistory : TableSchemaBase
    {
        public CylinderHistory() : base(typeof(TCylinderHistory)) { }

        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                {"[CylinderID]" ,"[int] NULL" },
{"[SiteID]" ,"[int] NULL" },
{"[VehicleID]" ,"[int] NULL" },
{"[DateOfLocation]" ,"[datetime] NULL" },
{"[CurrentContent]" ,"[decimal](18,2) NULL" }
                };
            }
        }
    }
}
