
/*
 * Describes the table for TFinancialLimit. Its decimal(18,2) Limit rounds 250.005 to 250.01,
 * beside LimitTitle, LimiWarningMessage and a LimitType of up to 50 characters.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class FinancialLimit : TableSchemaBase
    {
        public FinancialLimit() : base(typeof(TFinancialLimit))
        {

        }

        public override string[,] Columns => new string[,]
        {
                { "[Limit]", "[decimal](18,2) NULL" },
                { "[LimitTitle]", "[nvarchar](255) NULL" },
                { "[LimiWarningMessage]", "[nvarchar](255) NULL" },
                { "[LimitType]", "[nvarchar](50) NULL" }
        };
    }
}
