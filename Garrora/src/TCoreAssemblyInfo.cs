using System;

public static class TCoreAssemblyInfo
{
    public const string coreVersion = "1.3.972.6"; // READONLY - just a reference. Version should be updated using .Net build processes.
    public const string coreStability = "Release";
}
