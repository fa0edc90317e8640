using Garrora.Data;


namespace Garrora
{
  /// <summary>
  /// Stores basic information about a table
  /// </summary>
  public class DataInfo
  {
    #region Instance data

    private string _tableName;

    /// <summary>
    /// Actual table name
    /// </summary>
    public string TableName
    {
      get { return _tableName; }
      set { _tableName = value; }
    }

    /// <summary>
    /// Record count of total records
    /// </summary>
    public int RecordCount
    {
      get 
      {
        // Any failure, such as a missing table, gives 0, so 0 does not prove the table is empty.
        try { return (int)Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from {0}", _tableName)); }
        catch { return 0; }
      }
    }

    /// <summary>
    /// Records flagged as not deleted
    /// </summary>
    public int ActiveRecords
    {
      get 
      {
        // The {!dad} token is expanded by Sql.Format into the not-deleted filter; "where 1=1" lets
        // that filter be appended as a clause.
        try { return (int)Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from {0} where 1=1 {!dad} ", _tableName)); }
        catch { return 0; }
      }
    }

    #endregion

    #region Constructors
    /// <summary>
    /// Create an object containing information about tableName
    /// </summary>
    /// <param name="tableName"></param>
    public DataInfo(string tableName)
    {
      _tableName = tableName;
    }

    #endregion
  }
}
