/*
 * Finds the deepest folder common to a list of paths, after expanding each path and passing it
 * through UNC.GetUNCPathFromNetworkPath. Only the first and last entries of the sorted list are
 * compared, and the matched prefix is cut back to its last backslash so that partial folder names
 * drop out.
 */
namespace Garrora.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    public class FilesFoldersHelper
    {
        public static string GetDeepestCommonFolderPathUNC(List<string> folder_paths)
        {
            var deepestCommonFolderPath = string.Empty;
            if (folder_paths.Count == 0)
            {
                // no paths, return empty
                return deepestCommonFolderPath;
            }

            try
            {
                var paths_list = new List<string>(folder_paths.ConvertAll(o => UNC.GetUNCPathFromNetworkPath(Path.GetFullPath(o))));
                paths_list.Sort();

                var start_path = paths_list.First();
                var end_path = paths_list.Last();
                var i = 1;
                while ((start_path.Substring(0, i) == end_path.Substring(0, i))
                       && (i <= (start_path.Length - 1)))
                {
                    // Holds one character past the confirmed match: C:\a\bc against C:\a\bd ends
                    // as C:\a\bc, which the trim below cuts to C:\a\.
                    deepestCommonFolderPath = start_path.Substring(0, ++i);
                }

                // A shorter path that is a whole folder of the longer one is itself the common folder.
                if (deepestCommonFolderPath == start_path && end_path.StartsWith(start_path + @"\", StringComparison.Ordinal))
                {
                    // C:\a against C:\a\b leaves the loop at C:\a, and the added backslash lets
                    // the trim keep it.
                    deepestCommonFolderPath += @"\";
                }

                // remove any incomplete folder name
                deepestCommonFolderPath = deepestCommonFolderPath.Substring(
                    0, deepestCommonFolderPath.LastIndexOf(@"\") + 1);
                if (deepestCommonFolderPath == @"\")
                {
                    deepestCommonFolderPath = "";
                }
            }
            catch (ArgumentException)
            {
                // Invalid paths and out-of-range Substring calls raise ArgumentException or a
                // subclass of it, and give an empty result.
                return "";
            }
            catch (Exception)
            {
                throw;
            }

            return deepestCommonFolderPath;
        }
    }
}
