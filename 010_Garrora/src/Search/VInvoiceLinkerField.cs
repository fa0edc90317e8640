using Garrora.Data;
using Garrora.Data.X;
using Garrora.DataReceivers;

namespace Garrora.Search
{
  /// <summary>
  /// Filterable columns of the invoice linker: foreign ID, foreign table and invoice ID.
  /// </summary>
  public class VInvoiceLinkerField
  {
    private const string VInvoiceLinkerTable = XVInvoiceLinker.DatabaseTableName;

    [GarroraCanFilter(false, true)]
    public const string ForeignID = "ForeignID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VInvoiceLinkerTable + "|" + TVForeignIDField.ColumnName;

    [GarroraCanFilter(false, true)]
    public const string ForeignTable = "ForeignTable" +
      "|(" + TSearchableFieldClass.stringType + ")" +
      "|" + VInvoiceLinkerTable + "|" + TVForeignTableField.ColumnName;

    [GarroraCanFilter(false, true)]
    public const string InvoiceID = "InvoiceID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VInvoiceLinkerTable + "|" + TVInvoiceLinkerField.ColumnName;
  }
}
