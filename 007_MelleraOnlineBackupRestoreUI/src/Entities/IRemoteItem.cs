/*
 * Contract for a node of the remote backup tree: read-only metadata and links, a settable
 * tri-state IsChecked, and UpdateCheckedState to recompute it from children.
 */
using System;
using System.Collections.Generic;

namespace Mellera.OnlineBackup.RestoreUI.Entities
{
	public interface IRemoteItem
	{
		Guid RemoteId { get; }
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
}
