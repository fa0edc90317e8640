/*
 * Declares the customer print template table, bound to the Garrora.Data entity of the same name.
 * Its nine nullable columns hold an owning ID, product code, binary document package, publish
 * flag, titles, preview path, sync GUID and template type.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class GalbeZoCustomerPrintTemplate : TableSchemaBase
    {
        /// <summary>
        /// An empty list, newly allocated on each read.
        /// </summary>
        public override List<eDatabaseTypeRequired> ApplicationTypes => new List<eDatabaseTypeRequired>();
        
        public GalbeZoCustomerPrintTemplate()
            : base(typeof(Garrora.Data.GalbeZoCustomerPrintTemplate))
        {
        }

        /// <summary>
        /// DocumentPackage is the only binary column; the rest are ints, a bit and bounded nvarchar
        /// strings.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[Garrora4ID]" ,"[int] NULL"},
					{ "[ProductCode]" ,"[nvarchar](50) NULL"},
					{ "[DocumentPackage]" ,"[varbinary](MAX) NULL"},
					{ "[Published]" ,"[bit] NULL"},
					{ "[CompanyName]" ,"[nvarchar](255) NULL"},
					{ "[TemplateTitle]" ,"[nvarchar](255) NULL"},
					{ "[RelativePreviewFilePath]" ,"[nvarchar](255) NULL"},
                    { "[OriginSyncGUID]" ,"[nvarchar](100) NULL"},
                    { "[TemplateType]" ,"[nvarchar](50) NULL"}
                };
    }
}
