/*
 * Exposes settings read for migration: account credentials, license, selected backup items,
 * schedule and automatic-delete choice. The nullable members may be absent, and GetBackupSet
 * returns a backup set.
 */
using Mellera.OnlineBackup.Common.Entities;
using System;
using System.Collections.Generic;

namespace Mellera.OnlineBackup.UI.Entities
{
    public interface ISettingsMigrationObject
    {
        string Username { get; }

        string Password { get; }

        string LicenseName { get; }

        Guid? LicenseId { get; }

        IReadOnlyList<IBackupSetItem> BackupSetNodes { get; }

        IBackupSchedule BackupSchedule { get; }

        bool? IsAutomaticDeleteActive { get; }

        IBackupSet GetBackupSet();
    }
}
