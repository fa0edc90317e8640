/*
 * Holds both the filter descriptors for verified templates and the search that runs them. The
 * descriptors use the literal table name VerifiedTemplate, while the search takes its primary
 * table from TVerifiedTemplate.DatabaseTableName. GetJoins only recurses through groups, so no
 * criterion adds a join.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
  public class TVerifiedTemplateField : TSearchableFieldClass
  {
    public const string templateTable = "VerifiedTemplate";

    [GarroraCanFilter]
    public const string ID = "ID" +
      "|(" + intType + ")" +
      "|" + templateTable + "|" + idField;

    [GarroraCanFilter]
    public const string SchemaGUID = "SchemaGUID" +
      "|(" + intType + ")" +
      "|" + templateTable + "|" + schemaGUIDField;
  }

  public class TVerifiedTemplateSearch : TSearch
  {
    /// <summary>
    /// Nested groups are walked to any depth. Leaf criteria are cast but contribute nothing, so
    /// both lists come back unchanged.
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

    protected override string GetPrimaryTableName()
    {
      return TVerifiedTemplate.DatabaseTableName;
    }

    protected override Type GetTBaseType_For_GetList()
    {
      return typeof(TVerifiedTemplate);
    }

    protected override Type GetVBaseType_For_GetList()
    {
      return null;
    }

    /// <summary>
    /// Returns an empty list, which names no tables whose archived data is shown.
    /// </summary>
    protected override List<string> TablesShowingArchivedData()
    {
      return new List<string>() { };
    }
  }
}
