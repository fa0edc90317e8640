/*
 * Declares the TPaymentType schema with three nullable columns: a Description, a PaidInAdvance bit
 * and a NominalCode2.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PaymentType : Schemas.TableSchemaBase
    {
        public PaymentType()
            : base(typeof(TPaymentType))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // NominalCode2 is limited to eight characters.
                return new string[,]
                {
                    { "[Description]", "[nvarchar](50) NULL" },
                    { "[PaidInAdvance]", "[bit] NULL" },
                    { "[NominalCode2]", "[nvarchar](8) NULL" },
                };
            }
        }
    }
}
