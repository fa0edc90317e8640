namespace Garrora.Data
{
    /// <summary>
    /// The free/busy state a diary entry shows. Stored by name.
    /// </summary>
    public enum eDiaryStatusType
    {
        Free,
        Tentative,
        Busy,
        OutOfOffice
    }
}
