/*
 * Declares the customer certificate update table. The constructor binds the Garrora.Data entity of
 * the same simple name, ApplicationTypes yields an empty list, and Columns gives six nullable
 * columns.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Schema definition for certificate update records per customer and product code, bound to
    /// Core.GalbeZoCustomerCertificateUpdate.
    /// </summary>
    public class GalbeZoCustomerCertificateUpdate : TableSchemaBase
    {
        /// <summary>
        /// A new empty list is built on every read, so adding to the returned list changes nothing
        /// for the next caller.
        /// </summary>
        public override List<eDatabaseTypeRequired> ApplicationTypes => new List<eDatabaseTypeRequired>();

        /// <summary>
        /// The namespace qualification is required, because the bare name
        /// GalbeZoCustomerCertificateUpdate here would resolve to this schema class, not the
        /// entity.
        /// </summary>
        public GalbeZoCustomerCertificateUpdate()
            : base(typeof(Garrora.Data.GalbeZoCustomerCertificateUpdate))
        {
        }

        public override string[,] Columns => new string[,]
                {
					{ "[GarroraCustomerID]" ,"[int] NULL"},
					{ "[ProductCode]" ,"[nvarchar](100) NULL"},
					{ "[Features]" ,"[int] NULL"},
					{ "[UpdateChannel]" ,"[int] NULL"},
					{ "[ApplicationFlavour]" ,"[nvarchar](100) NULL"},
					{ "[DownloadCount]" ,"[int] NULL"},
                };
    }
}
