namespace Core
{
    /// <summary>
    /// The database engine a connection uses. None means no engine is chosen yet.
    /// </summary>
    public enum eDatabaseType
    {
        None,
        SQLServer,
        Access
    }
}
