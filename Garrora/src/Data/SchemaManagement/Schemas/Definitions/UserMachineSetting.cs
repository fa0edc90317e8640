/*
 * Declares the per-user, per-machine settings table bound to TUserMachineSetting. It has five
 * nullable columns, a constraint over UserID, Machine, Section and Key, and its own SQL Server
 * base index in place of the inherited one.
 */
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class UserMachineSetting : TableSchemaBase
    {

        public UserMachineSetting() : base(typeof(TUserMachineSetting))
        {

        }

        /// <summary>
        /// Every column except Value is covered. At full width the key is 4 bytes for the int plus
        /// 3 × 200 bytes for the nvarchar(100) columns, 604 bytes in all.
        /// </summary>
        public override IndexInfo Constraint => new IndexInfo("C_USER_MACHINE_SETTING", "[UserID], [Machine], [Section], [Key]", "",
            this.DatabaseTable, new List<string>() { "5124e8b8-44a5-4cbb-a2d2-d3ec9e29e087" });

        /// <summary>
        /// The base method is not called, so BASE_Index is the only base index; a null
        /// StrippedTableName is passed as an empty string. The index leads with Section and Key and
        /// also names Archived, Deleted, __Draft and Queued, which are not among the columns
        /// declared here.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("BASE_Index", "Section, Key, UserID, Machine, Archived, Deleted, __Draft, Queued", "", StrippedTableName ?? "", new List<string>() { "534d8bab-e1e2-41e6-a428-77e30a692570" })
            };
        }

        public override string[,] Columns => new string[,]
                {
                    { "[UserID]", "[int] NULL" },
                    { "[Machine]", "[nvarchar](100) NULL" },
                    { "[Section]", "[nvarchar](100) NULL" },
                    { "[Key]", "[nvarchar](100) NULL" },
                    { "[Value]", "[nvarchar](100) NULL" },
                };
    }
}
