/*
 * Declares the TPaymentLink schema, whose rows tie a PaymentID to invoice and credit IDs at header
 * and item level, with a CarriagePayment bit.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PaymentLink : Schemas.TableSchemaBase
    {
        public PaymentLink()
            : base(typeof(TPaymentLink))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // All four invoice and credit ID columns are nullable, so a row can fill any
                // subset of them.
                return new string[,]
                {
                    { "[PaymentID]", "[int] NULL" },
                    { "[InvoiceItemID]", "[int] NULL" },
                    { "[InvoiceID]", "[int] NULL" },
                    { "[CreditID]", "[int] NULL" },
                    { "[CreditItemID]", "[int] NULL" },
                    { "[CarriagePayment]", "[bit] NULL" },
                };
            }
        }
    }
}
