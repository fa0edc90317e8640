/*
 * Describes the incident item table for TIncidentItem: 46 columns, a Constraint named
 * C_IncidentItemNumber and one extra index. Both index members build new objects on each call, so
 * callers may change what they get back without affecting later calls.
 */
using System.Collections.Generic;
using Core;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class IncidentItem : TableSchemaBase
    {
        public IncidentItem() : base(typeof(TIncidentItem))
        {

        }
        /// <summary>
        /// Covers IncidentItemNumber alone and is built anew on each read.
        /// </summary>
        public override IndexInfo Constraint => new IndexInfo("C_IncidentItemNumber", "[IncidentItemNumber]", "", DatabaseTable, new List<string>() { "eea1d0b5-3ff3-417b-96f8-192ab25f3b62" });

        /// <summary>
        /// Returns the same index for every dbType. Its name string is ForeignTable, and its keys
        /// are IncidentType, the Archived, Deleted and __Draft flags, DateCreated and Queued, with
        /// ID in the second list.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("ForeignTable", "IncidentType, Archived, Deleted, __Draft, DateCreated, Queued", "ID", DatabaseTable, new List<string>() { "50692472-eb9c-4a53-9239-d2e1b83a3419" })
            };
        }

        /// <summary>
        /// Description holds {HTML} rather than a bracketed SQL type like the other entries. [Open]
        /// needs its brackets because OPEN is a reserved word in T-SQL. IncidentType, an index key
        /// above, takes at most 20 characters. Probability is an int, so 37.5 is stored as 37.
        /// ActiveQuoteValue and ProductsInterestedInValue are decimal(18,2), so 99.995 becomes
        /// 100.00. Open, OnHold and the other bit flags allow NULL, so a filter on Open = 0 misses
        /// rows where the flag was never set.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[IncidentItemNumber]",  "[int] NULL" },
                { "[AddressLinkID]",  "[int] NULL" },
                { "[LocationAddressID]",  "[int] NULL" },
                { "[LocationAddressLinkID]",  "[int] NULL" },
                { "[ResponsibleUserID]",  "[int] NULL" },
                { "[Description]",  "{HTML}" },
                { "[Resolution]",  "[ntext] NULL" },
                { "[Priority]",  "[nvarchar](10) NULL" },
                { "[Open]",  "[bit] NULL" },
                { "[ClosedDate]",  "[datetime] NULL" },
                { "[ContactID]",  "[int] NULL" },
                { "[TargetClosedDate]",  "[datetime] NULL" },
                { "[SalesProcessID]",  "[int] NULL" },
                { "[IncidentType]",  "[nvarchar](20) NULL" },
                { "[Outgoing]",  "[bit] NULL" },
                { "[StatusClassificationID]",  "[int] NULL" },
                { "[TypeClassificationID]",  "[int] NULL" },
                { "[CampaignClassificationID]",  "[int] NULL" },
                { "[SourceClassificationID]",  "[int] NULL" },
                { "[Probability]",  "[int] NULL" },
                { "[OppertunityClassificationID]",  "[int] NULL" },
                { "[CompanyID]",  "[int] NULL" },
                { "[IncidentID]",  "[int] NULL" },
                { "[GroupAssignment]",  "[int] NULL" },
                { "[Title]",  "[nvarchar](100) NULL" },
                { "[InProgress]",  "[bit] NULL" },
                { "[TelephoneNumber]",  "[nvarchar](100) NULL" },
                { "[EmailAddress]",  "[nvarchar](100) NULL" },
                { "[ChaseCount]",  "[int] NULL" },
                { "[DateCreated]",  "[datetime] NULL" },
                { "[IncidentCommunicationTypeID]",  "[int] NULL" },
                { "[IsTemplate]",  "[bit] NULL" },
                { "[TemplateDescription]",  "[nvarchar](100) NULL" },
                { "[TechFaultCode]",  "[int] NULL" },
                { "[SalesProcessStatusStored]",  "[nvarchar](100) NULL" },
                { "[SalesProcessCompleteStored]",  "[int] NULL" },
                { "[SalesProcessDurationStored]",  "[datetime] NULL" },
                { "[SalesArchived]",  "[bit] NULL" },
                { "[OnHold]",  "[bit] NULL" },
                { "[OnHoldUntil]",  "[datetime] NULL" },
                { "[ActiveQuoteValue]",  "[decimal](18,2) NULL" },
                { "[ResponsibleContactID]",  "[int] NULL" },
                { "[ProductsInterestedInValue]",  "[decimal](18,2) NULL" },
                { "[ProductsInterestedInValue_NOTSETYET]",  "[bit] NULL" },
                { "[ClosedByUserID]",  "[int] NULL" },
                { "[SalesProcessStatusLastCompleteStored]",  "[nvarchar](100) NULL" },
        };
    }
}
