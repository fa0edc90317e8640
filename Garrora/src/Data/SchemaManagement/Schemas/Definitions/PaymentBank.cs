/*
 * Declares the TPaymentBank schema, which holds bank and account details plus CurrencyID,
 * AddressGrouping and ContactID columns, all nullable.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PaymentBank : Schemas.TableSchemaBase
    {
        public PaymentBank()
            : base(typeof(TPaymentBank))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // SortCode is limited to 20 characters and SageCode to 25. The blank lines between
                // rows only space out the list and add no entries to the array.
                return new string[,]
                    {
                        { "[BankName]", "[nvarchar](100) NULL" },
                        { "[AccountNo]", "[nvarchar](50) NULL" },
                        { "[SortCode]", "[nvarchar](20) NULL" },

                        { "[SageCode]", "[nvarchar](25) NULL" },

                        { "[AccountName]", "[nvarchar](200) NULL" },

                        { "[CurrencyID]", "[int] NULL" },

                        { "[AddressGrouping]", "[int] NULL" },
                        { "[ContactID]", "[int] NULL" },
                    };
            }
        }
    }
}
