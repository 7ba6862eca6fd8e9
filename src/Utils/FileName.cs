/*
 * Tests whether one path lies under another path's folder, and logs the error and returns false if
 * resolving either path throws.
 */
using Serilog;
using System;
using System.IO;

namespace OfficeAddin.Utils
{
    public class FileName
    {
        /// <summary>
        /// Compares the parent folder of each path, so path2 is treated as a file. For example,
        /// C:\A\B\x.doc and C:\A\y.doc give C:\A\B and C:\A, and the prefix test ignoring case
        /// returns true. Relative paths resolve against the current directory, and null or empty
        /// input returns false.
        /// </summary>
        public static bool MatchSubDirectoryPath(string path1, string path2)
        {
            try
            {
                if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
                {
                    return false;
                }

                var firstDirectory = Path.GetDirectoryName(Path.GetFullPath(path1));
                var rootDirectory = Path.GetDirectoryName(Path.GetFullPath(path2));

                return rootDirectory != null
                       &&
                       firstDirectory != null
                       &&
                       firstDirectory.StartsWith(rootDirectory, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception exception)
            {
                Log.ForContext("Path1", path1).ForContext("Path2", path2).Error(exception, "Error Matching sub-directory path");
                return false;
            }
        }
    }
}
