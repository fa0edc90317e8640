/*
 * Declares the user table bound to TUser. IsUsedBySync always returns true, Constraint names a key
 * on UserName, and Columns lists name and SQL type pairs. Each get builds a new IndexInfo or
 * array, so nothing is shared between calls.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class User : TableSchemaBase
    {
        /// <summary>
        /// Overrides the base flag with a constant true, so this schema reports itself as used by
        /// sync on every call.
        /// </summary>
        public override bool IsUsedBySync
        {
            get
            {
                return true;
            }
        }

        public User()
            : base(typeof(TUser))
        {
        }

        public override Sql.IndexInfo Constraint
        {
            get
            {
                // The constraint covers the single UserName column, an nvarchar(100) declared in
                // Columns.
                return new Sql.IndexInfo("C_USER", "[UserName]", "", DatabaseTable, new List<string> {"60b5d85e-4bfc-45c7-abb6-20a6df9b77ab"});
            }
        }


        public override string[,] Columns
        {
            get
            {
                // Anonymised and AnonymisedDate match the bit and datetime pair on the staff
                // record table. ChangePasswordAtNextLogin and PasswordLastModifiedDate are a plain
                // bit and datetime.
                return new string[,] { 
                { "[UserName]", "[nvarchar](100) NULL"}, 
                { "[Password]", "[nvarchar](100) NULL"}, 
                { "[Description]", "[nvarchar](100) NULL"}, 
                { "[GroupID]", "[int] NULL"}, 
                { "[IsDisabled]", "[bit] NULL"}, 
                { "[AccountSuspensionReason]", "[nvarchar](200) NULL"}, 
                { "[ForeignID]", "[int] NULL "},
                { "[ForeignTable]", "[nvarchar](100) NULL "},
                { "[LastLoginDate]", "[datetime] NULL"},
                { "[DateModifiedManually]", "[datetime] NULL"},
                { "[DeviceToken]", "[nvarchar](255) NULL "},
                { "[DeviceType]", "[nvarchar](100) NULL "},
                { "[RemoteFlavour]", "[nvarchar](30) NULL "},
                { "[ActiveRemoteSession]", "[nvarchar](100) NULL "},
                { "[ChangePasswordAtNextLogin]", "[bit] NULL" },
                { "[Anonymised]", "[bit] NULL" },
                { "[AnonymisedDate]", "[datetime] NULL" },
                { "[PasswordLastModifiedDate]", "[datetime] NULL" }};
            }
        }
    }
}
