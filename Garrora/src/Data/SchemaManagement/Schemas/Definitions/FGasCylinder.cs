
/*
 * Describes a two-column table for TFGasCylinder that pairs an FGasID with a CylinderID and
 * declares no index.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class FGasCylinder : TableSchemaBase
    {
        public FGasCylinder() : base(typeof(TFGasCylinder))
        {

        }

        public override string[,] Columns => new string[,]
        {
                { "[FGasID]",  "[int] NULL" },
                { "[CylinderID]",  "[int] NULL" },
        };
    }
}
