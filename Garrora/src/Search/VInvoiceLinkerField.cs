/*
 * Declares constant descriptors, with label, bracketed type, table and column joined by pipes, for
 * filtering on the invoice linker.
 */
using Garrora.Data;
using Garrora.Data.X;

namespace Garrora.Search
{
  /// <summary>
  /// Filterable columns of the invoice linker: foreign ID, foreign table and invoice ID.
  /// </summary>
  public class VInvoiceLinkerField
  {
    /// <summary>
    /// Each descriptor's third part is this name, so changing it moves all three fields to another
    /// table.
    /// </summary>
    private const string VInvoiceLinkerTable = "VInvoiceLinker";

    [GarroraCanFilter(false, true)]
    public const string ForeignID = "ForeignID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VInvoiceLinkerTable + "|" + TSearchableFieldClass.foreignIDField;

    [GarroraCanFilter(false, true)]
    public const string ForeignTable = "ForeignTable" +
      "|(" + TSearchableFieldClass.stringType + ")" +
      "|" + VInvoiceLinkerTable + "|" + TSearchableFieldClass.foreignTableField;

    /// <summary>
    /// This is the only field here whose column is a literal rather than a shared constant.
    /// </summary>
    [GarroraCanFilter(false, true)]
    public const string InvoiceID = "InvoiceID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VInvoiceLinkerTable + "|" + "InvoiceID";
  }
}
