/// <summary>
/// Supplies the constant version string that AssemblyInfo.cs gives to AssemblyVersion.
/// </summary>
internal static class GalbeZoAssemblyInfo
{
    public const string Version = "1.0.0.1";
}
