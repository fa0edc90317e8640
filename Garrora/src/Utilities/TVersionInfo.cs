using System;
using System.Reflection;
using Core;

////////////////////////////////////////////////////////////////////////////////
//	TVersionInfo
//	============
//	Provides properties for return version information for an assembly.
////////////////////////////////////////////////////////////////////////////////

namespace Garrora.Utilities
{
    /// <summary>
    /// Provides properties for return version information for an assembly.
    /// </summary>
	public class TVersionInfo
	{
        #region Private Data Members

        /// <summary>The major version number for the assembly.</summary>
		private int _Major;
        /// <summary>The minor version number for the assembly.</summary>
        private int _Minor;
        /// <summary>The internal revision version number for the assembly.</summary>
        private int _InternalRevision;
        /// <summary>The internal build version number for the assembly.</summary>
        private int _InternalBuild;
        /// <summary>The assembly's written target platform.</summary>
        /// May not be accurate for AnyCPU targets, use Bits instead.
        private string _TargetPlatform;
        /// <summary>The bit count, 32 or 64, the assembly is configured for.</summary>
        private int _Bits;
        /// <summary>Does the assembly have and AnyCPU target?</summary>
        private bool _AnyCPU;
        /// <summary>The cpu technology, bits32, bits64 or anyCPU, the assembly is configured for.</summary>
        private eCPUType _CPUType;
        /// <summary>The advertised copyright text for the assembly.</summary>
        private static string _CopyrightText;

        #endregion

        #region Properties

        /// <summary>The assembly's major version number.</summary>
        public int Major { get { return _Major; } }
        /// <summary>The assembly's minor version number.</summary>
        public int Minor { get { return _Minor; } }
        /// <summary>The assembly's internal revision number.</summary>
        public int Revision { get { return _InternalRevision; } }
        /// <summary>The assembly's internal build number.</summary>
        public int Build { get { return _InternalBuild; } }
        /// <summary>The assembly's written target platform, may not be accurate for AnyCPU targets.</summary>
        public string TargetPlatform { get { return _TargetPlatform; } }
        /// <summary>The bit count, 32 or 64, the assembly is configured for.</summary>
        public int Bits { get { return _Bits; } }
        /// <summary>Does the assembly have and AnyCPU target?</summary>
        public bool AnyCPU { get { return _AnyCPU; } }
        /// <summary>The assembly CPU type.</summary>
        public eCPUType CPUType { get { return _CPUType; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TVersionInfo class
        /// using the calling assembly.
        /// </summary>
        public TVersionInfo()
            : this(Assembly.GetCallingAssembly())
        {
        }

        /// <summary>
        /// Initializes a new instance of the TVersionInfo class with
        /// the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly for which the version information is extracted.</param>
		public TVersionInfo(Assembly assembly)
        {
            _Major = assembly.GetName().Version.Major;
            _Minor = assembly.GetName().Version.Minor;
            _InternalRevision = assembly.GetName().Version.Build;
            _InternalBuild = assembly.GetName().Version.Revision;
            
            PortableExecutableKinds PEKind;
            ImageFileMachine mType;

            assembly.ManifestModule.GetPEKind(out PEKind, out mType);

            // PE32Plus marks a 64-bit image; checked first because a 64-bit image can never also
            // require 32-bit.
            if (PEKind.HasFlag(PortableExecutableKinds.PE32Plus))
            {
                    _TargetPlatform = "64bit";
                    _Bits = 64;
                    _AnyCPU = false;
                    _CPUType = eCPUType.bits64;
            }
            else if (PEKind.HasFlag(PortableExecutableKinds.Required32Bit))
            {
                    _TargetPlatform = "32bit";
                    _Bits = 32;
                    _AnyCPU = false;
                    _CPUType = eCPUType.bits32;
            }
            else
            {
                // AnyCPU images take the bitness of the running process, so Bits can differ
                // between two runs of the same assembly.
                _AnyCPU = true;
                _CPUType = eCPUType.anyCPU;

                if (cUtils.Is64Bit())
                {
                    _TargetPlatform = "Any CPU as 64bit";
                    _Bits = 64;
                }
                else
                {
                    _TargetPlatform = "Any CPU as 32bit";
                    _Bits = 32;
                }
            }
        }

        /// <summary>Retrieves the advertised copyright text for the current assembly.</summary>
        public static string CopyrightText
        {
            get
            {
                if (_CopyrightText == null)
                {
                    // Throws IndexOutOfRangeException if the calling assembly has no
                    // AssemblyCopyrightAttribute.
                    _CopyrightText = ((AssemblyCopyrightAttribute)Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright;
                }

                return _CopyrightText;
            }
        }

        #endregion
        #region Static Member Methods

        /// <summary>
        /// Extracts the major, minor, internal revision number and internal build numbers as a string
        /// from the calling assembly.
        /// </summary>
        /// <returns>A string containing the extracted version information</returns>
        public static string Detail()
        {
            return Detail(Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Extracts the major, minor, internal revision number and internal build numbers as a string
        /// from the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly for which the version information is extracted.</param>
        /// <returns>A string containing the extracted version information.</returns>
        public static string Detail(Assembly assembly)
        {
            return string.Format("{0}.{1}.{2}.{3}",
                assembly.GetName().Version.Major,
                assembly.GetName().Version.Minor,
                assembly.GetName().Version.Build,
                assembly.GetName().Version.Revision);
        }

        /// <summary>
        /// Extracts the major, minor, internal revision number and internal build numbers as a string.
        /// </summary>
        /// <returns>A string containing the extracted version information.</returns>
        public string Detailed()
        {
            return string.Format("{0}.{1}.{2}.{3}",
                _Major,
                _Minor,
                _InternalRevision,
                _InternalBuild);
        }

        /// <summary>
        /// Extracts the major, minor, and internal revision number as a string.
        /// </summary>
        /// <returns>A string containing the extracted version information.</returns>
        public override string ToString()
        {
            return this.ToString(false);
        }

        /// <summary>
        /// Extracts the major, minor, and internal revision number, and optionally, internal build number as a string.
        /// </summary>
        /// <returns>A string containing the extracted version information.</returns>
        public string ToString(bool includeBuildNo)
        {
            string theOutput = "v" + _Major.ToString() + "." + _Minor.ToString() + "." + _InternalRevision.ToString();

            if (includeBuildNo)
            {
                theOutput += " build " + _InternalBuild.ToString();
            }

            return theOutput;
        }
        #endregion
    }
}
