/*
 * Defines the classification table's schema. The base is given TClassification, IsUsedBySync
 * reports true, and Constraint supplies one IndexInfo over Description and ParentID. Columns lists
 * the type, format, flag, colour and ordering fields of each classification.
 */
using static Garrora.Data.Sql;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Classification : TableSchemaBase
    {
        /// <summary>
        /// Returns true unconditionally, so this table is included wherever the sync flag is
        /// checked.
        /// </summary>
        public override bool IsUsedBySync { get { return true; } }
        public Classification() : base(typeof(TClassification)) { }


        /// <summary>
        /// A new IndexInfo is built on each read. Its bracketed column list is in the order
        /// Description, then ParentID.
        /// </summary>
        public override IndexInfo Constraint
        {
            get
            {
                return new IndexInfo("C_CLASSIFICATION", "[Description],[ParentID]", "", DatabaseTable, new List<string> { "097b5467-ead3-466d-90da-a3404aaf15bc" });
            }
        }

        public override string[,] Columns
        {
            get
            {
                // Order is bracketed because ORDER is a reserved word in SQL. ParentID is the int
                // that the constraint pairs with Description. DefaultValue uses the legacy text
                // type, not nvarchar.
                return new string[,]
                {
                    { "[ParentID]", "[int] NULL" },
                    { "[Description]", "[nvarchar](200) NULL" },
                    { "[ClassificationType]", "[nvarchar](20) NULL" },
                    { "[FreeType]", "[nvarchar](20) NULL" },
                    { "[FreeNumericFormat]", "[nvarchar](20) NULL" },
                    { "[AllowUserValues]", "[bit] NULL" },
                    { "[Internal]", "[bit] NULL" },
                    { "[ParentClassifications]", "[nvarchar](100) NULL" },
                    { "[ReadOnly]", "[bit] NULL" },
                    { "[DefaultValue]", "[text] NULL" },
                    { "[Colour]", "[int] NULL" },
                    { "[RemoteHideForCustomer]", "[bit] NULL" },
                    { "[RemoteHideForEngineer]", "[bit] NULL" },
                    { "[Order]", "[int] NULL" },
                    { "[InternalIdentifier]", "[nvarchar](200) NULL" }
                };
            }
        }
    }
}
