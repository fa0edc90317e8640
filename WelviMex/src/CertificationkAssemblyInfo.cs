using System.Diagnostics.CodeAnalysis;

internal static class CertificationkAssemblyInfo
{
    public const string stability = "Release";
}
