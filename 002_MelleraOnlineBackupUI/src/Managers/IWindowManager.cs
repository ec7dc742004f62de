/*
 * Extends the base window manager with this application's dialogs: settings and event windows
 * opened on a chosen tab, backup cleanup, license recreation, a no-free-licenses notice and backup
 * set editing. Each call takes an owner window and an optional cancellation token and returns a
 * task.
 */
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.CommonUI.Managers;
using static Mellera.OnlineBackup.UI.Views.EventWindow;
using static Mellera.OnlineBackup.UI.Views.RecreateLicense;
using static Mellera.OnlineBackup.UI.Views.Settings;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Mellera.OnlineBackup.UI.Managers
{
    public interface IWindowManager : IWindowManagerBase
    {
        public Task ShowSettingsDialog(Window owner, SettingsTab activeTab = SettingsTab.BackupSet, CancellationToken cancellationToken = default);

        public Task ShowEventWindowDialog(Window owner, EventTab activeTab = EventTab.History, CancellationToken cancellationToken = default);

        public Task ShowCleanBackupDialog(Window owner, CancellationToken cancellationToken = default);

        public Task<RecreateLicenseDialogResult> ShowRecreateLicenseDialog(Window owner, CancellationToken cancellationToken = default);

        public Task ShowNoFreeLicensesDialogAsync(Window owner, CancellationToken cancellationToken = default);

        /// <summary>
        /// The result is nullable, so callers must handle a null backup set as well as a returned
        /// one.
        /// </summary>
        public Task<IBackupSet?> ShowEditBackupSetDialogAsync(Window owner, IBackupSet backupSet, CancellationToken cancellationToken = default);
    }
}
