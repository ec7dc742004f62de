/*
 * Answers questions about a backup set's included and excluded item lists: whether any item is
 * gone from disk or blacklisted by a policy, whether a path belongs to the set, and a sorted text
 * listing of all items. Inclusion is decided by specificity. A path is included when it lies at or
 * below an included folder and no exclusion covering it is longer than the deepest included folder
 * that also covers it. An empty IncludedPaths list means nothing is included.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using log4net;

using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Extensions
{
	public static class ExtensionsToBackupSet
	{
		
		public static bool HasMissingBackupSetNodes(this IBackupSet backupSet, IPolicy policy)
		{
			foreach (var backupSetItem in backupSet.IncludedPaths)
			{
				// Stops at the first included or excluded item that is missing or blacklisted; a
				// set with no items gives false.
				if (!backupSetItem.ExistsOnDisk() || policy.IsPathBlacklisted(backupSetItem.Path))
					return true;
			}

			foreach (var backupSetItem in backupSet.ExcludedPaths)
			{
				if (!backupSetItem.ExistsOnDisk() || policy.IsPathBlacklisted(backupSetItem.Path))
					return true;
			}

			return false;
		}

		public static bool IsPathIncludedInBackupset(this IBackupSet backupSet, string path)
		{
			foreach (var includedPath in backupSet.IncludedPaths)
			{
				if (IsAtOrBelow(path, includedPath.Path) && !IsPathExcludedFromBackupset(backupSet, path))
					return true;
			}

			return false;
		}

		public static string GetBackupSetNodesAsReadableString(this IBackupSet backupSet)
		{
			StringBuilder sb = new StringBuilder();
			foreach (IBackupSetItem backupSetItem in backupSet.IncludedPaths.Union<IBackupSetItem>(backupSet.ExcludedPaths).OrderBy(m => m.Path))
			{
				// Each entry starts with a carriage return, so a non-empty result begins with "\r"
				// and an empty set yields an empty string.
				sb.Append(string.Format("\r{0} - {1}", backupSetItem.Type, backupSetItem.Path));
			}

			return sb.ToString();
		}

		/// <summary>
		/// The folder itself or anything below it; the prefix test ends at a separator, so
		/// "C:\Data" does not match "C:\Data2".
		/// </summary>
		static bool IsAtOrBelow(string path, string folder)
		{
			return (path + Path.DirectorySeparatorChar).StartsWith(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		static bool IsPathExcludedFromBackupset(this IBackupSet backupSet, string path)
		{
			foreach (var excludedPath in backupSet.ExcludedPaths)
			{
				string longestMatch = string.Empty;

                string epath = excludedPath.Path;
                if (excludedPath.IsDirectory) epath += "\\";
				// Directory exclusions get a trailing backslash so "C:\Data" excludes "C:\Data\x"
				// but not "C:\Data2"; the Equals branch catches the excluded folder itself, since
				// "C:\Data" plus "\" equals "C:\Data\".
				if (path.StartsWith(epath, StringComparison.OrdinalIgnoreCase) || (path + "\\").Equals(epath))
				{
					foreach (var includedPath in backupSet.IncludedPaths)
					{
						if (IsAtOrBelow(path, includedPath.Path) && (longestMatch.Length < includedPath.Path.Length))
						{
							longestMatch = includedPath.Path;
						}
					}

                    // For example, with C:\Data included and C:\Data\Temp excluded, path
                    // C:\Data\Temp\a.txt finds longestMatch "C:\Data" (7 chars) and epath
                    // "C:\Data\Temp\" (13), so it is excluded. If C:\Data\Temp\Keep (17 chars) is
                    // also included, C:\Data\Temp\Keep\b.txt is not excluded by this rule.
                    if (epath.Length > longestMatch.Length)
						return true;
				}
			}

			return false;
		}
	}

}
