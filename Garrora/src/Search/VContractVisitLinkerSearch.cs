/*
 * Configures the base search for the contract visit linker table named by XVContractVisitLinker.
 * It answers true to IncludeDAD and IncludeQueued, gives no T or V base type, and lists Address as
 * a table showing archived data.
 */
using Garrora.Data.X;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
  public class VContractVisitLinkerSearch : TSearch
  {
    protected override bool IncludeDAD()
    {
      return true;
    }

    protected override bool IncludeQueued()
    {
      return true;
    }

    protected override Type GetTBaseType_For_GetList()
    {
      return null;
    }

    protected override string GetPrimaryTableName()
    {
      return XVContractVisitLinker.DatabaseTableName;
    }

    protected override Type GetVBaseType_For_GetList()
    {
      return null;
    }

    protected override List<string> TablesShowingArchivedData()
    {
      return new List<string>() { "Address" };
    }

    /// <summary>
    /// This body is empty, so no criterion adds a join or an ON clause.
    /// </summary>
    protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
    {
    }
  }
}
