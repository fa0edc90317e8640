/*
 * Declares the per-user settings table bound to TUserSetting. It reports true for IsUsedBySync,
 * constrains UserID, Section and Key, and defines its own SQL Server base index.
 */
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class UserSetting : TableSchemaBase
    {

        /// <summary>
        /// A constant true for every instance, as in UserPriv and Vehicle.
        /// </summary>
        public override bool IsUsedBySync => true;

        public UserSetting() : base(typeof(TUserSetting))
        {
        }

        /// <summary>
        /// Value is the only column outside the constraint.
        /// </summary>
        public override IndexInfo Constraint => new IndexInfo("C_USER_SETTING", "[UserID], [Section], [Key]", "",
            this.DatabaseTable, new List<string>() { "b31b6a2f-8ce4-4f4c-9fdf-1aa9c81c3ca5" });

        /// <summary>
        /// The base method is not called, so BASE_Index alone is returned, ordered Section, Key,
        /// UserID and then Archived, Deleted, __Draft and Queued.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("BASE_Index", "Section, Key, UserID, Archived, Deleted, __Draft, Queued","", StrippedTableName ?? "", new List<string>() { "fc244991-fc78-4d4d-bc8a-08bdffb185c6" })
            };
        }

        public override string[,] Columns => new string[,]
                {
                    { "[UserID]", "[int] NULL" },
                    { "[Section]", "[nvarchar](500) NULL" },
                    { "[Key]", "[nvarchar](500) NULL" },
                    { "[Value]", "[nvarchar](500) NULL" },
                };
    }
}
