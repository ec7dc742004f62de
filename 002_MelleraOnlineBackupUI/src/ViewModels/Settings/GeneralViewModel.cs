/*
 * Holds the general settings tab: values are read into bindable properties on load and written
 * back on save, each compared with what the application helper stores now so only changed values
 * are written. The policy from the backup clients service decides which automatic-delete options
 * exist and whether the user may change them, and it is passed to the helper whenever the
 * automatic-delete values are read. A debug-mode change is applied to the logger at once, and an
 * automatic-delete change is announced on the message bus. It also zips the log files to the
 * desktop and empties the file lists, announcing each emptied list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.CommonUI.Helpers;

namespace Mellera.OnlineBackup.UI.ViewModels.Settings
{
    /// <summary>
    /// General tab: autostart, notifications, debug log, upload limit and automatic delete; also
    /// creates a log file for support and empties the file queues.
    /// </summary>
    public class GeneralViewModel : ViewModelBase, ISettingsSubViewModel
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IMessageBus m_MessageBus;
        /// <summary>
        /// Source of the policy that limits the automatic-delete options.
        /// </summary>
        private readonly IBackupClientsService m_BackupClientsService;

        private bool m_AutoStart;
        private bool m_ShowNotifications;
        private bool m_DebugMode;
        private int m_UploadLimit;
        private bool m_IsAutomaticDeleteActive;
        private bool m_AutomaticDeleteCanUserChange;
        private IList<int> m_AutomaticDeleteSettings = new List<int>();
        private int m_SelectedAutomaticDeleteSetting;

        public GeneralViewModel(IApplicationHelper applicationHelper, IMessageBus messageBus, IBackupClientsService backupClientsService)
        {
            m_ApplicationHelper = applicationHelper;
            m_MessageBus = messageBus;
            m_BackupClientsService = backupClientsService;
        }

        public bool AutoStart
        {
            get { return m_AutoStart; }
            set
            {
                m_AutoStart = value;
                RaisePropertyChanged(() => AutoStart);
            }
        }

        public bool ShowNotifications
        {
            get { return m_ShowNotifications; }
            set
            {
                m_ShowNotifications = value;
                RaisePropertyChanged(() => ShowNotifications);
            }
        }

        public bool DebugMode
        {
            get { return m_DebugMode; }
            set
            {
                m_DebugMode = value;
                RaisePropertyChanged(() => DebugMode);
            }
        }

        /// <summary>
        /// The user's upload limit in KB/s; 0 means only the policy's limit applies.
        /// </summary>
        public int UploadLimit
        {
            get { return m_UploadLimit; }
            set
            {
                m_UploadLimit = value;
                RaisePropertyChanged(() => UploadLimit);
            }
        }

        public bool IsAutomaticDeleteActive
        {
            get { return m_IsAutomaticDeleteActive; }
            set
            {
                m_IsAutomaticDeleteActive = value;
                RaisePropertyChanged(() => IsAutomaticDeleteActive);
            }
        }

        public bool AutomaticDeleteCanUserChange
        {
            get { return m_AutomaticDeleteCanUserChange; }
            set
            {
                m_AutomaticDeleteCanUserChange = value;
                RaisePropertyChanged(() => AutomaticDeleteCanUserChange);
            }
        }

        /// <summary>
        /// The numbers of days a deserted file may be kept, as the policy offers them.
        /// </summary>
        public IList<int> AutomaticDeleteSettings
        {
            get { return m_AutomaticDeleteSettings; }
            set
            {
                m_AutomaticDeleteSettings = value;
                RaisePropertyChanged(() => AutomaticDeleteSettings);
            }
        }

        public int SelectedAutomaticDeleteSetting
        {
            get { return m_SelectedAutomaticDeleteSetting; }
            set
            {
                m_SelectedAutomaticDeleteSetting = value;
                RaisePropertyChanged(() => SelectedAutomaticDeleteSetting);
            }
        }

        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            // The policy is fetched first because the automatic-delete reads below need it.
            var policy = (await m_BackupClientsService.GetPolicyAsync(cancellationToken)).ToPolicy();

            AutoStart = await m_ApplicationHelper.GetAutoStartAsync(cancellationToken);
            ShowNotifications = await m_ApplicationHelper.GetShowNotificationAsync(cancellationToken);
            DebugMode = await m_ApplicationHelper.GetDebugModeAsync(cancellationToken);
            UploadLimit = await m_ApplicationHelper.GetUploadLimitAsync(cancellationToken);
            AutomaticDeleteCanUserChange = policy.AutomaticDeleteCanUserChange;
            // The options are set before the selected value, so a bound selector already holds the
            // choices when the selection arrives.
            AutomaticDeleteSettings = policy.AutomaticDeleteAvailableSettings;
            IsAutomaticDeleteActive = await m_ApplicationHelper.GetIsAutomaticDeleteActiveAsync(policy, cancellationToken);
            SelectedAutomaticDeleteSetting = await m_ApplicationHelper.GetSelectedAutomaticDeleteSettingAsync(policy, cancellationToken);
        }

        /// <summary>
        /// Writes only the values that changed. A change of the automatic-delete settings is
        /// published so the delete job is rescheduled.
        /// </summary>
        public async Task SaveImplementationAsync(CancellationToken cancellationToken = default)
        {
            // Fetched again rather than kept from loading, so the comparisons below use the same
            // policy-based reads as a fresh load.
            var policy = (await m_BackupClientsService.GetPolicyAsync(cancellationToken)).ToPolicy();

            // Each value is compared with what is stored now rather than with what was loaded, so
            // a setting toggled and toggled back writes nothing.
            if (AutoStart != await m_ApplicationHelper.GetAutoStartAsync(cancellationToken))
                await m_ApplicationHelper.SetAutostartAsync(AutoStart, cancellationToken);

            if (ShowNotifications != await m_ApplicationHelper.GetShowNotificationAsync(cancellationToken))
                await m_ApplicationHelper.SetShowNotificationAsync(ShowNotifications, cancellationToken);

            if (DebugMode != await m_ApplicationHelper.GetDebugModeAsync(cancellationToken))
            {
                await m_ApplicationHelper.SetDebugModeAsync(DebugMode, cancellationToken);
                // Applies the new debug setting to the logger's root level in this process right
                // after it is stored.
                AppHelper.UpdateLoggerRootLevel(DebugMode, m_ApplicationHelper);
            }

            if (UploadLimit != await m_ApplicationHelper.GetUploadLimitAsync(cancellationToken))
                await m_ApplicationHelper.SetUploadLimitAsync(UploadLimit, cancellationToken);

            // The two automatic-delete values count as one change: if either differs, both are
            // written and a single message is published. For example, stored active with 30 days
            // and the user picking 60 writes both and logs "Automatic delete changed to True, 60
            // days."
            if (IsAutomaticDeleteActive != await m_ApplicationHelper.GetIsAutomaticDeleteActiveAsync(policy, cancellationToken)
                || SelectedAutomaticDeleteSetting != await m_ApplicationHelper.GetSelectedAutomaticDeleteSettingAsync(policy, cancellationToken))
            {
                await m_ApplicationHelper.SetIsAutomaticDeleteActiveAsync(IsAutomaticDeleteActive, cancellationToken);
                await m_ApplicationHelper.SetSelectedAutomaticDeleteSettingAsync(SelectedAutomaticDeleteSetting, cancellationToken);
                logger.InfoFormat("Automatic delete changed to {0}, {1} days.", IsAutomaticDeleteActive, SelectedAutomaticDeleteSetting);
                m_MessageBus.OnDeleteSettingsChanged.Publish(new EmptyMessage());
            }
        }

        /// <summary>
        /// Puts a copy of the log files in a zip file on the desktop, where the user can find it
        /// for support. Returns its full name, or null when it could not be made.
        /// </summary>
        public async Task<string> CreateLogFileAsync()
        {
            try
            {
                // Marks the view model working; the finally block completes the work on success
                // and failure alike.
                OnViewModelWorking();

                var logDirectory = m_ApplicationHelper.GetLocalAppDataDirectory();
                var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                // The name carries the local time to the second; ZipFile.Open in Create mode
                // throws when the file already exists, so two calls within one second end in the
                // catch below and return null.
                var fileName = Path.Combine(desktop, string.Format("OnlineBackupLog_{0:yyyyMMdd_HHmmss}.zip", DateTime.Now));

                // Copying runs on a pool thread so the window stays responsive while the archive
                // is written.
                await Task.Run(() =>
                {
                    using (var zip = ZipFile.Open(fileName, ZipArchiveMode.Create))
                    {
                        // Only files ending in .log at the top of the directory are taken;
                        // subfolders are not searched.
                        foreach (var logFile in Directory.GetFiles(logDirectory, "*.log"))
                        {
                            // The current log is held open by the logger, so it is read with
                            // shared access.
                            using (var source = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            using (var target = zip.CreateEntry(Path.GetFileName(logFile)).Open())
                            {
                                source.CopyTo(target);
                            }
                        }
                    }
                });

                logger.InfoFormat("Log file created: {0}", fileName);
                return fileName;
            }
            catch (Exception ex)
            {
                OnViewModelError(ex);
                return null;
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }

        /// <summary>
        /// Empties the upload queue, the blacklist and the deserted files, and tells whoever
        /// listens to those lists.
        /// </summary>
        public async Task EmptyQueuesImplementation()
        {
            // With CancellationToken.None the emptying cannot be cancelled once started.
            await m_ApplicationHelper.EmptyFileListsAsync(CancellationToken.None);
            logger.Info("File queues emptied by the user.");
            // The three messages go out only after the lists are emptied, so a listener reading
            // the lists on the message sees them already empty.
            m_MessageBus.OnUploadQueueChanged.Publish(new EmptyMessage());
            m_MessageBus.OnBlackListChanged.Publish(new EmptyMessage());
            m_MessageBus.OnDesertedFileListChanged.Publish(new EmptyMessage());
        }
    }
}
