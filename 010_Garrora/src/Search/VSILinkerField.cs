using Garrora.Data;
using Garrora.Data.X;
using Garrora.DataReceivers;

namespace Garrora.Search
{
  /// <summary>
  /// Filterable columns of the service incident linker, including SIID.
  /// </summary>
  public class VSILinkerField
  {
    private const string VSILinkerTable = XVSILinker.DatabaseTableName;

    [GarroraCanFilter(false, true)]
    public const string ForeignID = "ForeignID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VSILinkerTable + "|" + TVForeignIDField.ColumnName;

    [GarroraCanFilter(false, true)]
    public const string ForeignTable = "ForeignTable" +
      "|(" + TSearchableFieldClass.stringType + ")" +
      "|" + VSILinkerTable + "|" + TVForeignTableField.ColumnName;

    [GarroraCanFilter(false, true)]
    public const string SIID = "SIID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VSILinkerTable + "|" + TVSILinkerField.ColumnName;
  }
}
