namespace Core
{
    /// <summary>
    /// Why a record lock failed; carried by GarroraLockException.ErrorNumber.
    /// </summary>
    public enum eLockExceptionType
    {
        Normal,
        AlreadyLocked,
        Archived,
        CurrentlyLocked,
        DataChangedSinceLocked,
        DoesntExist,
        eConcurrency,
        eDeleted,
        Locked,
        NotFound,
        OutOfDate,
        RECORD_ALREADY_DELETED,
        RecordDeleted,
        RecordNotExists,
        TOK_NOT_CURRENT,
        Version
    }
}
