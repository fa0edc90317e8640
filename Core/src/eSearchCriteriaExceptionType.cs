namespace Core
{
    /// <summary>
    /// Why a search criteria was refused; carried by Exceptions.SearchCriteraException.
    /// </summary>
    public enum eSearchCriteriaExceptionType
    {
        Empty,
        Recursed,
        Reused
    }
}
