using Garrora.Data;
using Garrora.Data.X;
using Garrora.DataReceivers;

namespace Garrora.Search
{
  /// <summary>
  /// Filterable columns of the credit linker: foreign ID, foreign table and credit ID.
  /// </summary>
  public class VCreditLinkerField
  {
    private const string VCreditLinkerTable = XVCreditLinker.DatabaseTableName;

    [GarroraCanFilter(false, true)]
    public const string ForeignID = "ForeignID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VCreditLinkerTable + "|" + TVForeignIDField.ColumnName;

    [GarroraCanFilter(false, true)]
    public const string ForeignTable = "ForeignTable" +
      "|(" + TSearchableFieldClass.stringType + ")" +
      "|" + VCreditLinkerTable + "|" + TVForeignTableField.ColumnName;

    [GarroraCanFilter(false, true)]
    public const string CreditID = "CreditID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VCreditLinkerTable + "|" + TVCreditLinkerField.ColumnName;
  }
}
