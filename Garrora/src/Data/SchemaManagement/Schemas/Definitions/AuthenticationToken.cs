/*
 * Describes a three-column table for TAuthenticationToken. It overrides ApplicationTypes with a
 * list that has no entries and is built anew on each read.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class AuthenticationToken : TableSchemaBase
    {
        public override List<eDatabaseTypeRequired> ApplicationTypes => new List<eDatabaseTypeRequired>()
        {
        };

        public AuthenticationToken() : base(typeof(TAuthenticationToken))
        {
        }

        /// <summary>
        /// Token and Application take at most 250 characters each.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[UserID]", "[int] NULL" },
                { "[Token]", "[nvarchar](250) NULL" },
                { "[Application]", "[nvarchar](250) NULL" },
        };
    }
}
