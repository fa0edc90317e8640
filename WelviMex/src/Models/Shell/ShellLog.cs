/*
 * Log callback delegate; omitting the severity argument passes eShellLogSeverity.Default.
 */
namespace WelviMex.Models.Shell
{
    public delegate void ShellLogDelegate(string msg, eShellLogSeverity logSeverity = eShellLogSeverity.Default);

    public enum eShellLogSeverity { Default, Error, Warn, Info, Skynet }
}
