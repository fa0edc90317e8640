/*
 * Defines the table that links a contact to an address grouping, with main and invoice contact
 * flags. It replaces the SQL Server base index, sets a constraint on the contact and grouping
 * pair, and adds one index on AddressGrouping.
 */
using static Garrora.Data.Sql;
using Core;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ContactLink : TableSchemaBase
    {
        public override bool IsUsedBySync { get { return true; } }
        public ContactLink() : base(typeof(TContactLink)) { }

        public override IndexInfo Constraint
        {
            get
            {
                // The constraint covers ContactID, then AddressGrouping.
                return new IndexInfo("C_CONTACT_LINK", "[ContactID], [AddressGrouping]", "", DatabaseTable, new List<string> { "8652207e-7172-4da9-b744-4f2f2773f525" });
            }
        }

        /// <summary>
        /// Replaces the SQL Server base index list with a single BASE_Index. The index is led by
        /// AddressGrouping and followed by the Archived, Deleted, __Draft and Queued flags. It
        /// passes StrippedTableName, or an empty string when that is null, where the other indexes
        /// pass DatabaseTable.
        /// </summary>
        protected override List<Sql.IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<Sql.IndexInfo>
            {
                new Sql.IndexInfo("BASE_Index", "AddressGrouping, Archived, Deleted, __Draft, Queued", "", StrippedTableName??"", new List<string>{"2b784b75-a9d8-4783-8c82-59b94b945107"})
            };
        }
        /// <summary>
        /// Adds ContactLinkIndex on AddressGrouping alone, the same for any dbType.
        /// </summary>
        public override List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<Sql.IndexInfo>
                    {
                        new Sql.IndexInfo("ContactLinkIndex", "AddressGrouping", "", DatabaseTable, new List<string>{"a7181d34-f9fe-4970-b851-9c5fbddd71c6"})
                    };
        }

        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                    { "[ContactID]", "[int] NULL" },
                    { "[AddressGrouping]", "[int] NULL" },
                    { "[MainContact]", "[bit] NULL" },
                    { "[InvoiceContact]", "[bit] NULL" }
                };
            }
        }
    }
}
