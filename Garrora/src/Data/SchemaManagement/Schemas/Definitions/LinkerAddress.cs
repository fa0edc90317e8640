/*
 * Defines the schema for TLinkerAddress, whose rows tie an AddressGrouping to a
 * ForeignTable/ForeignID pair with a Reason.
 */
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class LinkerAddress : Schemas.TableSchemaBase
    {
        public LinkerAddress()
            : base(typeof(TLinkerAddress))
        {
        }

        /// <summary>
        /// The constraint names all four columns, but not in the order of Columns: ForeignID comes
        /// before ForeignTable here. A fresh IndexInfo is built on every read.
        /// </summary>
        public override IndexInfo Constraint { get { return new IndexInfo("C_LINKERADDRESS", "[AddressGrouping], [ForeignID], [ForeignTable], [Reason]", "", DatabaseTable, new List<string>() { "8806cdd1-9b8e-4631-a73d-c1ac2273ac01" }); } }

        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                    { "[AddressGrouping]", "[int] NULL" },
                    { "[ForeignID]", "[int] NULL" },
                    { "[ForeignTable]", "[nvarchar](50) NULL" },
                    { "[Reason]", "[nvarchar](200) NULL" },
                };
            }
        }
    }
}
