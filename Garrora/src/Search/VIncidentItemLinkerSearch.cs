/*
 * Configures the base search for the incident item linker table named by XVIncidentItemLinker.
 * Both IncludeDAD and IncludeQueued return true, neither base type is given, and Address is the
 * one table listed as showing archived data.
 */
using Garrora.Data;
using Garrora.Data.X;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
  public class VIncidentItemLinkerSearch : TSearch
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
      return XVIncidentItemLinker.DatabaseTableName;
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
    /// The body is empty: criteria add neither joins nor ON clauses.
    /// </summary>
    protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
    {
    }
  }
}
