/*
 * Builds a browsable tree of remote backup items from an XML listing in which directories
 * (Root/Dirs/D) carry their parent id in P and files (Root/Files/F) carry their directory id in D.
 * Both node sets are first grouped by that id, then Convert finds the directory whose P is
 * Guid.Empty and recursively builds its contents, giving each item a link to its parent. The
 * nested RemoteItem keeps a tri-state check mark: a definite value is pushed down to all children,
 * and a change is reported upward so the parent recomputes its own state from its children.
 */
using System.Collections.Generic;
using System.Xml;

using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.RestoreUI.Entities;


namespace Mellera.OnlineBackup.RestoreUI.Assemblers
{
	public class RemoteItemAssembler
	{
		/// <summary>
		/// Returns null when no directory has P equal to Guid.Empty; otherwise returns the contents
		/// of that root directory rather than the root itself, so top-level items have a null
		/// Parent.
		/// </summary>
		public static IEnumerable<IRemoteItem> Convert(XmlDocument remoteFilesXmlDoc)
		{
			IEnumerable<IRemoteItem> remoteItems = null;

			// Both lookups are built once, so the recursive walk finds each directory's children
			// by id instead of querying the XML again.
			var dirDict = GetDirectoryDictionary(remoteFilesXmlDoc);
			var fileDict = GetFileDictionary(remoteFilesXmlDoc);

			var rootDirXmlPath = string.Format("Root/Dirs/D[@P=\"{0}\"]", System.Guid.Empty);
			var rootDirXmlNode = remoteFilesXmlDoc.SelectSingleNode(rootDirXmlPath);

			if (rootDirXmlNode != null)
			{
				remoteItems = GetRemoteItemFromDirectoryId(new System.Guid(rootDirXmlNode.Attributes["I"].Value), dirDict, fileDict);
			}

			return remoteItems;
		}

		/// <summary>
		/// Groups every D node under its P attribute; a node without P gives a
		/// NullReferenceException on .Value and a malformed id gives a FormatException.
		/// </summary>
		private static Dictionary<System.Guid, List<XmlNode>> GetDirectoryDictionary(XmlDocument xml)
		{
			var dict = new Dictionary<System.Guid, List<XmlNode>>();
			foreach (XmlNode dirNode in xml.SelectNodes("Root/Dirs/D"))
			{
				var parentDirIdValue = dirNode.SelectSingleNode("attribute::P").Value;
				var parentDirId = new System.Guid(parentDirIdValue);

				if (dict.ContainsKey(parentDirId))
				{
					dict[parentDirId].Add(dirNode);
				}
				else
				{
					var childDirs = new List<XmlNode>();
					childDirs.Add(dirNode);
					dict.Add(parentDirId, childDirs);
				}
			}
			return dict;
		}

		/// <summary>
		/// Same grouping for F nodes, keyed by their D attribute, so a directory's files can be
		/// fetched by its id.
		/// </summary>
		private static Dictionary<System.Guid, List<XmlNode>> GetFileDictionary(XmlDocument xml)
		{
			var dict = new Dictionary<System.Guid, List<XmlNode>>();
			foreach (XmlNode fileNode in xml.SelectNodes("Root/Files/F"))
			{
				var directoryIdValue = fileNode.SelectSingleNode("attribute::D").Value;
				var directoryId = new System.Guid(directoryIdValue);

				if (dict.ContainsKey(directoryId))
				{
					dict[directoryId].Add(fileNode);
				}
				else
				{
					var files = new List<XmlNode>();
					files.Add(fileNode);
					dict.Add(directoryId, files);
				}
			}
			return dict;
		}

