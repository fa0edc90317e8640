/// <summary>
/// Holds the application's version string as a compile-time constant.
/// </summary>
class ApplicationInfo
{
    public const string ApplicationVersion = "1.0.54.6";
}
