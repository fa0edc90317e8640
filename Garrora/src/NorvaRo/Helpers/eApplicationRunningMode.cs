namespace NorvaRo.Helpers
{
    /// <summary>
    /// The mode the certificate program and its setup run in: from the command line, from the
    /// execm.hash file (AppRunningModeHelper), or as chosen on the running mode screen.
    /// Standalone is the default.
    /// </summary>
    public enum eApplicationRunningMode
    {
        Standalone,
        Client,
        Server,
        Field,
        Internal,
        ProgramData,
        Setup_Client,
        Setup_Server,
        WindowsFieldDevice,
        RunFromCollector
    }
}
