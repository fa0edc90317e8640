using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Schema definition for the customer certificate link table, bound to
    /// Core.GalbeZoCustomerCertificateLink through the base constructor.
    /// </summary>
    public class GalbeZoCustomerCertificateLink : TableSchemaBase
    {
        /// <summary>
        /// An empty list is returned here, so this table names no application database types of its
        /// own.
        /// </summary>
        public override List<eDatabaseTypeRequired> ApplicationTypes => new List<eDatabaseTypeRequired>();

        public GalbeZoCustomerCertificateLink()
            : base(typeof(Garrora.Data.GalbeZoCustomerCertificateLink))
        {
        }

        public override string[,] Columns => new string[,]
                {
					{ "[GarroraCustomerID]" ,"[int] NULL"},
					{ "[SchemaGuid]" ,"[nvarchar](100) NULL"},
					{ "[GroupID]" ,"[int] NULL"},
					{ "[LinkType]" ,"[nvarchar](50) NULL"},
					{ "[ApplicationFlavour]" ,"[nvarchar](100) NULL"},
                };
    }
}
