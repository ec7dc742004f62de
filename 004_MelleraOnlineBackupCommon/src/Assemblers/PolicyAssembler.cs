/*
 * Converts a BackupPolicy from the API wrapper into a private Policy object that implements
 * IPolicy. Convert reads the blacklist through private extension helpers. These drop entries that
 * hold characters invalid on Windows, turn file wildcards into anchored case-insensitive regexes,
 * and expand environment variables in absolute paths before making them full. The PC default
 * backup set is resolved against the local file system. The invalid-character arrays are built
 * once in the static constructor and read by those helpers, and any exception during conversion
 * reaches the caller as an ArgumentException that wraps it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using System.IO;
using System.Text.RegularExpressions;

using log4net;
using Mellera.Api4.Wrapper.Entities;
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Assemblers
{
	public static class PolicyAssembler
	{
		#region Logger

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region Constructors

		/// <summary>
		/// A static constructor runs once before the class is first used, so the helpers can read
		/// both arrays without checking for null.
		/// </summary>
		static PolicyAssembler()
		{
			// Setup invalid filename/path (for windows filesystem) chars. We need this later on
			List<char> invalidChars = Path.GetInvalidFileNameChars().ToList();
			// Taking out '*' and '\\' lets wildcard patterns such as "*.tmp" and nested entries
			// such as "Temp\\Cache" pass the checks below; every other invalid character still
			// causes an entry to be skipped.
			invalidChars.Remove('*');
			invalidChars.Remove('\\');
			invalidFileNameChars = invalidChars.ToArray();

			// List.Remove returns false and changes nothing when a character is absent, so these
			// removals are harmless where the path list does not hold '*' or '\\'.
			invalidChars = Path.GetInvalidPathChars().ToList();
			invalidChars.Remove('*');
			invalidChars.Remove('\\');
			invalidPathChars = invalidChars.ToArray();
		}

		#endregion

		#region Convert

		/// <summary>
		/// No argument is checked up front. A null policy or sub-object, or a Single call that
		/// finds zero or several PC entries, throws inside the try and comes out as the
		/// ArgumentException below.
		/// </summary>
		public static IPolicy Convert(BackupPolicy backupPolicy)
		{
			try
			{
				#region Wash pattern data

				// The four helper results are computed before the object initializer. Only
				// GetDefaultPcBackupSet touches the file system, and it logs nothing for entries
				// it drops.
				IList<Regex> fileBlackList = backupPolicy.Blacklist.GetFiles();
				IList<string> directoryBlackList = backupPolicy.Blacklist.GetDirs();
				IList<string> absolutePathBlackList = backupPolicy.Blacklist.GetAbsolutePcPaths();
				IList<IBackupSetItem> defaultPcBackupSet = backupPolicy.GetDefaultPcBackupSet();
				#endregion

				return new Policy
				{
					MaxFileSize = backupPolicy.Blacklist.MaxFileSize,
					BlackListHidden = backupPolicy.Blacklist.Hidden,
					BlackListExternalDrives = backupPolicy.Blacklist.External,
					BlackListNetwork = backupPolicy.Blacklist.Network,
					BlackListSystem = backupPolicy.Blacklist.System,
					FileBlackList = fileBlackList,
					DirectoryBlackList = directoryBlackList,
					AbsolutePathBlackList = absolutePathBlackList,
					DefaultBackupSetNodes = defaultPcBackupSet,
					RealTimeBackupAvailible = backupPolicy.BackupSchedule.RealTimeBackupAvailible,
					AutomaticDeleteDefaultValue = backupPolicy.AutomaticDelete.IsEnabledDefaultValue,
					AutomaticDeleteCanUserChange = backupPolicy.AutomaticDelete.UserCanChange,
					AutomaticDeleteAvailableSettings = backupPolicy.AutomaticDelete.AvailibleSettings.Days.ToList(),
					MaxUploadLimit = backupPolicy.MaxUploadSpeed,
					MaxDownloadLimit = backupPolicy.MaxDownloadSpeed
				};
			}
			catch (Exception ex)
			{
				// The original exception is kept as InnerException, which is where the real cause
				// (null member, Single mismatch, GetFullPath failure) can be found.
				throw new ArgumentException("Could not convert policy XML to object.", ex);
			}
		}

		#endregion

		#region Regexp

		/// <summary>
		/// Only these characters are translated; the text between them is escaped, so '+', '(' or
		/// '[' match themselves.
		/// </summary>
		private static readonly char[] regexSpecChars = new char[] { '*', '?', '.', '$' };

		/// <summary>
		/// Builds an anchored, case-insensitive regex from a wildcard. For example, "*.tmp" gives
		/// '*' → ".*", '.' → "\\.", then "tmp" escaped, so the result is "^.*\\.tmp$". Null or
		/// empty input returns null instead of a regex.
		/// </summary>
		public static Regex PolicyWildcardPatternToRegexp(string wildcardPattern)
		{
			if (string.IsNullOrEmpty(wildcardPattern))
				return null;

			StringBuilder regexPattern = new StringBuilder();
			regexPattern.Append("^");
			int start = 0;
			while (start < wildcardPattern.Length)
			{
				// Finds the next wildcard or special character at or after start; the text before
				// it is literal.
				int pos = wildcardPattern.IndexOfAny(regexSpecChars, start);
				if (pos == -1)
				{
					regexPattern.Append(Regex.Escape(wildcardPattern.Substring(start)));
					break;
				}
				// Copies the literal run between the previous and the current special character in
				// escaped form. When two special characters are adjacent, this run is empty.
				regexPattern.Append(Regex.Escape(wildcardPattern.Substring(start, pos - start)));
				if (wildcardPattern[pos] == '.')
					regexPattern.Append("\\.");
				else if (wildcardPattern[pos] == '*')
					regexPattern.Append(".*");
				else if (wildcardPattern[pos] == '?')
					regexPattern.Append('.');
				else if (wildcardPattern[pos] == '$')
					regexPattern.Append("\\$");

				// Moves past the one special character just handled, so the loop ends once start
				// reaches the pattern length.
				start = pos + 1;
			}
			regexPattern.Append("$");
			// RegexOptions.Compiled makes each pattern slower to create but faster to match
			// against many file names.
			return new Regex(regexPattern.ToString(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Each remaining name becomes one regex in list order. On Windows the file-name set still
		/// holds '?', '/' and ':', so an entry with any of them is skipped here and never reaches
		/// the wildcard conversion.
		/// </summary>
		private static IList<Regex> GetFiles(this BackupBlacklist blackList)
		{
			var fileBlackList = new List<Regex>();
			foreach (string filename in blackList.Files.File)
			{
				// File in files are tested against invalidFileNameChars. If the file contains invalid chars, just skip, it won't apply.
				if (invalidFileNameChars.Any(i => filename.Contains(i)))
				{
					logger.DebugFormat("Skipping \"{0}\" from policy blacklisted files because it's is not a valid Windows file/directory name.", filename);
					continue;
				}
				Regex pattern = PolicyWildcardPatternToRegexp(filename);
				fileBlackList.Add(pattern);
			}
			return fileBlackList;
		}

		/// <summary>
		/// Leading backslashes are trimmed before the check, so "\\Temp\\Cache" is stored as
		/// "Temp\\Cache". Entries are kept as plain strings; a '*' in them is not turned into a
		/// regex.
		/// </summary>
		private static IList<string> GetDirs(this BackupBlacklist blackList)
		{
			var directoryBlackList = new List<string>();
			foreach (string dir in blackList.Dirs.Dir)
			{
				// Dirs in \Dir\* are tested agains invalidFileNameChars (\ and * being exeptions)
				string dirname = dir.TrimStart('\\');
				if (invalidFileNameChars.Any(i => dirname.Contains(i)))
				{
					logger.DebugFormat("Skipping \"{0}\" from policy blacklisted directories because it's is not a valid Windows file/directory name.", dirname);
					continue;
				}
				directoryBlackList.Add(dirname);
			}
			return directoryBlackList;
		}

		private static IList<string> GetAbsolutePcPaths(this BackupBlacklist blackList)
		{
			var absolutePathBlackList = new List<string>();
			// Single requires exactly one PC entry among the absolute-path groups; zero or several
			// throw, and Convert wraps that exception.
			foreach (string dir in blackList.AbsolutePaths.Single(a => a.Type == PlatformType.Pc).AbsolutePath)
			{
				var dirname = dir;
				// This uses the path set, not the file-name set, so separators and a drive colon
				// such as "C:" are allowed here.
				if (invalidPathChars.Any(i => dirname.Contains(i)))
				{
					logger.DebugFormat("Skipping \"{0}\" from policy blacklisted directories because it's is not a valid Windows file/directory name.", dirname);
					continue;
				}

				// The character check above ran on the raw entry, so only text written in the
				// policy is checked, not what a variable such as %APPDATA% expands to.
				dirname = Environment.ExpandEnvironmentVariables(dirname);
				// A relative entry is resolved against the process's current directory. Malformed
				// input can make GetFullPath throw, which ends the whole conversion through
				// Convert's catch.
				dirname = System.IO.Path.GetFullPath(dirname);
				absolutePathBlackList.Add(dirname);
			}

			return absolutePathBlackList;

		}

		/// <summary>
		/// Single requires exactly one PC default set. Each item is expanded and then tested as a
		/// directory first, then as a file; a path that exists as neither is dropped, so the result
		/// depends on the machine it runs on.
		/// </summary>
		private static IList<IBackupSetItem> GetDefaultPcBackupSet(this BackupPolicy policy)
		{
			var defaultBackupSet = policy.DefaultBackupSet.Single(d => d.Type == PlatformType.Pc);
			var backupSetItems = new List<IBackupSetItem>();
			foreach (var item in defaultBackupSet.BackupSetItem)
			{
				var path = Environment.ExpandEnvironmentVariables(item);
				if (Directory.Exists(path))
				{
					backupSetItems.Add(new BackupSetItem
					{
						Path = path,
						IsDirectory = true,
						Type = BackupSetItemType.Include
					});
				}
				else if (File.Exists(path))
				{
					backupSetItems.Add(new BackupSetItem
					{
						Path = path,
						IsDirectory = false,
						Type = BackupSetItemType.Include
					});
				}

			}
			return backupSetItems;
		}

		#region Fields

		/// <summary>
		/// Written only in the static constructor; both arrays hold the platform's invalid
		/// characters minus '*' and '\\'.
		/// </summary>
		private static char[] invalidFileNameChars;
		private static char[] invalidPathChars;

		#endregion

		#region Classes

		/// <summary>
		/// Mutable IPolicy implementation that only Convert creates; the constructor gives every
		/// list property an empty list so a Policy built without values never exposes a null list.
		/// </summary>
		private class Policy : IPolicy
		{
			#region Constructors

			public Policy()
			{
				DirectoryBlackList = new List<string>();
				FileBlackList = new List<Regex>();
				AutomaticDeleteAvailableSettings = new List<int>();
				DefaultBackupSetNodes = new List<IBackupSetItem>();
				AbsolutePathBlackList = new List<string>();

			}

			#endregion

			#region IPolicy Members

			public bool BlackListExternalDrives { get; set; }
			public bool BlackListHidden { get; set; }
			public bool BlackListNetwork { get; set; }
			public bool BlackListSystem { get; set; }
			public IList<string> DirectoryBlackList { get; set; }
			public IList<Regex> FileBlackList { get; set; }
			public IList<string> AbsolutePathBlackList { get; set; }
			public long MaxFileSize { get; set; }
			public long MaxUploadLimit { get; set; }
			public long MaxDownloadLimit { get; set; }
			public bool RealTimeBackupAvailible { get; set; }
			public bool AutomaticDeleteDefaultValue { get; set; }
			public bool AutomaticDeleteCanUserChange { get; set; }
			public IList<int> AutomaticDeleteAvailableSettings { get; set; }
			public IList<IBackupSetItem> DefaultBackupSetNodes { get; set; }

			#endregion
		}

		/// <summary>
		/// Created only by GetDefaultPcBackupSet, which sets Type to Include every time.
		/// </summary>
		private class BackupSetItem : IBackupSetItem
		{
			public bool IsDirectory { get; set; }
			public string Path { get; set; }
			public BackupSetItemType Type { get; set; }
		}

		#endregion

		#endregion


	}
}
