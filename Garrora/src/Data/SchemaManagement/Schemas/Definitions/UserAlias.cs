/*
 * Declares the table bound to TUserAlias, holding ParentUserID and ChildUserID with a named
 * constraint over that pair.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class UserAlias : TableSchemaBase
    {
        public UserAlias()
            : base(typeof(TUserAlias))
        {
        }

        public override Sql.IndexInfo Constraint
        {
            get
            {
                // The constraint lists ParentUserID then ChildUserID, matching their order in
                // Columns.
                return new Sql.IndexInfo("C_USERALIAS", "[ParentUserID], [ChildUserID]", "", DatabaseTable, new List<string> {"fcb1b53d-72b6-43e3-8ee2-188b7b200d3a"});
            }
        }


        public override string[,] Columns
        {
            get
            {
                return new string[,] {
                    { "[ParentUserID]",  "[int] NULL" },
                    { "[ChildUserID]",  "[int] NULL" }
                };
            }
        }
    }
}
