/*
 * Declares the backup-set interfaces and the Include/Exclude item type. Included and Excluded are
 * aliases with the same values as Include and Exclude.
 */
using System;
using System.Collections.Generic;
using Mellera.Api4.Wrapper.Entities;

namespace Mellera.OnlineBackup.Common.Entities
{
	public enum BackupSetItemType
	{
		Include,
		Exclude,
		Included = Include,
		Excluded = Exclude
	}

	/// <summary>
	/// A backup set keeps its included and excluded items as two separate sequences, plus a
	/// LastStatus from the API wrapper and the time of its last scan.
	/// </summary>
	public interface IBackupSet
	{
		int Id { get; }
        Guid LicenseId { get; }
		string Name { get; }
        IEnumerable<IBackupSetItem> IncludedPaths { get; }
        IEnumerable<IBackupSetItem> ExcludedPaths { get; }
		LastStatus LastStatus { get; }
		DateTime LastScan { get; }
	}

	public interface IBackupSetItem
	{
		string Path { get; }
		bool IsDirectory { get; }
		BackupSetItemType Type { get; }
	}
}
