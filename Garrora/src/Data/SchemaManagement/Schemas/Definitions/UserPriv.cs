/*
 * Declares the user privilege table bound to TUserPriv: a user ID, a privilege name and a revoke
 * flag, with a constraint over user and name and IsUsedBySync overridden to true.
 */
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class UserPriv : TableSchemaBase
    {

        public override bool IsUsedBySync => true;

        public UserPriv() : base(typeof(TUserPriv))
        {
        }

        /// <summary>
        /// The constraint pairs [UserID] with [PrivName], leaving IsRevoke outside it.
        /// </summary>
        public override IndexInfo Constraint => new IndexInfo("C_USER_PRIV", "[UserID], [PrivName]", "",
            this.DatabaseTable, new List<string>() { "40027c10-273b-4282-99a5-cfb518002727" });

        public override string[,] Columns => new string[,]
                {
                    { "[UserID]", "[int] NULL" },
                    { "[PrivName]", "[nvarchar](100) NULL" },
                    { "[IsRevoke]", "[bit] NULL" },
                };
    }
}
