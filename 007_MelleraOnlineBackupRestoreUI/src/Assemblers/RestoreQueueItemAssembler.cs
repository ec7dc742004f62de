/*
 * Flattens the checked part of a remote item tree into restore queue items with local paths under
 * a destination folder. The static Convert first skips any chain of single selected directories
 * and works out the remote path prefix to drop; the instance Convert then walks depth-first,
 * emitting each item before its descendants. Paths of 248 characters or more are moved into a
 * numbered folder, and every path must resolve inside the destination or an InvalidDataException
 * is thrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using log4net;

using Mellera.Api4.Wrapper.Entities;
using Mellera.OnlineBackup.BaseResources;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.RestoreUI.Entities;

namespace Mellera.OnlineBackup.RestoreUI.Assemblers
{
	public class RestoreQueueItemAssembler
	{
		/// <summary>
		/// Shared across the whole recursive walk, so each long path gets its own folder number 1,
		/// 2, 3 and so on.
		/// </summary>
		private int m_TooLongPathCounter;

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string DestinationPath { get; set; }
		private string PathToRationalise { get; set; }

		private BackupClient BackupClient { get; set; }

		private RestoreQueueItemAssembler(string destinationPath, BackupClient backupClient, string pathToRationalise)
		{
			DestinationPath = destinationPath;
			PathToRationalise = pathToRationalise;
			BackupClient = backupClient;
		}
		/// <summary>
		/// remoteItems must not be empty, because GetStringToRationalise calls First() on it.
		/// </summary>
		public static IEnumerable<IRestoreWizardQueueItem> Convert(IEnumerable<IRemoteItem> remoteItems, string destinationPath, BackupClient backupClient)
		{			
			var rationalisedRemoteItems = RationaliseRemoteItems(remoteItems);

			var pathToRationalise = GetStringToRationalise(remoteItems);

			var restoreQueueItemAssembler = new RestoreQueueItemAssembler(destinationPath, backupClient, pathToRationalise);

			return restoreQueueItemAssembler.Convert(rationalisedRemoteItems);

		}

		private IEnumerable<IRestoreWizardQueueItem> Convert(IEnumerable<IRemoteItem> remoteItems)
		{
			var restoreQueueItems = new List<IRestoreWizardQueueItem>();
			foreach (var remoteItem in remoteItems)
			{
				// An unchecked item is skipped together with its whole subtree; checked and
				// partial (null) items are queued.
				if (remoteItem.IsChecked == false)
					continue;

				var localPath = GetLocalPath(DestinationPath, remoteItem.FullName);
				var intendedLocalPath = localPath;

				if (localPath.Length >= 248)
				{
					m_TooLongPathCounter++;
					localPath = EnsureWithinDestination(DestinationPath, System.IO.Path.Combine(DestinationPath, PhraseHelper.RestoreWizard_PathsTooLongFolderName, m_TooLongPathCounter.ToString(), System.IO.Path.GetFileName(remoteItem.FullName)));

					logger.Debug($"Long path rationalized: Intended path: \"{intendedLocalPath}\" New path: \"{localPath}\"");
				}

				var restoreQueueItem = new RestoreQueueItem
				{
					RemoteId = remoteItem.RemoteId,
					LocalPath = localPath,
					IntendedLocalPath = intendedLocalPath,
					IsDirectory = remoteItem.IsDirectory,
					ModifyDate = remoteItem.ModifyDate,
					Size = remoteItem.Size,
					LicenseId = BackupClient.Id
				};
				restoreQueueItems.Add(restoreQueueItem);
				// Recursing on the same instance shares the counter and the prefix with every
				// level.
				restoreQueueItems.AddRange(Convert(remoteItem.Children));
			}
			return restoreQueueItems;
		}

		/// <summary>
		/// Uses the same loop as RationaliseRemoteItems, so the prefix matches the level of the
		/// items returned. Example: only /A selected, inside it only /A/B, which has two selected
		/// children, gives "/A/B".
		/// </summary>
		private static string GetStringToRationalise(IEnumerable<IRemoteItem> remoteItems)
		{
			var result = remoteItems.First().Parent != null ? remoteItems.First().Parent.FullName : string.Empty;
			while (remoteItems.Count(r => r.IsChecked != false) == 1 && remoteItems.Single(r => r.IsChecked != false).IsDirectory)
			{
				var singleSelectedRemoteItem = remoteItems.Where(r => r.IsChecked != false).First();
				result = singleSelectedRemoteItem.FullName;
				remoteItems = singleSelectedRemoteItem.Children;
			}
			return result;
		}

		/// <summary>
		/// Descends while exactly one item is checked or partial and it is a directory, returning
		/// that directory's children; an empty set is returned unchanged.
		/// </summary>
		private static IEnumerable<IRemoteItem> RationaliseRemoteItems(IEnumerable<IRemoteItem> remoteItems)
		{
			var result = remoteItems;
			while (result.Count(r => r.IsChecked != false) == 1 && result.Single(r => r.IsChecked != false).IsDirectory)
			{
				result = result.Single(r => r.IsChecked != false).Children;
			}
			return result;
		}

		/// <summary>
		/// Example: prefix "/A/B" and remote "/A/B/C/d.txt" give "C\d.txt", combined with the
		/// destination folder.
		/// </summary>
		private string GetLocalPath(string destinationPath, string remotePath)
		{
            if (remotePath.StartsWith(PathToRationalise))
            {
				remotePath = remotePath.Substring(PathToRationalise.Length);
            }

			return EnsureWithinDestination(destinationPath, System.IO.Path.Combine(destinationPath, remotePath.Trim('/').Replace('/', '\\')));
		}

		private static string EnsureWithinDestination(string destinationPath, string localPath)
		{
			// A trailing separator is added to both paths so "C:\Out" is not a prefix match for
			// "C:\Output"; an empty destination means the current directory.
			var basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(destinationPath) ? "." : destinationPath).TrimEnd('\\', '/') + "\\";
			var fullPath = System.IO.Path.GetFullPath(localPath).TrimEnd('\\', '/') + "\\";
			if (!fullPath.StartsWith(basePath, System.StringComparison.OrdinalIgnoreCase))
			{
				throw new System.IO.InvalidDataException($"Remote item path \"{localPath}\" resolves outside the destination folder \"{destinationPath}\".");
			}
			// The path is returned as given, not in its normalized full form.
			return localPath;
		}

		private class RestoreQueueItem : IRestoreWizardQueueItem
		{
			/// <summary>
			/// Has only a getter, so it stays 0 on every item built here.
			/// </summary>
			public int Id { get; }
			public System.Guid RemoteId { get; set; }
			public bool IsDirectory { get; set; }
			public System.Guid LicenseId { get; set; }
			public string LocalPath { get; set; }
			public string IntendedLocalPath { get; set; }
			public System.DateTime ModifyDate { get; set; }
			public long Size { get; set; }
		}
	}
}
