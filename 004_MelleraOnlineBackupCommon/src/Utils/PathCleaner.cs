using System;
using System.IO;

namespace Mellera.OnlineBackup.Common.Utils
{
    public static class PathCleaner
    {
        /// <summary>
        /// Gives one spelling of a path: "/" becomes the platform separator, doubled separators
        /// are joined and a trailing one is dropped, so "C:\Data\\x\" becomes "C:\Data\x".
        /// </summary>
        public static string FixPath(string path)
        {
            string fixedPath = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            string root = Path.GetPathRoot(fixedPath);
            string[] parts = fixedPath.Substring(root.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            return Path.Combine(root, string.Join(Path.DirectorySeparatorChar.ToString(), parts));
        }
    }
}
