#region Using directives

using System;
using System.Reflection;

#endregion

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.

[assembly: AssemblyTitle("Licensing")]
[assembly: AssemblyDescription("Licensing.NET is a license and product activation system designed for .NET applications, both Windows and Web based. Its foundations are simple but it is fully extensible and can be levered as required for even the most complicated and vigorous product activation requirements. This is partly because it is XML based, but also because you can supply your own classes for activation data.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("Licensing.NET")]
[assembly: AssemblyCopyright("Sample Author 2006")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Set a reference to all the version variables.
[assembly: AssemblyVersion(GalbeZoAssemblyInfo.Version)]
// Need the (non CLS compliant) warning surpressed
#pragma warning disable 3001
