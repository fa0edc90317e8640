namespace Core
{
    /// <summary>
    /// Why TSearch refused a criteria tree (Core.Exceptions.SearchCriteraException).
    /// </summary>
    public enum eSearchCriteriaExceptionType
    {
        Empty,
        Recursed,
        Reused
    }
}
