using Garrora.Data;
using Garrora.Data.X;

namespace Garrora.Search
{
  /// <summary>
  /// Linker columns used to filter by foreign row or by contract item. Each field is marked with
  /// GarroraCanFilter(false, true).
  /// </summary>
  public class VContractVisitLinkerField
  {
    private const string VContractVisitLinkerTable = "VContractVisitLinker";

    [GarroraCanFilter(false, true)]
    public const string ForeignID = "ForeignID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VContractVisitLinkerTable + "|" + TSearchableFieldClass.foreignIDField;

    [GarroraCanFilter(false, true)]
    public const string ForeignTable = "ForeignTable" +
      "|(" + TSearchableFieldClass.stringType + ")" +
      "|" + VContractVisitLinkerTable + "|" + TSearchableFieldClass.foreignTableField;

    /// <summary>
    /// The constant is named VisitID, but its label is "ContractItemID".
    /// </summary>
    [GarroraCanFilter(false, true)]
    public const string VisitID = "ContractItemID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VContractVisitLinkerTable + "|" + "ContractItemID";
  }
}
