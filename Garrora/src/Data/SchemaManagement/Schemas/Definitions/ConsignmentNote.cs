
/*
 * Declares the consignment note table bound to TConsignmentNote: two 50-character codes, an
 * engineer ID, and three company-and-location ID pairs.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ConsignmentNote : TableSchemaBase
    {
        public ConsignmentNote()
            : base(typeof(TConsignmentNote))
        {

        }

        /// <summary>
        /// The pairs run removed-from, taken-to and waste-producer, each a company ID followed by a
        /// location ID, all nullable ints.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[ConsignmentCode]","[nvarchar](50) NULL"},
					{ "[PremisesCode]","[nvarchar](50) NULL"},
					{ "[EngineerID]","[int] NULL"},
					{ "[RemovedFromCompanyID]","[int] NULL"},
					{ "[RemovedFromLocationID]","[int] NULL"},
					{ "[TakenToCompanyID]","[int] NULL"},
					{ "[TakenToLocationID]","[int] NULL"},
					{ "[WasteProducerCompanyID]","[int] NULL"},
					{ "[WasteProducerLocationID]","[int] NULL"},
                };
    }
}
