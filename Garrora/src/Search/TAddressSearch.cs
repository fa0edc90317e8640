/*
 * Describes the Address table's searchable columns as pipe-delimited constant strings, and gives
 * the Address search its primary table and row type. Each constant joins a display label, a type
 * tag in parentheses, the table name and the column name, so one string carries both the field's
 * label and its column. The search adds no joins of its own, because its GetJoins only walks
 * nested criteria groups.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class TAddressField : TSearchableFieldClass
    {
        /// <summary>
        /// Same text as the table segment that the constants below spell out literally.
        /// TPurchaseCreditSearch uses it as a join table name and in its archived-data list.
        /// </summary>
        public const string addressTable = "Address";
        [GarroraCanFilter]
        public const string ID = "ID" + "|(int)|" + "Address" + "|" + "ID";

        [GarroraCanFilter]
        public const string Grouping = "Grouping" + "|(int)|" + "Address" + "|" + "Grouping";

        [GarroraCanFilter]
        public const string ForeignID = "Foreign ID" + "|(int)|" + "Address" + "|" + "ForeignID";

        [GarroraCanFilter]
        public const string ForeignTable = "Foreign Table" + "|(string)|" + "Address" + "|" + "ForeignTable";

        [GarroraCanFilter]
        public const string CurrentVersion = "Current Version" + "|(bool)|" + "Address" + "|" + "CurrentVersion";

        [GarroraCanFilter]
        public const string Description = "Description" + "|(string)|" + "Address" + "|" + "Description";

        [GarroraCanFilter]
        public const string Line1 = "Line 1" + "|(string)|" + "Address" + "|" + "Line1";

        [GarroraCanFilter]
        public const string Line2 = "Line 2" + "|(string)|" + "Address" + "|" + "Line2";

        [GarroraCanFilter]
        public const string Line3 = "Line 3" + "|(string)|" + "Address" + "|" + "Line3";

        [GarroraCanFilter]
        public const string Town = "Town" + "|(string)|" + "Address" + "|" + "Town";

        [GarroraCanFilter]
        public const string County = "County" + "|(string)|" + "Address" + "|" + "County";

        [GarroraCanFilter]
        public const string Postcode = "Postcode" + "|(string)|" + "Address" + "|" + "Postcode";

        [GarroraCanFilter]
        public const string MainAddress = "Main Address" + "|(bool)|" + "Address" + "|" + "MainAddress";
        /// <summary>
        /// Draft has no GarroraCanFilter attribute, unlike the other fields here. The column name
        /// "__Draft" is written literally rather than taken from TAddress.
        /// </summary>
        public const string Draft = "__Draft" + "|(bool)|" + "Address" + "|" + "__Draft";
    }

    public class TAddressSearch : TSearch
    {


        /// <summary>
        /// Returns a new empty list on each call, so no table is named as showing archived data for
        /// this search.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override string GetPrimaryTableName()
        {
            return TAddress.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TAddress);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Recurses depth-first through groups, but a leaf criteria item matches no branch, so this
        /// method never adds a join or ON clause for any criteria.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem subItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(subItem, joinTables, joinOnClauses);
                }
            }
        }
    }
}
