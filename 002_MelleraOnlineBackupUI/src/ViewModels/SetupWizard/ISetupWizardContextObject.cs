/*
 * Collects what the setup wizard gathers: account name, license, backup set and schedule, and the
 * automatic-delete flag with its selected setting number. It also holds the policy and whether to
 * start the restore client.
 */
using Mellera.OnlineBackup.Common.Entities;
using System;

namespace Mellera.OnlineBackup.UI.ViewModels.SetupWizard
{
    public interface ISetupWizardContextObject
    {
        string Username { get; set; }

        string LicenseName { get; set; }

        Guid BackupLicenseId { get; set; }

        IBackupSet BackupSet { get; set; }

        IBackupSchedule BackupSchedule { get; set; }

        bool IsAutomaticDeleteActive { get; set; }

        int SelectedAutomaticDeleteSetting { get; set; }

        IPolicy Policy { get; set; }

        bool StartRestoreClient { get; set; }
    }
}
