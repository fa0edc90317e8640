namespace Core
{
    /// <summary>
    /// The isolation level a data read asks for.
    /// </summary>
    public enum eTransactionIsolationLevel
    {
        None,
        Unspecified,
        ReadUncommitted,
        ReadCommitted
    }
}
