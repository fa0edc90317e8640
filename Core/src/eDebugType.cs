namespace Core
{
    /// <summary>
    /// The level of a debug message. A message is written when its level is at or above the
    /// configured level, so the members run from the most talkative to the most severe.
    /// </summary>
    public enum eDebugType
    {
        Everything,
        DebugLevel0,
        Full,
        Super,
        Sql,
        Information,
        Standard,
        Light,
        DeveloperSimon3,
        DebugLevel8,
        DebugLevel9,
        DebugLevel10,
        Bspoke,
        Error,
        Critical
    }
}
