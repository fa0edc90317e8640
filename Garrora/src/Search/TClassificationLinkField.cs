/*
 * Builds the filter descriptor for the classification link's ClassificationID column as a
 * pipe-separated string: label, type in parentheses, table, column.
 */
using Garrora.Data;

namespace Garrora.Search
{
  public class TClassificationLinkField : TSearchableFieldClass
  {
    public const string classificationLinkTable = TClassificationLinkTableName;

    /// <summary>
    /// This constant has no GarroraCanFilter attribute.
    /// </summary>
    public const string ClassificationID = "ClassificationID" +
      "|(" + intType + ")" +
      "|" + classificationLinkTable + "|" + classificationIDField;
  }
}