		/// <summary>
		/// Directories come before files, each kept in document order. Example: root id R,
		/// directory A with P=R, file f with D=A gives [A], with A.Children=[f], f.Parent=A and
		/// f.FullName "/A/f".
		/// </summary>
		private static IEnumerable<IRemoteItem> GetRemoteItemFromDirectoryId(System.Guid directoryId, Dictionary<System.Guid, List<XmlNode>> dirs, Dictionary<System.Guid, List<XmlNode>> files, IRemoteItem parent = null)
		{
			var remoteItems = new List<IRemoteItem>();

			List<XmlNode> dirXmlNodeList;
			if (dirs.TryGetValue(directoryId, out dirXmlNodeList))
			{
				foreach (var dirXmlNode in dirXmlNodeList)
				{
					var remoteId = new System.Guid(dirXmlNode.Attributes["I"].Value);

					var name = dirXmlNode.Attributes["N"].Value;

					var modifyDate = System.DateTime.Parse(dirXmlNode.Attributes["M"].Value);

					var remoteItem = new RemoteItem
					{
						RemoteId = remoteId,
						Name = name,
						ModifyDate = modifyDate,
						IsDirectory = true,
						Parent = parent
					};
					// Children are assigned after construction because each child needs this item
					// as its Parent; a cycle in the P ids would recurse without end.
					remoteItem.Children = GetRemoteItemFromDirectoryId(remoteId,dirs, files, remoteItem);
					remoteItems.Add(remoteItem);
				}
			}

			List<XmlNode> fileXmlNodeList;
			if (files.TryGetValue(directoryId, out fileXmlNodeList))
			{
				foreach (var fileXmlNode in fileXmlNodeList)
				{
					var remoteId = new System.Guid(fileXmlNode.Attributes["I"].Value);

					var name = fileXmlNode.Attributes["N"].Value;

					var size = System.Int64.Parse(fileXmlNode.Attributes["S"].Value);

					var modifyDate = System.DateTime.Parse(fileXmlNode.Attributes["M"].Value);

					var remoteItem = new RemoteItem
					{
						RemoteId = remoteId,
						Name = name,
						Size = size,
						ModifyDate = modifyDate,
						IsDirectory = false,
						Parent = parent
					};
					remoteItems.Add(remoteItem);
				}
			}

			return remoteItems;
		}

		private class RemoteItem : NotificationObject, IRemoteItem
		{
			public System.Guid RemoteId { get; set; }

			private string m_Name;
			public string Name
			{
				get { return m_Name; }
				set
				{
					if (m_Name == value) return;
					RaisePropertyChanging(() => Name);
					m_Name = value;
					RaisePropertyChanged(() => Name);
				}
			}

			public string FullName
			{
				get
				{
					// Rebuilt from the parent chain on every read; a top-level item gives "/" +
					// Name, e.g. "/Docs/a.txt".
					return (Parent != null ? Parent.FullName + "/" : "/") + Name;
				}
			}

			public bool IsDirectory { get; set; }

			private IRemoteItem m_Parent;
			public IRemoteItem Parent
			{
				get { return m_Parent; }
				set
				{
					if (m_Parent == value) return;
					RaisePropertyChanging(() => Parent);
					m_Parent = value;
					RaisePropertyChanged(() => Parent);
				}
			}

			/// <summary>
			/// Starts as an empty list, so files and empty directories enumerate no children.
			/// </summary>
			private IEnumerable<IRemoteItem> m_Children = new List<IRemoteItem>();
			public IEnumerable<IRemoteItem> Children
			{
				get { return m_Children; }
				set
				{
					if (m_Children == value) return;
					RaisePropertyChanging(() => Children);
					m_Children = value;
					RaisePropertyChanged(() => Children);
				}
			}

			/// <summary>
			/// Every item starts checked, so the whole tree is selected until the user clears parts
			/// of it.
			/// </summary>
			private bool? m_IsChecked = true;

			public bool? IsChecked
			{
				get { return m_IsChecked; }
				set
				{
					if (m_IsChecked == value) return;
					RaisePropertyChanging(() => IsChecked);
					m_IsChecked = value;
					
					// Only true or false is cascaded; null, the partial state set by
					// UpdateCheckedState, leaves the children's mixed states intact.
					if(m_IsChecked == true || m_IsChecked == false)
					{ 
						foreach (var child in Children)
							child.IsChecked = value;
					}

					// During a downward cascade the parent already holds the same value, so this
					// skips the recompute; it fires only for a change made directly on a child.
					if (Parent != null && Parent.IsChecked != IsChecked)
					{
						Parent.UpdateCheckedState();
					}

					RaisePropertyChanged(() => IsChecked);
				}
			}

			public long Size { get; set; }

			public System.DateTime ModifyDate { get; set; }


			/// <summary>
			/// Any partial child makes this partial; all checked gives true; checked mixed with
			/// unchecked gives null. Example: children true, false gives null. Setting IsChecked
			/// here can recompute further ancestors in turn.
			/// </summary>
			public void UpdateCheckedState()
			{
				var checkedCount = 0;
				var uncheckedCount = 0;
				var partialCheckedCount = 0;

				foreach (var child in Children)
				{
					if (child.IsChecked == false)
						uncheckedCount++;
					else if (child.IsChecked == true)
						checkedCount++;
					else
						partialCheckedCount++;
				}

				if (partialCheckedCount > 0)
				{
					IsChecked = null;
					return;
				}

				if (checkedCount > 0 && uncheckedCount == 0)
				{
					IsChecked = true;
					return;
				}

				if (checkedCount > 0)
				{
					IsChecked = null;
					return;
				}

				// All children unchecked clears the parent; with no children nothing changes.
				if(uncheckedCount > 0)
				{
					IsChecked = false;
				}
			}

			public override string ToString()
			{
				return Name;
			}
		}
	}
}
