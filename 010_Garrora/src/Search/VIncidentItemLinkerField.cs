using Garrora.Data;
using Garrora.Data.X;
using Garrora.DataReceivers;

namespace Garrora.Search
{
  /// <summary>
  /// Filterable columns of the incident item linker: foreign ID, foreign table and incident item
  /// ID.
  /// </summary>
  public class VIncidentItemLinkerField
  {
    private const string VIncidentItemLinkerTable = XVIncidentItemLinker.DatabaseTableName;

    [GarroraCanFilter(false, true)]
    public const string ForeignID = "ForeignID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VIncidentItemLinkerTable + "|" + TVForeignIDField.ColumnName;

    [GarroraCanFilter(false, true)]
    public const string ForeignTable = "ForeignTable" +
      "|(" + TSearchableFieldClass.stringType + ")" +
      "|" + VIncidentItemLinkerTable + "|" + TVForeignTableField.ColumnName;

    [GarroraCanFilter(false, true)]
    public const string IncidentItemID = "IncidentItemID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VIncidentItemLinkerTable + "|" + TVIncidentItemLinkerField.ColumnName;
  }
}
