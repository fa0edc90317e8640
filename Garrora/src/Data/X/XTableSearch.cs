using System;
using System.Collections.Generic;
using Garrora.Search;

namespace Garrora.Data.X
{
    /// <summary>
    /// Search over an X class's own table, for the X classes that name no search of their own. Its
    /// criteria name that table's columns, so it adds no join.
    /// </summary>
    public class XTableSearch : TSearch
    {
        private readonly string _tableName;
        private readonly Type _tbaseType;

        public XTableSearch(string tableName, Type tbaseType)
        {
            _tableName = tableName;
            _tbaseType = tbaseType;
        }

        protected override string GetPrimaryTableName()
        {
            return _tableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return _tbaseType;
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
        }
    }
}
