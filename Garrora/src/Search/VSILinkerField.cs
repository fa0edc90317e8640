/*
 * Defines filter descriptors for the VSILinker table: the foreign row's ID and table name, plus
 * SIID. Each is a pipe-separated label|(type)|table|column string marked GarroraCanFilter(false,
 * true), and the table name is a private literal.
 */
using Garrora.Data;
using Garrora.Data.X;

namespace Garrora.Search
{
  public class VSILinkerField
  {
    private const string VSILinkerTable = "VSILinker";

    [GarroraCanFilter(false, true)]
    public const string ForeignID = "ForeignID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VSILinkerTable + "|" + TSearchableFieldClass.foreignIDField;

    [GarroraCanFilter(false, true)]
    public const string ForeignTable = "ForeignTable" +
      "|(" + TSearchableFieldClass.stringType + ")" +
      "|" + VSILinkerTable + "|" + TSearchableFieldClass.foreignTableField;

    [GarroraCanFilter(false, true)]
    public const string SIID = "SIID" +
      "|(" + TSearchableFieldClass.intType + ")" +
      "|" + VSILinkerTable + "|" + "SIID";
  }
}
