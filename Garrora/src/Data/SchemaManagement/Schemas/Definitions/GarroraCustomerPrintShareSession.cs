/*
 * Declares the customer print share session table, bound to the Garrora.Data entity of the same
 * name. It has ten nullable columns for the PIN, contact, agent, status, an initial document
 * package and a template reference, plus a named constraint on ServerPin.
 */
using System;
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Schema definition for customer print share sessions, bound to
    /// Core.GalbeZoCustomerPrintShareSession.
    /// </summary>
    public class GalbeZoCustomerPrintShareSession : TableSchemaBase
    {
        /// <summary>
        /// An empty list, newly allocated on each read.
        /// </summary>
        public override List<eDatabaseTypeRequired> ApplicationTypes => new List<eDatabaseTypeRequired>();

        public GalbeZoCustomerPrintShareSession()
            : base(typeof(Garrora.Data.GalbeZoCustomerPrintShareSession))
        {
        }

        /// <summary>
        /// The bracketed [ServerPin] must match its Columns entry. Each read creates a new
        /// IndexInfo, using the DatabaseTable value current at that moment.
        /// </summary>
        public override IndexInfo Constraint => new IndexInfo("C_PrintSessionServerPin", "[ServerPin]", "",
            this.DatabaseTable, new List<String>() { "bd6483e5-9505-4525-b63f-eb0fc9e8fe52" });

        /// <summary>
        /// ServerPin is nvarchar(10), so it fits at most ten characters; InitialDocumentPackage
        /// holds raw bytes as varbinary(MAX).
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[Garrora4ID]" ,"[int] NULL"},
					{ "[RequestedProductCode]" ,"[nvarchar](50) NULL"},
					{ "[ServerPin]" ,"[nvarchar](10) NULL"},
					{ "[ContactEmail]" ,"[nvarchar](100) NULL"},
					{ "[AssignedAgent]" ,"[nvarchar](100) NULL"},
					{ "[Status]" ,"[int] NULL"},
					{ "[InitialDocumentPackage]" ,"[varbinary](MAX) NULL"},
					{ "[ClientHash]" ,"[nvarchar](100) NULL"},
					{ "[CompanyName]" ,"[nvarchar](255) NULL"},
					{ "[TemplateGUID]" ,"[nvarchar](50) NULL"},
                };
    }
}
