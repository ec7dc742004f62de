/*
 * Holds one progress update for a single file: its path, how much data has been transferred, the
 * file's total size and the kind of change being reported.
 */
using System;

namespace Mellera.OnlineBackup.Core.Utils
{
    class ProgressChangedEventArgs
    {
        public string FilePath { get; private set; }
        public long TotalFileSize { get; private set; }
        public long TransferredData { get; private set; }
        public ProgressChangedType Type { get; private set; }

        /// <summary>
        /// The transferred amount comes before the total size in the argument list, which is the
        /// reverse of the property order.
        /// </summary>
        public ProgressChangedEventArgs(string filePath, long transferredData, long totalFileSize, ProgressChangedType type)
        {
            this.FilePath = filePath;
            this.TransferredData = transferredData;
            this.TotalFileSize = totalFileSize;
            this.Type = type;
        }
    }
}
