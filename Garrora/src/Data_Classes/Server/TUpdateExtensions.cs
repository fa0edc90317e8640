/*
 * Compares version strings with update packages and permissions by turning the string into a
 * package that carries only its four version parts. It also maps the CPU type enum to the SOAP
 * update enum by member name.
 */
using System;
using System.Text.RegularExpressions;
using Garrora.Data;

namespace Garrora.Data_Classes.Server
{
    public static class TUpdateExtensions
    {
        public static int CompareVersion(this TUpdatePackage updatePackage, string versionNumber)
            {
            // The result is the package's CompareTo against the parsed version, so its sign is
            // read from updatePackage's side.
            var packageToCompare = _GetFakePackageWithVersion(versionNumber);
            return updatePackage.CompareTo(packageToCompare);
        }
        public static int CompareVersion(this TUpdatePermission updatePermission, string versionNumber)
            {
            // The parsed versionNumber becomes the package side, so the sign is read as
            // versionNumber against MaxVersionNumber.
            return CompareVersion(_GetFakePackageWithVersion(versionNumber), updatePermission.MaxVersionNumber); 
                }
        public static Garrora.Soap.Update.eCPUType AsSoap(this eCPUType cpuType)
            {
            // Enum.Parse throws ArgumentException if the SOAP enum has no member with this name.
            return (Garrora.Soap.Update.eCPUType)Enum.Parse(typeof(Garrora.Soap.Update.eCPUType), cpuType.ToString());
        }
        private static TUpdatePackage _GetFakePackageWithVersion(string versionNumber)
        {
            var regexVersion = new Regex(@"^(\d+)\.(\d+)\.(\d+)\.(\d+)$");
            var matchVersionNumber = regexVersion.Match(versionNumber);
            if (matchVersionNumber.Groups.Count == 5)
            {
                string packageMajorVal = matchVersionNumber.Groups[1].Value;
                string packageMinorVal = matchVersionNumber.Groups[2].Value;
                string packageBuildVal = matchVersionNumber.Groups[3].Value;
                string packageRevisionVal = matchVersionNumber.Groups[4].Value;

                if (int.TryParse(packageMajorVal, out int packageMajor)
                    && int.TryParse(packageMinorVal, out int packageMinor)
                    && int.TryParse(packageBuildVal, out int packageBuild)
                    && int.TryParse(packageRevisionVal, out int packageRevision))
                {
                    return new TUpdatePackage() { PackageMajor = packageMajor, PackageMinor = packageMinor, PackageBuild = packageBuild, PackageRevision = packageRevision };
                }
            }
            return null;

        }

    }
}
