using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    /// <summary>
    /// Every field reads from the Address table itself under its plain name, with no alias prefix.
    /// </summary>
    public class TAddressField : TSearchableFieldClass
    {
        public const string addressTable = TAddress.DatabaseTableName;
        [GarroraCanFilter]
        public const string ID = TAddress.IDFriendlyName + "|(int)|" + TAddress.DatabaseTableName + "|" + TAddress.IDField;

        [GarroraCanFilter]
        public const string Grouping = TAddress.GroupingFriendlyName + "|(int)|" + TAddress.DatabaseTableName + "|" + TAddress.GroupingField;

        [GarroraCanFilter]
        public const string ForeignID = TAddress.ForeignIDFriendlyName + "|(int)|" + TAddress.DatabaseTableName + "|" + TAddress.ForeignIDField;

        [GarroraCanFilter]
        public const string ForeignTable = TAddress.ForeignTableFriendlyName + "|(string)|" + TAddress.DatabaseTableName + "|" + TAddress.ForeignTableField;

        [GarroraCanFilter]
        public const string CurrentVersion = TAddress.CurrentVersionFriendlyName + "|(bool)|" + TAddress.DatabaseTableName + "|" + TAddress.CurrentVersionField;

        [GarroraCanFilter]
        public const string Description = TAddress.DescriptionFriendlyName + "|(string)|" + TAddress.DatabaseTableName + "|" + TAddress.DescriptionField;

        [GarroraCanFilter]
        public const string Line1 = TAddress.Line1FriendlyName + "|(string)|" + TAddress.DatabaseTableName + "|" + TAddress.Line1Field;

        [GarroraCanFilter]
        public const string Line2 = TAddress.Line2FriendlyName + "|(string)|" + TAddress.DatabaseTableName + "|" + TAddress.Line2Field;

        [GarroraCanFilter]
        public const string Line3 = TAddress.Line3FriendlyName + "|(string)|" + TAddress.DatabaseTableName + "|" + TAddress.Line3Field;

        [GarroraCanFilter]
        public const string Town = TAddress.TownFriendlyName + "|(string)|" + TAddress.DatabaseTableName + "|" + TAddress.TownField;

        [GarroraCanFilter]
        public const string County = TAddress.CountyFriendlyName + "|(string)|" + TAddress.DatabaseTableName + "|" + TAddress.CountyField;

        [GarroraCanFilter]
        public const string Postcode = TAddress.PostcodeFriendlyName + "|(string)|" + TAddress.DatabaseTableName + "|" + TAddress.PostcodeField;

        [GarroraCanFilter]
        public const string MainAddress = TAddress.MainAddressFriendlyName + "|(bool)|" + TAddress.DatabaseTableName + "|" + TAddress.MainAddressField;
        /// <summary>
        /// Draft has no GarroraCanFilter attribute, unlike the other fields here. The column name
        /// "__Draft" is written literally rather than taken from TAddress.
        /// </summary>
        public const string Draft = "__Draft" + "|(bool)|" + TAddress.DatabaseTableName + "|" + "__Draft";
    }

    /// <summary>
    /// Searches addresses on their own columns only.
    /// </summary>
    public class TAddressSearch : TSearch
    {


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
        /// Recursion through groups only. No criterion here adds a join.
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
