/*
 * Configures the base search for action lists by supplying TActionList's table name and type, no V
 * base type and an empty list of archived-data tables. Its GetJoins visits every criterion in the
 * tree, but no criterion adds a join.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
  public class TActionListSearch : TSearch
  {
    protected override List<string> TablesShowingArchivedData()
    {
      return new List<string>();
    }

    protected override string GetPrimaryTableName()
    {
      return TActionList.DatabaseTableName;
    }

    protected override Type GetTBaseType_For_GetList()
    {
      return typeof(TActionList);
    }

    protected override Type GetVBaseType_For_GetList()
    {
      return null;
    }

    /// <summary>
    /// Groups recurse into their children, so criteria nested at any depth are visited. A leaf
    /// criterion is cast and then left unused, so it contributes no join or ON clause.
    /// </summary>
    protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
    {
      if (item is TSearchCriteriaGroup)
      {
        TSearchCriteriaGroup tempItem = (TSearchCriteriaGroup)item;

        foreach (TSearchItem childItem in tempItem.Items)
        {
          GetJoins(childItem, joinTables, joinOnClauses);
        }
      }
      else if (item is TSearchCriteriaItem)
      {
        TSearchCriteriaItem tempItem = (TSearchCriteriaItem)item;
      }
    }
  }
}
