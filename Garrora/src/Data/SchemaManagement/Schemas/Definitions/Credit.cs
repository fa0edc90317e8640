/*
 * Defines the credit table's schema. The base is bound to TCredit, and the SQL Server base index
 * is replaced by one led by CompanyID and CreditDate. Constraint covers CreditNumber. Columns
 * lists the addresses, currency, totals, carriage tax, DRC and accounts posting fields of the
 * credit header.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Credit : TableSchemaBase
    {


        public Credit() : base(typeof(TCredit)) { }

        /// <summary>
        /// Replaces the base index list with one BASE_Index on CompanyID and CreditDate, then the
        /// Archived, Deleted, __Draft and Queued flags. The table is named as StrippedTableName, or
        /// an empty string when that is null.
        /// </summary>
        protected override List<Sql.IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<Sql.IndexInfo>
            {
                new Sql.IndexInfo("BASE_Index", "CompanyID, CreditDate, Archived, Deleted, __Draft, Queued", "", StrippedTableName??"", new List<string>{"38f7f50b-c5eb-443c-aecc-1c4024acd091"})
            };
        }

        /// <summary>
        /// The constraint covers CreditNumber alone, which is declared int NOT NULL below.
        /// </summary>
        public override Sql.IndexInfo Constraint
        {
            get
            {
                return new Sql.IndexInfo("C_Credit", "[CreditNumber]", "", DatabaseTable, new List<string> { "2780952b-ced8-419b-be0b-dc955fb42f61" });
            }
        }

        public override string[,] Columns
        {
            get
            {
                // CreditNumber is the only NOT NULL column in the list. Amounts use decimal(18,2),
                // while ExchangeRate and the NotRounded columns use decimal(22,6). So a value of
                // 1.234567 keeps all six places in a (22,6) column such as
                // CarriageTaxAmountNotRounded, but becomes 1.23 in an (18,2) column such as
                // CarriageTaxAmount.
                return new string[,]
                {
                    { "[CompanyID]", "[int] NULL" },
                    { "[CreditAddressID]", "[int] NULL" },
                    { "[DeliveryAddressID]", "[int] NULL" },
                    { "[CurrencyID]", "[int] NULL" },
                    { "[ExchangeRate]", "[decimal](22,6) NULL" },
                    { "[ExchangeRateDate]", "[datetime] NULL" },
                    { "[CreditNumber]", "[int] NOT NULL" },
                    { "[Prefix]", "[nvarchar](50) NULL" },
                    { "[CreditDate]", "[datetime] NULL" },
                    { "[InvoiceReference]", "[nvarchar](200) NULL" },
                    { "[OrderReference]", "[nvarchar](200) NULL" },
                    { "[Carriage]", "[decimal](18,2) NULL" },
                    { "[TotalNett]", "[decimal](18,2) NULL" },
                    { "[TotalTax]", "[decimal](18,2) NULL" },
                    { "[RoundItemTax]", "[bit] NULL" },
                    { "[CarriageTaxCodeID]", "[int] NULL" },
                    { "[CarriageTaxRate]", "[decimal](18,2) NULL" },
                    { "[CarriageTaxAmount]", "[decimal](18,2) NULL" },
                    { "[CarriageTaxAmountNotRounded]", "[decimal](22,6) NULL" },
                    { "[InvoiceCategoryClassificationID]", "[int] NULL" },
                    { "[PostedAccounts]", "[int] NULL" },
                    { "[PostedAccountsDate]", "[datetime] NULL" },
                    { "[AccountsDescription]", "[nvarchar](100) NULL" },
                    { "[CarriageNominalCode2]", "[nvarchar](8) NULL" },
                    { "[Commissioned]", "[bit] NULL" },
                    { "[v3DeliveryAddress]", "[nvarchar](255) NULL" },
                    { "[Sage200CarriageCostCentre]", "[nvarchar](10) NULL" },
                    { "[Sage200CarriageDept]", "[nvarchar](10) NULL" },
                    { "[GroupedView]", "[bit] NULL" },
                    { "[Paid]", "[bit] NULL" },
                    { "[PaidDate]", "[DateTime] NULL" },
                    { "[CarriageDRCRate]", "[decimal](18,2) NULL" },
                    { "[CarriageDRCAmount]", "[decimal](18,2) NULL" },
                    { "[CarriageDRCAmountNotRounded]", "[decimal](22,6) NULL" },
                    { "[TotalDRC]", "[decimal](18,2) NULL" }
                };
            }
        }
    }
}
