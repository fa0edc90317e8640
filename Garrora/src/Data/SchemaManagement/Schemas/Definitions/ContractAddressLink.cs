/*
 * Defines the link table between a contract and an address grouping. It has just those two int
 * columns and a constraint naming both.
 */
using static Garrora.Data.Sql;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ContractAddressLink : TableSchemaBase
    {

        public ContractAddressLink() : base(typeof(TContractAddressLink)) { }

        public override IndexInfo Constraint
        {
            get
            {
                // The constraint lists ContractID, then AddressGrouping, the same order as in
                // Columns.
                return new IndexInfo("C_ContractAddressLink", "[ContractID], [AddressGrouping]", "", DatabaseTable, new List<string> { "62fed11d-e7c2-4b58-a916-0f3a9583adc0" });
            }
        }

        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                    { "[ContractID]", "[int] NULL" },
                    { "[AddressGrouping]", "[int] NULL" }
                };
            }
        }
    }
}
