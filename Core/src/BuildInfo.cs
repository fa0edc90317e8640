/*
 * Reads the AssemblyConfiguration attribute of each assembly in a per-flavour list of file names,
 * maps it onto a stability level, and reports either whether any listed assembly is pre-release or
 * the least stable level found. Assemblies supplies the file names for an eMajorFlavour.
 * FindAssemblyStability loads one file and parses its configuration string. The HasBetaComponents
 * and LeastStableAssemblyStability methods loop over that list, joining each name to an optional
 * folder. HasBetaComponents keeps its first answer in a static field, so the flavour passed on the
 * first call decides every later answer, and GetDescription turns a stability value into its
 * Description text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Web.Hosting;
using Core.Exceptions;


namespace Core
{
    public class BuildInfo
    {
        /// <summary>
        /// Larger values mean less stable: Release 0, RC 5, Beta 10, Alpha 15, with Invalid 100 and
        /// Unknown 102 above every real level and NotSet -1 below Release;
        /// LeastStableAssemblyStability relies on this order when it keeps the greatest value.
        /// </summary>
        public enum AssemblyStability
        {
            /// <summary>
            /// Set when the configuration string is not empty but parses to no member of this enum.
            /// </summary>
            Invalid = 100,
            /// <summary>
            /// Set when reading or loading the assembly throws.
            /// </summary>
            Unknown = 102,
            [Description("Alpha - Dev only")]
            Alpha = 15,
            [Description("Beta")]
            Beta = 10,
            [Description("Release Candidate")]
            RC = 5,
            Release = 0,
            /// <summary>
            /// Returned when the file is missing, has no AssemblyConfiguration attribute, or has an
            /// empty configuration string; because it is below Release it never raises the
            /// least-stable result.
            /// </summary>
            NotSet = -1
        }

        /// <summary>
        /// Null until the first HasBetaComponents call; after that it holds that call's answer for
        /// the rest of the process.
        /// </summary>
        private static bool? _hasBetaComponents = null;

        /// <summary>
        /// The argument is a file path, so a bare file name is resolved against the current
        /// directory.
        /// </summary>
        public static AssemblyStability FindAssemblyStability(string assembly)
        {
            AssemblyStability result = AssemblyStability.NotSet;
            try
            {
                if (File.Exists(assembly))
                {
                    // The assembly is loaded by the name read from the file, only attributes
                    // declared directly on it are requested (inherit false), and only the first
                    // AssemblyConfiguration found is used.
                    Object[] attrs = Assembly.Load(AssemblyName.GetAssemblyName(assembly)).GetCustomAttributes(typeof(AssemblyConfigurationAttribute), false);
                    if (attrs.Length > 0)
                    {
                        string value = ((AssemblyConfigurationAttribute)attrs[0]).Configuration;
                        if (string.IsNullOrEmpty(value))
                        {
                            result = AssemblyStability.NotSet;
                        }
                        else if (!Enum.TryParse(value, true, out result))
                        {
                            // Enum.TryParse ignores case here, so "beta" and "BETA" both give Beta
                            // and "5" gives RC, while a string such as "Debug" gives Invalid.
                            result = AssemblyStability.Invalid;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Every exception from reading the name or loading the assembly is swallowed and
                // reported as Unknown instead of being rethrown.
                result = AssemblyStability.Unknown;
            }
            return result;
        }

        /// <summary>
        /// Passes a null folder, so the assembly names are resolved against the current directory.
        /// </summary>
        public static bool HasBetaComponents(eMajorFlavour majorFlavour)
        {
            if (!_hasBetaComponents.HasValue)
            {
                _hasBetaComponents = HasBetaComponents2(null, majorFlavour);
            }
            return _hasBetaComponents.Value;
        }

        /// <summary>
        /// When isWeb is true the folder is the hosted application's bin directory; otherwise it
        /// stays null and the names are used as given.
        /// </summary>
        public static bool HasBetaComponents2(bool isWeb, eMajorFlavour majorFlavour)
        {
            string pathToAssemblies = null;
            if (isWeb)
            {
                pathToAssemblies = HostingEnvironment.MapPath("~/bin/");
            }
            return HasBetaComponents2(pathToAssemblies, majorFlavour);
        }

        /// <summary>
        /// Returns true if at least one listed assembly is Alpha, Beta or RC, printing a line for
        /// each one; Release, NotSet and Unknown are passed over without output.
        /// </summary>
        public static bool HasBetaComponents2(string pathToAssemblies, eMajorFlavour majorFlavour)
        {
            bool result = false;
            foreach (string assem in Assemblies(majorFlavour))
            {
                string pathToAssembly = assem;
                // A null folder leaves the bare file name, which File.Exists then checks against
                // the current directory.
                if (pathToAssemblies != null)
                    pathToAssembly = Path.Combine(pathToAssemblies, assem);

                BuildInfo.AssemblyStability stability = BuildInfo.FindAssemblyStability(pathToAssembly);
                switch (stability)
                {
                    case AssemblyStability.Alpha:
                    case AssemblyStability.Beta:
                    case AssemblyStability.RC:
                        Console.WriteLine("*** {0} is a {1} build (says AssemblyConfiguration in AssemblyInfo.cs)", assem, stability);
                        result = true;
                        break;
                    // An Invalid configuration prints the message and then throws, so the
                    // assemblies after it in the list are never examined.
                    case AssemblyStability.Invalid:
                        var s = string.Format("*** {0} has an INVALID AssemblyConfiguration.\nOnly use \"Alpha\", \"Beta\", \"RC\" or \"Release\" for the AssemblyConfiguration in AssemblyInfo.cs", assem);
                        Console.WriteLine(s);
                        throw new GarroraDeveloperException(s);
                }
            }
            return result;
        }

        /// <summary>
        /// The build info reports the LEAST stable assembly as the assembly "stability"
        /// </summary>
        public static AssemblyStability LeastStableAssemblyStability(eMajorFlavour majorFlavour, string pathToAssemblies = null)
        {
            // Starting from Release (0) means NotSet (-1) never wins. For example, Release, Beta
            // (10) and RC (5) give Beta, but a file that fails to load gives Unknown (102), which
            // outranks every real level.
            AssemblyStability result = AssemblyStability.Release;
            foreach (string assem in Assemblies(majorFlavour))
            {
                string pathToAssembly = assem;
                if (pathToAssemblies != null)
                    pathToAssembly = Path.Combine(pathToAssemblies, assem);

                BuildInfo.AssemblyStability stability = BuildInfo.FindAssemblyStability(pathToAssembly);
                if (stability > result)
                {
                    result = stability;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the Description text of the least stable level, or its member name when it has
        /// none: Beta gives "Beta", while Release and Unknown give their names.
        /// </summary>
        public static string LeastStableAssemblyStabilityDescription(eMajorFlavour majorFlavour, string pathToAssemblies = null)
        {
            return LeastStableAssemblyStability(majorFlavour, pathToAssemblies).GetDescription();
        }

        /// <summary>
        /// Builds a new list on each call, so callers may change it. A flavour with no case gets an
        /// empty list, which makes HasBetaComponents2 return false and LeastStableAssemblyStability
        /// return Release.
        /// </summary>
        public static List<string> Assemblies(eMajorFlavour majorFlavour)
        {
            switch (majorFlavour)
            {
                case eMajorFlavour.Garrora4:
                    return new List<string>()
                    {
                        "BaseCore.dll", "Garrora.CertificateBuilder.Shared.dll", "Garrora.Controls.Schedule.Core.dll", "Garrora.Controls.Schedule.dll", "Garrora.Printing.dll", "Garrora4.Chart.dll", "Garrora4.Controls.dll", "Garrora4.exe", "Garrora4.PdfView.dll",
                        "Core.dll", "Licensing.dll", "Print.dll", "Sage200Core_Common.dll", "Sage200Core16.dll", "Sage200Core17.dll", "Sage200Core18.dll", "Sage200Core19.dll",
                        "Sage200Core20.dll", "Xero.Api.dll", "Xero.NetFramework.OAuth2.dll", "Xero.NetFramework.OAuth2.Garrora.dll", "NorvaRo.Controls.dll",
                        "Garrora.ControlLibrary.dll", "GarroraConnect.exe", "GarroraConnectCore.dll", "GarroraConnectWatchDog.exe"
                    };
                case eMajorFlavour.Remote2016:
                    return new List<string>()
                    {
                        "CustomerRemote-MVC.dll", "BaseCore.dll", "Garrora.Controls.Schedule.Core.dll", "Garrora4.Chart.dll", "Garrora4.Controls.dll", "Core.dll", "Core.Web.dll", "Core.Web.ObjectModels.dll", "Licensing.dll",
                        "Print.dll", "Sage200Core_Common.dll", "Sage200Core16.dll", "Sage200Core17.dll", "Sage200Core18.dll", "Sage200Core19.dll", "Sage200Core20.dll", "SignatureCaptureHtmlHelper.dll",    
                        "Xero.Api.dll"
                    };
                // Both certification flavours share one list.
                case eMajorFlavour.Certification:
                case eMajorFlavour.CertificationSoftware:
                    return new List<string>(){
                        "WelviMex.exe", "BaseCore.dll", "Garrora.CertificateBuilder.Shared.dll", "NorvaRo.Controls.dll", 
                        "Garrora.Printing.dll", "Core.dll", "Garrora.Controls.Schedule.Core.dll", "Licensing.dll", "SkynetFCMNotifications.dll",
                        "Garrora.SqlUpgrade.exe", "CertSetup.exe", "GarroraTool.exe", "CertificationCopy.exe"
                    };
                default:
                    return new List<string>();
            }


        }
    }

    public static class enumDescription
    {
        /// <summary>
        /// Return the description for this enumerated type value
        /// </summary>
        public static string GetDescription<T>(this T enumValue)
        where T : struct
        {
            // The struct constraint still admits non-enum value types such as int, so the enum
            // check has to be made at run time.
            Type type = enumValue.GetType();
            if (!type.IsEnum)
            {
                throw new GarroraDeveloperException("must be passed an enum");
            }
            //Tries to find a DescriptionAttribute for a potential friendly name
            //for the enum
            var mems = type.GetMember(enumValue.ToString());
            // GetMember finds a field only for a defined member name; a combined or undefined
            // value has no matching field and falls through to ToString.
            if (mems != null && mems.Length > 0)
            {
                object[] atts = mems[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (atts != null && atts.Length > 0)
                    return ((DescriptionAttribute)atts[0]).Description;
            }

            //If we have no description attribute, just return the ToString of the enum
            return enumValue.ToString();

        }
    }
}
