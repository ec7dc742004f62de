/*
 * Relates a backup-set item to another item and to the disk. Containment compares paths as text,
 * and existence asks the directory or file API according to the item's IsDirectory flag.
 */
using Mellera.OnlineBackup.Common.Entities;

using System.IO;

namespace Mellera.OnlineBackup.Common.Extensions  
{
	public static class ExtensionsToBackupSetItem
	{
        public static bool IsContainedIn(this IBackupSetItem backupSetItem, IBackupSetItem other)
        {
            if (other == null) return false;
            if (backupSetItem.Path.Equals(other.Path)) return true;
            if (!other.IsDirectory) return false;
            // A backslash on both sides makes "C:\A\B" fall under "C:\A" while "C:\AB" does not.
            var backupSetDir = backupSetItem.Path + "\\";
            var otherDir = other.IsDirectory ? other.Path + "\\" : other.Path;
            if (backupSetDir.StartsWith(otherDir)) return true;
            return false;
        }
		
		public static bool ExistsOnDisk(this IBackupSetItem backupSetItem)
		{
			if (backupSetItem.IsDirectory && Directory.Exists(backupSetItem.Path))
				return true;

			if (!backupSetItem.IsDirectory && File.Exists(backupSetItem.Path))
				return true;

			return false;
		}
	}
}
