/*
 * Searches the StaffFurlough table and returns its rows as TStaffFurlough objects. It gives the
 * TSearch base the table name and entity type, and the base's _GetList uses them. GetJoins only
 * walks nested criteria groups and adds no join for any criteria item, so every filter has to name
 * a column of the primary table.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    public class TStaffFurloughSearch : TSearch
    {
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override string GetPrimaryTableName()
        {
            return TStaffFurlough.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TStaffFurlough);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        public List<TStaffFurlough> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<TStaffFurlough> staffFurloughList = new List<TStaffFurlough>();

            List<TBase> baseList = _GetList(searchCriteriaGroup);

            // _GetList hands back TBase items, and each one is cast to TStaffFurlough here, so an
            // item of any other type would throw InvalidCastException.
            foreach (TSuperBase baseItem in baseList)
            {
                staffFurloughList.Add((TStaffFurlough)baseItem);
            }

            return staffFurloughList;
        }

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
