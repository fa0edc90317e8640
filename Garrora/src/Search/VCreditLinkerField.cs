/*
 * Declares constant descriptors that join a label, a bracketed type, a table and a column with
 * pipes, so a search can filter on the credit linker's columns.
 */
using Garrora.Data;
using Garrora.Data.X;

namespace Garrora.Search
{
  /// <summary>
  /// Filterable columns of the credit linker: foreign ID, foreign table and credit ID.
  /// </summary>
  public class VCreditLinkerField
  {
    /// <summary>
    /// Every field here takes its table part from this name.
    /// </summary>
    private const string VCreditLinkerTable = "VCreditLinker";

    [GarroraCanFilter(false, true)]
    public const string ForeignID = "ForeignID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VCreditLinkerTable + "|" + TSearchableFieldClass.foreignIDField;

    [GarroraCanFilter(false, true)]
    public const string ForeignTable = "ForeignTable" +
      "|(" + TSearchableFieldClass.stringType + ")" +
      "|" + VCreditLinkerTable + "|" + TSearchableFieldClass.foreignTableField;

    /// <summary>
    /// The column part is the literal "CreditID", not a shared constant.
    /// </summary>
    [GarroraCanFilter(false, true)]
    public const string CreditID = "CreditID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VCreditLinkerTable + "|" + "CreditID";
  }
}
