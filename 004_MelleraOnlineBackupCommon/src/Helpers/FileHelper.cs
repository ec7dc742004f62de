using System;
using System.IO;

namespace Mellera.OnlineBackup.Common.Helpers
{
    public class FileHelper
    {
        /// <summary>
        /// Any IOException counts as locked, including a missing file; other errors such as access
        /// denied are not caught.
        /// </summary>
        public static bool IsFileLocked(string fileName)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None fails whenever any other handle is open on the file.
                stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        public static void DeleteByPattern(string path, string pattern)
        {
            // Only the top folder is searched; a file that cannot be deleted throws and stops the
            // remaining deletions.
            string[] files = Directory.GetFiles(path, pattern);
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Checks against file name characters, so a full path with separators is reported as
        /// invalid; null input throws.
        /// </summary>
        public static bool IsValidPath(string input)
        {
            return input.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
        }
    }
}
