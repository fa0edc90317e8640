using Garrora.Data;

namespace Garrora.Search
{
  /// <summary>
  /// Filterable columns of the action list. Each is marked with GarroraCanFilter(false, true).
  /// </summary>
  public class TActionListField : TSearchableFieldClass
  {
    public const string actionListTable = TActionListTableName;

    [GarroraCanFilter(false, true)]
    public const string ID = "ID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + actionListTable + "|" + TSearchableFieldClass.idField;

    [GarroraCanFilter(false, true)]
    public const string ForeignID = "ForeignID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + actionListTable + "|" + TSearchableFieldClass.foreignIDField;

    /// <summary>
    /// ForeignTable is declared as stringType here. The linker field classes declare it as stringType.
    /// </summary>
    [GarroraCanFilter(false, true)]
    public const string ForeignTable = "ForeignTable" +
      "|(" + TSearchableFieldClass.stringType + ")" +
      "|" + actionListTable + "|" + TSearchableFieldClass.foreignTableField;
  }
}
