/*
 * Declares the eight nullable columns of the TPayment schema: payment and process dates, a
 * PaymentType, an Amount, a Reference, a BankID, and a cancellation bit with its date.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Payment : Schemas.TableSchemaBase
    {
        public Payment()
            : base(typeof(TPayment))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // PaymentType is text up to 50 characters, not an int ID. Amount is decimal(18,2),
                // holding at most sixteen digits before the point and two after it.
                return new string[,]
                {
                    { "[PaymentDate]", "[datetime] NULL" },
                    { "[ProcessDate]", "[datetime] NULL" }, 
                    { "[PaymentType]", "[nvarchar](50) NULL" }, 
                    { "[Amount]", "[decimal](18,2) NULL" }, 
                    { "[Reference]", "[nvarchar](50) NULL" }, 
                    { "[BankID]", "[int] NULL" }, 
                    { "[PaymentCancelled]", "[bit] NULL" }, 
                    { "[PaymentCancelledDate]", "[datetime] NULL" }, 
                };
            }
        }
    }
}
