/*
 * Configures the base search for classification links by supplying TClassificationLink's table
 * name and type, no V base type and an empty list of archived-data tables. The criteria tree is
 * walked, but no criterion adds a join.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
  public class TClassificationLinkSearch : TSearch
  {
    protected override List<string> TablesShowingArchivedData()
    {
      return new List<string>();
    }

    protected override string GetPrimaryTableName()
    {
      return TClassificationLink.DatabaseTableName;
    }

    protected override Type GetTBaseType_For_GetList()
    {
      return typeof(TClassificationLink);
    }

    protected override Type GetVBaseType_For_GetList()
    {
      return null;
    }

    /// <summary>
    /// Recursion covers nested groups of any depth. Leaf criteria are cast but add nothing, so
    /// joinTables and joinOnClauses come back unchanged.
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
