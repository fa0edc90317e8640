
/*
 * Defines the company table's schema. The base is bound to TCompany, IsUsedBySync reports true,
 * and Columns returns name and SQL type pairs for the trading, account, VAT, credit,
 * accounts-package and anonymisation fields. The class overrides no constraint or index, so
 * whatever TableSchemaBase supplies for those applies unchanged.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Company : TableSchemaBase
    {
        /// <summary>
        /// Returns true unconditionally, so this table is included wherever the sync flag is
        /// checked.
        /// </summary>
        public override bool IsUsedBySync { get { return true; } }
        public Company() : base(typeof(TCompany)) { }


        /// <summary>
        /// A new two-column string array is built on each read, so a caller can change the result
        /// without affecting later reads.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                // The RecordType name text carries a {NO SEARCH} suffix after the brackets, so
                // code that reads names from this array sees that suffix too. CreditLimit and
                // MarkupDiscount use decimal(18,2): a value of 1234.567 is stored as 1234.57, with
                // up to 16 digits before the point. The nominal code columns are capped at 8
                // characters, and the Sage200 cost centre and department columns at 10.
                return new string[,]
                {
                    { "[CompanyName]", "[nvarchar](100) NULL" },
                    { "[Salutation]", "[nvarchar](20) NULL" },
                    { "[FirstName]", "[nvarchar](100) NULL" },
                    { "[Surname]", "[nvarchar](100) NULL" },
                    { "[Customer]", "[bit] NULL" },
                    { "[Supplier]", "[bit] NULL" },
                    { "[Other]", "[bit] NULL" },
                    { "[RecordType]{NO SEARCH}", "[nvarchar](10) NULL" },
                    { "[AccountManagerID]", "[int] NULL" },
                    { "[CurrencyID]", "[int] NULL" },
                    { "[DurationFromBase]", "[nvarchar](255) NULL" },
                    { "[DistanceFromBase]", "[nvarchar](255) NULL" },
                    { "[TravelAtWorkRates]", "[bit] NULL" },
                    { "[CustomerAccountCode]", "[nvarchar](20) NULL" },
                    { "[SupplierAccountCode]", "[nvarchar](20) NULL" },
                    { "[OverrideProductVATCode]", "[bit] NULL" },
                    { "[GeneralVATCode]", "[int] NULL" },
                    { "[MaterialsVATCode]", "[int] NULL" },
                    { "[LabourVATCode]", "[int] NULL" },
                    { "[MiscVATCode]", "[int] NULL" },
                    { "[CarriageVATCode]", "[int] NULL" },
                    { "[CalloutVATCode]", "[int] NULL" },
                    { "[Terms]", "[int] NULL" },
                    { "[NettMonthly]", "[bit] NULL" },
                    { "[AccountsDepartment]", "[int] NULL" },
                    { "[CustomerNominalCode2]", "[nvarchar](8) NULL" },
                    { "[SupplierNominalCode2]", "[nvarchar](8) NULL" },
                    { "[VATNumber]", "[nvarchar](30) NULL" },
                    { "[ContactItemDisplaySerialization]", "[nvarchar](255) NULL" },
                    { "[QBCustomerListID]", "[nvarchar](50) NULL" },
                    { "[QBSupplierListID]", "[nvarchar](50) NULL" },
                    { "[OnHold]", "[bit] NULL" },
                    { "[OnHoldDate]", "[datetime] NULL" },
                    { "[Commissioned]", "[bit] NULL" },
                    { "[CashOnly]", "[bit] NULL" },
                    { "[CeasedTrading]", "[bit] NULL" },
                    { "[CeasedTradingDate]", "[datetime] NULL" },
                    { "[CreditLimit]", "[decimal](18,2) NULL" },
                    { "[MarkupDiscount]", "[decimal](18,2) NULL" },
                    { "[Sage200SalesCostCentre]", "[nvarchar](10) NULL" },
                    { "[Sage200SalesDept]", "[nvarchar](10) NULL" },
                    { "[Sage200PurchaseCostCentre]", "[nvarchar](10) NULL" },
                    { "[Sage200PurchaseDept]", "[nvarchar](10) NULL" },
                    { "[MiscDescription]", "[nvarchar](100) NULL" },
                    { "[MiscColour]", "[int] NULL" },
                    { "[Misc]", "[bit] NULL" },
                    { "[StatusClassificationID]", "[int] NULL" },
                    { "[PrimarySLAType]", "[int] NULL" },
                    { "[ContactsWithHubspotID]", "[bit] NULL" },
                    { "[Anonymised]", "[bit] NULL" },
                    { "[AnonymisedDate]", "[datetime] NULL" }

                };
            }
        }
    }
}
