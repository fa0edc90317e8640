
/*
 * Declares the TBatch table schema with columns only; it keeps the default non-sync flag, no
 * constraint and no extra index, leaving the flag-only base index.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions {

    public class Batch : TableSchemaBase {

        public Batch()
            : base(typeof(TBatch)) {

        }

        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[ExpiryDate]", "[datetime] NULL" },
                    { "[BatchRef]", "[nvarchar](200) NULL" },
                    { "[SerialNo]", "[nvarchar](200) NULL" },
                    { "[Carrier]", "[nvarchar](100) NULL" },
                    { "[ReceivedDate]", "[datetime] NULL" },
                };
            }
        }
    }

}
