/*
 * Defines the contact item table, whose rows hold a typed value (ContactType, Value, Value2)
 * against a foreign row. It adds two indexes for reaching those rows by ForeignID or by
 * ForeignGrouping, each together with ForeignTable. IsUsedBySync reports true.
 */
using Core;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ContactItem : TableSchemaBase
    {
        public override bool IsUsedBySync { get { return true; } }
        public ContactItem() : base(typeof(TContactItem)) { }

        /// <summary>
        /// Both indexes end their key with ForeignTable, Deleted, __Draft and share the same long
        /// third-argument column list. They differ only in the leading column: ForeignID for one
        /// and ForeignGrouping for the other. The same list is returned for any dbType.
        /// </summary>
        public override List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<Sql.IndexInfo>
                    {
                        new Sql.IndexInfo("ContactItemIndex", "ForeignID, ForeignTable, Deleted, __Draft", "ID, ContactType, Value, Description, Default, DateAdded, DateModified, AddedUserID, ModifiedUserID, Archived, Demo, VersionNumber, Grouping, CurrentVersion, v3ID, v3Table, __KeyGUID, __DraftDate", DatabaseTable, new List<string>{"559103ae-a98f-4112-9daf-3b9246e52334" }),
                        new Sql.IndexInfo("ContactItemIndexGrouping", "ForeignGrouping, ForeignTable, Deleted, __Draft", "ID, ContactType, Value, Description, Default, DateAdded, DateModified, AddedUserID, ModifiedUserID, Archived, Demo, VersionNumber, Grouping, CurrentVersion, v3ID, v3Table, __KeyGUID, __DraftDate", DatabaseTable, new List<string>{"b3564622-665f-43e4-96f0-d4d8b4e3703c" })
                    };
        }

        public override string[,] Columns
        {
            get
            {
                // ForeignTable is nvarchar(50) here, narrower than the 100-character ForeignTable
                // in the classification link and contact sync tables. Default is bracketed because
                // DEFAULT is a reserved word in SQL.
                return new string[,]
                {
                    { "[ForeignID]", "[int] NULL" },
                    { "[ForeignGrouping]", "[int] NULL" },
                    { "[ForeignTable]", "[nvarchar](50) NULL" },
                    { "[ContactType]", "[nvarchar](50) NULL" },
                    { "[Value]", "[nvarchar](200) NULL" },
                    { "[Value2]", "[nvarchar](200) NULL" },
                    { "[Description]", "[nvarchar](200) NULL" },
                    { "[Default]", "[bit] NULL" },
                    { "[GUID]", "[nvarchar](100) NULL" },
                    { "[PrivateStaffData]", "[bit] NULL" },
                    { "[Anonymised]", "[bit] NULL" },
                    { "[AnonymisedDate]", "[datetime] NULL" }
                };
            }
        }
    }
}
