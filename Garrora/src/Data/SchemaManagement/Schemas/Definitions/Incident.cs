/*
 * Describes the incident table for TIncident, with seven nullable columns and a Constraint named
 * C_IncidentNumber on IncidentNumber alone.
 */
using static Garrora.Data.Sql;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Incident : TableSchemaBase
    {
        public Incident() : base(typeof(TIncident))
        {

        }

        /// <summary>
        /// Built anew on each read; the key list is the single bracketed column and the second
        /// column list is empty.
        /// </summary>
        public override IndexInfo Constraint => new IndexInfo("C_IncidentNumber", "[IncidentNumber]", "", DatabaseTable, new List<string>() { "2584bc57-48cf-4135-8d68-2767a3d77857" });

        public override string[,] Columns => new string[,]
        {
                { "[IncidentNumber]",  "[int] NULL" },
                { "[AddressLinkID]", "[int] NULL" },
                { "[LocationAddressID]", "[int] NULL" },
                { "[LocationAddressLinkID]", "[int] NULL" },
                { "[CreatedByID]", "[int] NULL" },
                { "[CreatedDateTime]", "[datetime] NULL" },
                { "[CompanyID]", "[int] NULL" },
        };
    }
}
