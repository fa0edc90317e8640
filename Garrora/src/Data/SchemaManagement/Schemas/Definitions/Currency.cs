/*
 * Defines the currency table, with exchange rate, display, country and ISO code fields plus two
 * accounts identifiers. Its constraint is on the ISOCODEA column.
 */
using static Garrora.Data.Sql;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Currency : TableSchemaBase
    {
        public Currency() : base(typeof(TCurrency)) { }

        public override IndexInfo Constraint
        {
            get
            {
                // The constraint uses ISOCODEA alone, which is a nullable nvarchar(10) in Columns.
                return new IndexInfo("C_CURRENCY", "[ISOCODEA]", "", DatabaseTable, new List<string> { "a2227bb6-4933-4118-9136-b1fbf4945924" });
            }
        }

        public override string[,] Columns
        {
            get
            {
                // ExchangeRate keeps six decimal places, so a rate of 1.123456 is stored exactly.
                // Symbol holds at most five characters, and ISONAME at most twenty.
                return new string[,]
                {
                    { "[ExchangeRate]", "[decimal](22,6) NULL" },
                    { "[RateDate]", "[datetime] NULL" },
                    { "[DisplayFormat]", "[nvarchar](50) NULL" },
                    { "[Country]", "[nvarchar](100) NULL" },
                    { "[ISOCODEA]", "[nvarchar](10) NULL" },
                    { "[ISOCODEN]", "[nvarchar](10) NULL" },
                    { "[ISONAME]", "[nvarchar](20) NULL" },
                    { "[Symbol]", "[nvarchar](5) NULL" },
                    { "[SageID]", "[int] NULL" },
                    { "[QBListID]", "[nvarchar](50) NULL" }
                };
            }
        }
    }
}
