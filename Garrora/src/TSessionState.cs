/*
 * Keeps a process-wide list of session state items keyed by identifier, including a date-range
 * kind, and turns local or mapped-drive file paths into UNC paths. GetUNCPathFromNetworkPath first
 * calls GetUniversalPath, which lists the local computer's shares through GetNetShares and
 * rewrites a path lying under a shared folder as \\machine\share\... . Only if that gives no UNC
 * form does it ask the network provider which remote share a drive letter maps to. The session
 * list is one static shared by every caller of TSessionState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Garrora
{
    public class TSessionState
    {
        /// <summary>
        /// Single static list shared by all callers for the life of the process; items stay in
        /// insertion order and identifiers are not checked for uniqueness.
        /// </summary>
        private static List<TSessionStateItem> _SessionStates = new List<TSessionStateItem>();

        /// <summary>
        /// Hands out the live list itself, so callers can add or remove items without going through
        /// Add or Update.
        /// </summary>
        public static List<TSessionStateItem> States
        {
            get { return _SessionStates; }
        }

        public static void Add(TSessionStateItem Item)
        {
            _SessionStates.Add(Item);
        }

        /// <summary>
        /// Returns the first item whose identifier is equal by ordinal, case-sensitive string
        /// comparison, or null when none is; with duplicate identifiers the earliest added wins.
        /// </summary>
        public static TSessionStateItem Find(string identifier)
        {
            return _SessionStates.Find(ssi => ssi.Identifier == identifier);
        }

        /// <summary>
        /// Removes the first match and appends the new item, so the replacement moves to the end of
        /// the list; when nothing matches, Remove gets null, removes nothing, and the item is
        /// simply added. The new item's own identifier is not compared with the one passed in.
        /// </summary>
        public static void Update(string identifier, TSessionStateItem item)
        {
            _SessionStates.Remove(Find(identifier));
            Add(item);
        }

    }

    /// <summary>
    /// Base for stored session values; the identifier is fixed at construction and is the key that
    /// Find and Update search by.
    /// </summary>
    public class TSessionStateItem
    {
        private string _Identifier;

        public string Identifier
        {
            get
            {
                return _Identifier;
            }
        }

        public TSessionStateItem(string identifier)
        {
            _Identifier = identifier;
        }

    }

    /// <summary>
    /// Session value holding a start date, an end date and a flag, all writable after construction;
    /// no check is made that Start comes before End.
    /// </summary>
    public class TSessionStateDateTimeControl : TSessionStateItem
    {
        private DateTime _start;
        private DateTime _end;
        private bool _showAll;

        public DateTime Start { get { return _start; } set { _start = value; } }
        public DateTime End { get { return _end; } set { _end = value; } }
        public bool ShowAll { get { return _showAll; } set { _showAll = value; } }

        public TSessionStateDateTimeControl(string identifier, DateTime start, DateTime end, bool ShowAll) : base(identifier)
        {
            _start = start;
            _end = end;
            _showAll = ShowAll;
        }

    }


    public class UNC
    {
        #region DLL Wrappers

        /// <summary>
        /// Asks Windows which remote name a local device such as a drive letter is connected to;
        /// length carries the buffer size in characters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("mpr.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        private static extern int WNetGetConnection([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
			string localName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
            System.Text.StringBuilder remoteName, ref int length);
		#endregion //DLL wrappers

		/// <summary>
		/// Gets the UNC Path from the full network path.
		/// </summary>
		/// <param name="sFilePath"></param>
		/// <returns></returns>
		public static string GetUNCPathFromNetworkPath(string sFilePath)
		{
			if( sFilePath == string.Empty || sFilePath.IndexOf(":") > 1 ) return sFilePath;

			// A path already starting with \\ is taken as UNC and returned as is.
			if (!sFilePath.StartsWith(@"\\") )
			{
				sFilePath = GetUniversalPath(sFilePath);
				// The drive-letter lookup runs only when no local share covered the path.
				if(!sFilePath.StartsWith(@"\\"))
				{
					string sPath = sFilePath;
					System.Text.StringBuilder sb = new System.Text.StringBuilder(512);
					// The 512-character capacity is the buffer size handed to WNetGetConnection.
					int size = sb.Capacity;
					// look up the UNC path based on the drive letter
					if (WNetGetConnection(sPath.Substring(0, 2), sb, ref size)	== 0)
					{
						// A return of 0 means the drive, e.g. "Z:", is a network connection; for
						// Z:\data\a.txt with Z mapped to \\srv\share, the part after the root Z:\
						// is data\a.txt and the result is \\srv\share\data\a.txt. On any other
						// return the path is left as GetUniversalPath gave it.
						DirectoryInfo pathInfo = new DirectoryInfo(sPath);

						// Now get the remaining path (strip off the drive letter, which is replaced by the UNC path)
						string sRemainingPath = Path.GetFullPath( sPath ).Substring( Path.GetPathRoot( sPath ).Length );

						// Combine the paths
						sFilePath = Path.Combine(sb.ToString().TrimEnd(), sRemainingPath );
						
					}
				}
			}
			return sFilePath;
		}


        /// <summary>
        /// translate into \\localhost\... if the path is on the local machine
        /// but normal path is used rather than UNC
        /// </summary>
        private static string GetUniversalPath(string path)
        {
            // The original path is returned when no share matches or when any step throws, since
            // the catch swallows every exception.
            string localpath = path;
            try
            {
                DirectoryInfo pathInfo = new DirectoryInfo(path);

                GetNetShares CShares = new GetNetShares();
                List<GetNetShares.ShareInfo> sharesInfo = null;
                sharesInfo = CShares.EnumNetShares("127.0.0.1");

                foreach (GetNetShares.ShareInfo myShare in sharesInfo)
                {
                    // The first share in enumeration order whose folder path is a case-insensitive
                    // prefix of the path wins; shares with an empty folder path are skipped.
                    if (myShare.Path.Length > 0 && path.StartsWith(myShare.Path, StringComparison.OrdinalIgnoreCase))
                    {
                        // extraPath is what follows the share's folder: for share Docs on
                        // C:\Shared and path C:\Shared\a.txt it is \a.txt, which BuildPath appends
                        // after \\MACHINE\Docs\.
                        string extraPath = path.Substring(myShare.Path.Length);
                        return BuildPath(@"\\" + Environment.MachineName, myShare.ShareName, extraPath);
                    }
                }
            }
            catch { }
            return localpath;
        }

        /// <summary>
        /// Joins three parts, adding a backslash after the first and second unless they already end
        /// in one; the third is appended as is, leading separator included. The first two parts
        /// must be non-empty, because their last character is read.
        /// </summary>
        private static string BuildPath(string pathPart1, string pathPart2, string pathPart3)
        {
            StringBuilder path = new StringBuilder();
            path.Append(pathPart1);

            if (pathPart1[pathPart1.Length-1] != '\\')
                path.Append(@"\");

            path.Append(pathPart2);
            if (pathPart2[pathPart2.Length-1] != '\\')
                path.Append(@"\");

            path.Append(pathPart3);
            return path.ToString();
        }

        #region GetNetShares

        /// <summary>
        /// Lists the local computer's shares by calling NetShareEnum at level 2 and copying each
        /// native record into a managed ShareInfo.
        /// </summary>
        class GetNetShares
        {
            #region net_api_DLL_wrappers

            [System.Runtime.InteropServices.DllImport("Netapi32.dll", SetLastError = true)]
            static extern int NetApiBufferFree(IntPtr Buffer);

            [System.Runtime.InteropServices.DllImport("Netapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            private static extern int NetShareEnum(System.Text.StringBuilder ServerName, int level, ref IntPtr bufPtr, uint prefmaxlen, ref int entriesread, ref int totalentries, ref int resume_handle);
            #endregion

            #region Local structures and constants
            //Local Constants
            const uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF;
            const int SuccessCode = 0;

            /// <summary>
            /// Field order and types follow the level-2 share record NetShareEnum returns, so
            /// sequential layout with Unicode strings lets PtrToStructure read each entry directly,
            /// and Marshal.SizeOf of this struct is the distance between entries.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            public struct ShareInfo
            {
                public string ShareName;
                public uint ShareType;
                public string Remark;
                public uint Permissions;
                public uint MaxUses;
                public uint CurrentUses;
                public string Path;
                public string Password;

                public ShareInfo(string netname, uint type, string remark, uint permissions, uint max_uses, uint current_uses, string path, string password)
                {
                    ShareName = netname;
                    ShareType = type;
                    Remark = remark;
                    Permissions = permissions;
                    MaxUses = max_uses;
                    CurrentUses = current_uses;
                    Path = path;
                    Password = password;
                }
            }

            /// <summary>
            /// Network error codes given as offsets from the base value 2100.
            /// </summary>
            enum NetErrorResults : uint
            {
                Success = 0,
                BASE = 2100,
                UnknownDevDir = (BASE + 16),
                DuplicateShare = (BASE + 18),
                BufTooSmall = (BASE + 23),
            }

            /// <summary>
            /// Share kinds; Special is a high-bit flag that can be combined with a base kind.
            /// </summary>
            enum SHARE_TYPE : uint
            {
                DiskTree = 0,
                PrintQ = 1,
                Device = 2,
                IPC = 3,
                Special = 0x80000000,
            }
            #endregion

            #region Public Interface

            public List<ShareInfo> EnumNetShares(string Server)
            {
                List<ShareInfo> ListShares = new List<ShareInfo>();

                int entriesread = 0;
                int totalentries = 0;
                int resume_handle = 0;
                int nStructSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ShareInfo));
                IntPtr bufPtr = IntPtr.Zero;
                StringBuilder strServer = new StringBuilder(Server);

                // The maximum preferred length asks the API to allocate one buffer large enough
                // for every entry, so a single call suffices and resume_handle is not looped on; a
                // null server name means the local computer.
                if (NetShareEnum(null, 2, ref bufPtr, MAX_PREFERRED_LENGTH, ref entriesread, ref totalentries, ref resume_handle) == SuccessCode)
                {
                    IntPtr currentPtr = bufPtr;
                    for (int i = 0; i < entriesread; i++)
                    {
                        ShareInfo shi1 = (ShareInfo)System.Runtime.InteropServices.Marshal.PtrToStructure(currentPtr, typeof(ShareInfo));
                        ListShares.Add(shi1);
                        // Steps by the struct size to the next record in the contiguous native
                        // array.
                        currentPtr = new IntPtr(currentPtr.ToInt64() + nStructSize);
                    }

                    // The buffer belongs to the API and is released with NetApiBufferFree;
                    // PtrToStructure has already copied the strings into managed strings, so the
                    // list stays valid afterwards.
                    NetApiBufferFree(bufPtr);
                    return ListShares;
                }
                else
                {
                    // Any nonzero result gives an empty list rather than an error.
                    return new List<ShareInfo>();
                }
            }
            #endregion
        }
        #endregion
    }
}
