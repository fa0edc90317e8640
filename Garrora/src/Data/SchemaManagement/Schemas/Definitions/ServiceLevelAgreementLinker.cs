/*
 * Declares the table bound to TServiceLevelAgreementLinker. Its rows hold an SLAID with a
 * ForeignID and ForeignTable pair, and a named constraint covers that pair.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ServiceLevelAgreementLinker : TableSchemaBase
    {
        public ServiceLevelAgreementLinker()
            : base(typeof(TServiceLevelAgreementLinker))
        {
        }

        public override Sql.IndexInfo Constraint
        {
            get
            {
                // The constraint lists ForeignTable before ForeignID, the reverse of their order
                // in Columns.
                return new Sql.IndexInfo("C_SERVICE_LEVEL_AGREEMENT_LINKER", "[ForeignTable], [ForeignID]", "", DatabaseTable, new List<string> {"fd03d0a3-1501-441a-9b8e-1a541c19ca8f"});
            }
        }


        public override string[,] Columns
        {
            get
            {
                return new string[,] {
                    { "[SLAID]",  "[int] NULL" },
                    { "[ForeignID]",  "[int] NULL" }, 
                    { "[ForeignTable]",  "[nvarchar](100) NULL" },
                };
            }
        }
    }
}
