/*
 * Flattens a remote file tree (Root with Dirs and Files) into one list of IResourceItem sorted by
 * full path. Each directory and file gets a full path built by walking its parent chain through
 * GetAncestorName. That walk caches resolved ancestor paths in a dictionary shared across the
 * whole conversion, so each directory is looked up only once. The first path segment is treated as
 * a drive letter and gets a colon inserted after it. Timestamps are marked as UTC, and directories
 * always carry the Directory attribute. Directories with no parent are not emitted. Cancellation
 * is checked after every item, and a cancelled request throws and discards the partial list.
 */
using Mellera.OnlineBackup.Common.Entities;

using Mellera.Api4.Wrapper.Entities;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Mellera.OnlineBackup.Common.Extensions
{
	public static class ExtensionsToFileList
	{

		public static IList<IResourceItem> ToResourceItemList(this Root fileList, CancellationToken cancellationToken)
		{
			IList<IResourceItem> result = new List<IResourceItem>();

			IDictionary<Guid, string> pathDictionary = new Dictionary<Guid, string>();

			foreach (ResourceDir dir in fileList.Dirs)
			{
				Guid parentId = dir.ParentId;
				
				// Entries without a parent are tree roots; they only serve as ancestors and
				// produce no item.
				if (parentId == Guid.Empty)
					continue;

				Guid id = dir.Id;
				string name = dir.Name;
				DateTime created = DateTime.SpecifyKind(dir.Created, DateTimeKind.Utc);
				DateTime modified = DateTime.SpecifyKind(dir.Modified, DateTimeKind.Utc);
				DateTime accessed = DateTime.SpecifyKind(dir.Accessed, DateTimeKind.Utc);
				FileAttributes attributes = (FileAttributes)dir.Attribute;
				// Forces the Directory flag whatever the stored attribute value, so consumers can
				// tell folders by attributes.
				attributes |= FileAttributes.Directory;
				
				var fullPath = Path.Combine(GetAncestorName(parentId, fileList.Dirs, pathDictionary), name);
				// If the top directory has an empty name, its child "C" resolves to "C", which
				// equals its name, so both path and name become "C:\". A grandchild "Users"
				// resolves to "C\Users" and becomes "C:\Users".
				if (name.Equals(fullPath))
				{
					fullPath = name.Insert(1, ":\\");
					name = fullPath;
				}
				else
				{
					fullPath = fullPath.Insert(1, ":");
				}

				ResourceItem remoteItem = new ResourceItem(id, fullPath, name, created, modified, accessed, attributes, 0);
				result.Add(remoteItem);

				cancellationToken.ThrowIfCancellationRequested();
			}

			foreach (ResourceFile file in fileList.Files)
			{
			    Guid id = file.Id;
				Guid parentId = file.DirectoryId;
				string name = file.Name;
				long size = file.Size;
				
				DateTime created = DateTime.SpecifyKind(file.Created, DateTimeKind.Utc);
				DateTime modified = DateTime.SpecifyKind(file.Modified, DateTimeKind.Utc);
				DateTime accessed = DateTime.SpecifyKind(file.Accessed, DateTimeKind.Utc);
				FileAttributes attributes = (FileAttributes)file.Attribute;
				
				var fullPath = Path.Combine(GetAncestorName(parentId, fileList.Dirs, pathDictionary), name);
				fullPath = fullPath.Insert(1, ":");


				ResourceItem remoteItem = new ResourceItem(id, fullPath, name, created, modified, accessed, attributes, size);
				result.Add(remoteItem);

				cancellationToken.ThrowIfCancellationRequested();
			}

			// Returns a new list ordered by FullPath; the unsorted list built above is not
			// returned.
			return result.OrderBy(ri => ri.FullPath).ToList();
		}

		/// <summary>
		/// Builds the path of a directory id by recursing to its parent first, without the drive
		/// colon, which callers insert. An empty id yields an empty string. A directory with an
		/// empty name also yields an empty string, which cuts off everything above it, and is not
		/// cached. Single throws when the id is missing or appears more than once.
		/// </summary>
		private static string GetAncestorName(Guid parentId, IEnumerable<ResourceDir> remoteDirs, IDictionary<Guid, string> pathDictionary)
		{
			string ancestorPath = string.Empty;
			if (pathDictionary.ContainsKey(parentId))
			{
				ancestorPath = pathDictionary[parentId];
			}
			else if (!parentId.Equals(Guid.Empty))
			{
				var resourceDir = remoteDirs.Single(r => r.Id == parentId);
				var grandParentId = resourceDir.ParentId;

				var name = resourceDir.Name;

				if (!name.Equals(string.Empty))
				{
					ancestorPath = Path.Combine(ancestorPath, GetAncestorName(grandParentId, remoteDirs, pathDictionary));
					ancestorPath = Path.Combine(ancestorPath, name);
					pathDictionary.Add(parentId, ancestorPath);
				}
			}

			return ancestorPath;
		}

		#region Nested Types

		public interface IRemoteItem
		{
			Guid Id { get;}
			string Name { get; }
			string FullName { get; }
			bool IsDirectory { get; }
			long Size { get; }
			DateTime ModifyDate { get; }
			IEnumerable<IRemoteItem> Children { get; }
			IRemoteItem Parent { get; }
			bool? IsChecked { get; set; }
			void UpdateCheckedState();
		}

		class ResourceItem : IResourceItem
		{
			public ResourceItem(Guid id, string fullPath, string name, DateTime created, DateTime modified, DateTime accessed, FileAttributes attributes, long size)
			{
				// An access time at or before the FILETIME epoch counts as unset and is replaced
				// by the later of created and modified. For example, created 10:00 and modified
				// 12:00 give 12:00.
				if (accessed <= DateTime.FromFileTimeUtc(0))
				{
					accessed = (created > modified) ? created : modified;
				}

				RemoteId = id;
				FullPath = fullPath;
				Name = name;
				Created = created;
				Modified = modified;
				Accessed = accessed;
				Attributes = attributes;
				Size = size;

				BlackListReason = Enumerators.BlackListReason.None;
			}

			public DateTime Accessed { get; private set; }

			public FileAttributes Attributes{ get; private set; }

			public DateTime Created { get; private set; }

			public string FullPath { get; private set; }

			public Guid RemoteId { get; private set; }

			public Enumerators.BlackListReason BlackListReason { get; private set; }

			public DateTime Modified { get; private set; }
			
			public string Name { get; private set; }

			public long Size { get; private set; }

			
		}

		#endregion Nested Types
	}

}
