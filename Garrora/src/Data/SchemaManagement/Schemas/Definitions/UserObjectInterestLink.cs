/*
 * Declares the user object interest link table bound to TUserObjectInterestLink. It links an owner
 * row to up to two foreign rows by ID and table name, with a constraint across all six link
 * columns and its own SQL Server base index.
 */
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class UserObjectInterestLink : TableSchemaBase
    {

        public UserObjectInterestLink() : base(typeof(TUserObjectInterestLink))
        {

        }

        /// <summary>
        /// The constraint spans OwnerID, OwnerTable and both ForeignID/ForeignTable pairs, leaving
        /// out only Remind and AllowEdits.
        /// </summary>
        public override IndexInfo Constraint => new IndexInfo("C_USER_OBJECT_INTEREST_LINK", "[OwnerID], [OwnerTable], [ForeignID], [ForeignTable], [ForeignID2], [ForeignTable2]", "",
            this.DatabaseTable, new List<string>() { "525dd759-ec2d-4e3c-9209-f5c946f87334" });

        /// <summary>
        /// Unlike the other BASE_Index definitions shown, this one fills the third IndexInfo
        /// argument with OwnerID, ForeignID and ForeignTable; a null StrippedTableName is passed on
        /// as an empty string.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("BASE_Index", "OwnerTable, Archived, Deleted, __Draft, Queued","OwnerID, ForeignID, ForeignTable", StrippedTableName ?? "", new List<string>() { "7e0ebbb6-f87f-4374-94ea-99506b925fff" })
            };
        }

        public override string[,] Columns => new string[,]
                {
					{ "[OwnerID]","[int] NULL"},
					{ "[OwnerTable]","[nvarchar](50) NULL"},
					{ "[ForeignID]","[int] NULL"},
					{ "[ForeignTable]","[nvarchar](50) NULL"},
					{ "[ForeignID2]","[int] NULL"},
					{ "[ForeignTable2]","[nvarchar](50) NULL"},
					{ "[Remind]","[bit] NULL"},
					{ "[AllowEdits]","[bit] NULL"}
                };

    }
}
