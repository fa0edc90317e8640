/*
 * Declares constant descriptors of the form "Label|(type)|table|column" for filtering on the
 * incident item linker, and the two foreign columns take their column names from shared constants.
 */
using Garrora.Data;
using Garrora.Data.X;

namespace Garrora.Search
{
  /// <summary>
  /// Filterable columns of the incident item linker: foreign ID, foreign table and incident item
  /// ID.
  /// </summary>
  public class VIncidentItemLinkerField
  {
    /// <summary>
    /// All three descriptors below embed this name as their table part.
    /// </summary>
    private const string VIncidentItemLinkerTable = "VIncidentItemLinker";

    [GarroraCanFilter(false, true)]
    public const string ForeignID = "ForeignID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VIncidentItemLinkerTable + "|" + TSearchableFieldClass.foreignIDField;

    [GarroraCanFilter(false, true)]
    public const string ForeignTable = "ForeignTable" +
      "|(" + TSearchableFieldClass.stringType + ")" +
      "|" + VIncidentItemLinkerTable + "|" + TSearchableFieldClass.foreignTableField;

    /// <summary>
    /// Label and column are both the literal "IncidentItemID".
    /// </summary>
    [GarroraCanFilter(false, true)]
    public const string IncidentItemID = "IncidentItemID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VIncidentItemLinkerTable + "|" + "IncidentItemID";
  }
}
