/*
 * Reads and writes the application's state, turning typed values into string rows and back through
 * a few private helpers. Those helpers handle bools, ints, GUIDs, enums, schedule times and
 * encrypted passwords. Every read and write passes through GetSettingAsync or SetSettingAsync,
 * which check the table first. Backup sets and file lists go through DAOs resolved at each call,
 * so no DAO is held across calls. The class also handles OS-facing work: the data folder, the
 * autostart Run-key entry, the UI culture, and starting the sibling main and restore programs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Ioc;
using Microsoft.Win32;

namespace Mellera.OnlineBackup.Common.Helpers
{
    /// <summary>
    /// Settings are kept in the AppSettings table, one key each, and the backup set in
    /// BackupSet/BackupSetItem. The DAOs are taken from the container when needed.
    /// </summary>
    public class ApplicationHelper : IApplicationHelper
    {
        /// <summary>
        /// Used only to log which program StartClient launches.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Executable base names; StartClient appends ".exe" and looks for them in this program's
        /// folder.
        /// </summary>
        private const string MainClientName = "MelleraOnlineBackup";
        private const string RestoreClientName = "MelleraOnlineBackupRestore";
        /// <summary>
        /// Format used to write the schedule time; GetBackupScheduleAsync parses it back with the
        /// invariant culture.
        /// </summary>
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// These strings are the row keys in AppSettings. Renaming one leaves values already saved
        /// under the old key unread.
        /// </summary>
        private const string DatabaseVersionKey = "DatabaseVersion";
        private const string UsernameKey = "Username";
        private const string TemporaryPasswordKey = "TmpPassword";
        private const string HostnameKey = "Hostname";
        private const string AccountIdKey = "AccountId";
        private const string RestoreLicenseIdKey = "RestoreLicenseId";
        private const string SupportUrlKey = "SupportUrl";
        private const string IsResourceOwnerFlowKey = "IsResourceOwnerFlow";
        private const string AutostartKey = "Autostart";
        private const string DebugModeKey = "DebugMode";
        private const string ShowNotificationKey = "ShowNotification";
        private const string UploadLimitKey = "UploadLimit";
        private const string DownloadLimitKey = "DownloadLimit";
        private const string IsAutomaticDeleteActiveKey = "IsAutomaticDeleteActive";
        private const string SelectedAutomaticDeleteSettingKey = "SelectedAutomaticDeleteSetting";
        private const string BackupScheduleIntervalKey = "BackupScheduleInterval";
        private const string BackupScheduleMounthDayKey = "BackupScheduleMounthDay";
        private const string BackupScheduleWeekDayKey = "BackupScheduleWeekDay";
        private const string BackupScheduleTimeKey = "BackupScheduleTime";
        private const string UseRealTimeBackupKey = "UseRealTimeBackup";
        private const string ProxySettingModeKey = "ProxySettingMode";
        private const string ProxyServerKey = "ProxyServer";
        private const string ProxyServerPortKey = "ProxyServerPort";
        private const string ProxyRequiresAuthKey = "ProxyRequiresAuth";
        private const string ProxyUsernameKey = "ProxyUsername";
        private const string ProxyPasswordKey = "ProxyPassword";

        /// <summary>
        /// Source of the data folder names, the branding passed to child processes, and the Run-key
        /// value name.
        /// </summary>
        private readonly IConfigurationHelper m_ConfigurationHelper;

        public ApplicationHelper(IConfigurationHelper configurationHelper)
        {
            m_ConfigurationHelper = configurationHelper;
        }

        #region Statics

        public static Version GetCurrentVersion()
        {
            // GetExecutingAssembly returns the assembly holding this class, which is not
            // necessarily the running executable.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public static void LaunchUrl(string url)
        {
            // UseShellExecute must be true for the shell to open a URL in its default handler;
            // without it the URL would be started as a program file.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reasons the user has to act on; the rest are the policy's own exclusions.
        /// </summary>
        public IEnumerable<BlackListReason> CrucialReasonsList { get; } = new[]
        {
            BlackListReason.Unknown,
            BlackListReason.FileSize,
            BlackListReason.PathTooLong,
            BlackListReason.UnauthorizedAccess,
            BlackListReason.PathNotUnique,
            BlackListReason.InvalidFileTime,
            BlackListReason.InvalidCharInFileName,
            BlackListReason.PathNull
        };

        public bool IsAutostart { get; set; }

        public bool IsDeveloperMode { get; set; }

        #endregion

        #region Local data

        public string GetLocalAppDataDirectory()
        {
            // Builds LocalApplicationData\<company>\<folder> from the configured names.
            string directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                m_ConfigurationHelper.DataFolderCompanyName,
                m_ConfigurationHelper.DataFolderName);

            // CreateDirectory does nothing when the folder exists, so every call guarantees the
            // folder before the database file is opened in it.
            Directory.CreateDirectory(directory);
            return directory;
        }

        public async Task<Version> GetDatabaseVersionAsync(CancellationToken cancellationToken)
        {
            // 0.0 stands for a new database (or one from before versions were stored).
            string value = await GetSettingAsync(DatabaseVersionKey, cancellationToken);
            // A stored "2.1" parses to version 2.1; malformed text makes Version.Parse throw.
            return value == null ? new Version() : Version.Parse(value);
        }

        public Task SetDatabaseVersionAsync(Version version, CancellationToken cancellationToken)
        {
            return SetSettingAsync(DatabaseVersionKey, version.ToString(), cancellationToken);
        }

        public Task RemoveAppSettingsAsync(CancellationToken cancellationToken)
        {
            // Uses the DAO's delete overload that takes no key, unlike SetSettingAsync, which
            // removes a single key.
            return AppSettingDao.DeleteAsync(cancellationToken);
        }

        /// <summary>
        /// Removes everything this computer stored: settings, backup sets and file lists.
        /// </summary>
        public async Task DeleteApplicationSettingsAsync(CancellationToken cancellationToken = default)
        {
            // Runs settings, backup sets and file lists strictly in turn. An exception in one step
            // is not caught, so the later steps do not run.
            await RemoveAppSettingsAsync(cancellationToken);
            await RemoveAllBackupSetsAsync(cancellationToken);
            await EmptyFileListsAsync(cancellationToken);
        }

        /// <summary>
        /// Empties the upload queue (failed items too), the blacklist, the deserted files and the
        /// unfinished uploads. The transfer history stays.
        /// </summary>
        public async Task EmptyFileListsAsync(CancellationToken cancellationToken)
        {
            // Each DAO is resolved on the spot and each queue is emptied before the next begins.
            await Container.Resolve<IUploadQueueDao>().EmptyQueueAsync(cancellationToken);
            await Container.Resolve<IBlackListDao>().EmptyQueueAsync(cancellationToken);
            await Container.Resolve<IDesertedFileListDao>().EmptyQueueAsync(cancellationToken);
            await Container.Resolve<IResumableUploadDao>().EmptyQueueAsync(cancellationToken);
        }

        #endregion

        #region Account

        public async Task<string> GetHostnameAsync(CancellationToken cancellationToken)
        {
            return await GetSettingAsync(HostnameKey, cancellationToken);
        }

        public Task SetHostnameAsync(string value, CancellationToken cancellationToken)
        {
            return SetSettingAsync(HostnameKey, value, cancellationToken);
        }

        public async Task<string> GetUsernameAsync(CancellationToken cancellationToken = default)
        {
            return await GetSettingAsync(UsernameKey, cancellationToken);
        }

        public Task SetUsernameAsync(string value, CancellationToken cancellationToken)
        {
            return SetSettingAsync(UsernameKey, value, cancellationToken);
        }

        public async Task<string> GetTemporaryPasswordAsync(CancellationToken cancellationToken)
        {
            // Reverses the encoding applied in SetTemporaryPasswordAsync; a missing row gives
            // null.
            return (await GetSettingAsync(TemporaryPasswordKey, cancellationToken))?.DecryptString().ToInsecureString();
        }

        public Task SetTemporaryPasswordAsync(string value, CancellationToken cancellationToken)
        {
            // A null password reaches SetSettingAsync as null, which deletes the row instead of
            // storing anything.
            return SetSettingAsync(TemporaryPasswordKey, value?.ToSecureString().EncryptString(), cancellationToken);
        }

        public Task RemoveTemporaryPasswordAsync(CancellationToken cancellationToken)
        {
            // Null routes to the key's deletion in SetSettingAsync.
            return SetSettingAsync(TemporaryPasswordKey, null, cancellationToken);
        }

        public async Task<Guid> GetAccountIdAsync(CancellationToken cancellationToken)
        {
            // No stored id gives Guid.Empty; text that is not a GUID makes Guid.Parse throw.
            return ParseGuid(await GetSettingAsync(AccountIdKey, cancellationToken));
        }

        public Task SetAccountIdAsync(Guid value, CancellationToken cancellationToken)
        {
            // Guid.ToString writes the hyphenated 32-digit form that Guid.Parse reads back.
            return SetSettingAsync(AccountIdKey, value.ToString(), cancellationToken);
        }

        public async Task<Guid> GetRestoreLicenseIdAsync(CancellationToken cancellationToken = default)
        {
            return ParseGuid(await GetSettingAsync(RestoreLicenseIdKey, cancellationToken));
        }

        public Task SetRestoreLicenseIdAsync(Guid licId, CancellationToken cancellationToken = default)
        {
            return SetSettingAsync(RestoreLicenseIdKey, licId.ToString(), cancellationToken);
        }

        public async Task<string> GetSupportUrlAsync(CancellationToken cancellationToken = default)
        {
            return await GetSettingAsync(SupportUrlKey, cancellationToken);
        }

        public Task SetSupportUrlAsync(string value, CancellationToken cancellationToken = default)
        {
            return SetSettingAsync(SupportUrlKey, value, cancellationToken);
        }

        public Task<bool> GetIsResourceOwnerFlowAsync(CancellationToken cancellationToken = default)
        {
            // False until a value has been saved.
            return GetBoolAsync(IsResourceOwnerFlowKey, false, cancellationToken);
        }

        public Task SetIsResourceOwnerFlowAsync(bool value, CancellationToken cancellationToken)
        {
            return SetBoolAsync(IsResourceOwnerFlowKey, value, cancellationToken);
        }

        #endregion

        #region General

        public Task<bool> GetAutoStartAsync(CancellationToken cancellationToken)
        {
            return GetBoolAsync(AutostartKey, false, cancellationToken);
        }

        /// <summary>
        /// Also adds or removes the program in the user's Run key, so it starts at sign-in with
        /// /autostart.
        /// </summary>
        public async Task SetAutostartAsync(bool value, CancellationToken cancellationToken)
        {
            // The setting is saved before the registry is touched. If the registry write throws,
            // the stored flag and the Run key disagree.
            await SetBoolAsync(AutostartKey, value, cancellationToken);

            // CreateSubKey opens the key or creates it. Being under HKEY_CURRENT_USER, it affects
            // only the current user.
            using (RegistryKey runKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                // The entry holds the quoted executable path, then /autostart and /b=<branding>,
                // so a path with spaces stays one argument. DeleteValue with false does not throw
                // when the entry is already absent.
                if (value)
                    runKey.SetValue(m_ConfigurationHelper.AutostartKey, $"\"{Environment.ProcessPath}\" /autostart /b={m_ConfigurationHelper.Branding}");
                else
                    runKey.DeleteValue(m_ConfigurationHelper.AutostartKey, false);
            }
        }

        public Task<bool> GetDebugModeAsync(CancellationToken cancellationToken)
        {
            return GetBoolAsync(DebugModeKey, false, cancellationToken);
        }

        public Task SetDebugModeAsync(bool value, CancellationToken cancellationToken)
        {
            return SetBoolAsync(DebugModeKey, value, cancellationToken);
        }

        public Task<bool> GetShowNotificationAsync(CancellationToken cancellationToken)
        {
            // Unlike the other flags here, notifications default to on when nothing is saved.
            return GetBoolAsync(ShowNotificationKey, true, cancellationToken);
        }

        public Task SetShowNotificationAsync(bool value, CancellationToken cancellationToken)
        {
            return SetBoolAsync(ShowNotificationKey, value, cancellationToken);
        }

        /// <summary>
        /// Changes the language of the texts (PhraseHelper) for every thread; null keeps the
        /// system's.
        /// </summary>
        public void SetCulture(string language)
        {
            // Null or empty leaves both the default and current UI cultures as they are.
            if (string.IsNullOrEmpty(language))
                return;

            // A name .NET does not recognise makes the CultureInfo constructor throw, before any
            // culture is changed.
            CultureInfo culture = new CultureInfo(language);
            // The default covers threads that have not set their own culture. The current thread
            // is set explicitly because it may already have one.
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        #endregion

        #region Transfer limits

        /// <summary>
        /// KB a second set by the user; 0 means only the policy limits.
        /// </summary>
        public Task<int> GetUploadLimitAsync(CancellationToken cancellationToken)
        {
            // 0 when never saved.
            return GetIntAsync(UploadLimitKey, 0, cancellationToken);
        }

        public Task SetUploadLimitAsync(int limit, CancellationToken cancellationToken)
        {
            return SetIntAsync(UploadLimitKey, limit, cancellationToken);
        }

        public Task<int> GetDownloadLimitAsync(CancellationToken cancellationToken)
        {
            return GetIntAsync(DownloadLimitKey, 0, cancellationToken);
        }

        public Task SetDownloadLimitAsync(int limit, CancellationToken cancellationToken)
        {
            return SetIntAsync(DownloadLimitKey, limit, cancellationToken);
        }

        public async Task<IProxySetting> GetProxySettingsAsync(CancellationToken cancellationToken = default)
        {
            // NoProxy is the fallback passed for a missing mode.
            string mode = await GetSettingAsync(ProxySettingModeKey, cancellationToken);

            // The initialiser's awaits run in order, one settings read (with its table check) at a
            // time.
            return new ProxySetting
            {
                ProxySettingMode = EnumHelper.ParseEnum(mode, ProxySettingMode.NoProxy),
                Server = await GetSettingAsync(ProxyServerKey, cancellationToken),
                ServerPort = await GetIntAsync(ProxyServerPortKey, 0, cancellationToken),
                ProxyRequiresAuth = await GetBoolAsync(ProxyRequiresAuthKey, false, cancellationToken),
                Username = await GetSettingAsync(ProxyUsernameKey, cancellationToken),
                Password = (await GetSettingAsync(ProxyPasswordKey, cancellationToken))?.DecryptString().ToInsecureString()
            };
        }

        public async Task SetProxySettingsAsync(IProxySetting proxySetting, CancellationToken cancellationToken)
        {
            // Each field is its own row, written in sequence. A null Server, Username or Password
            // deletes that row.
            await SetSettingAsync(ProxySettingModeKey, proxySetting.ProxySettingMode.ToString(), cancellationToken);
            await SetSettingAsync(ProxyServerKey, proxySetting.Server, cancellationToken);
            await SetIntAsync(ProxyServerPortKey, proxySetting.ServerPort, cancellationToken);
            await SetBoolAsync(ProxyRequiresAuthKey, proxySetting.ProxyRequiresAuth, cancellationToken);
            await SetSettingAsync(ProxyUsernameKey, proxySetting.Username, cancellationToken);
            await SetSettingAsync(ProxyPasswordKey, proxySetting.Password?.ToSecureString().EncryptString(), cancellationToken);
        }

        #endregion

        #region Backup set and schedule

        /// <summary>
        /// The computer's backup set, or null before the setup wizard has saved one.
        /// </summary>
        public async Task<IBackupSet> GetBackupSetAsync(CancellationToken cancellationToken)
        {
            // Only the first row the DAO returns is used, even if more sets exist.
            return (await Container.Resolve<IBackupSetDao>().GetAllAsync(cancellationToken)).FirstOrDefault();
        }

        /// <summary>
        /// A set with an Id is updated, one without (Id 0) is added.
        /// </summary>
        public Task SetBackupSetAsync(IBackupSet backupSet, CancellationToken cancellationToken)
        {
            return Container.Resolve<IBackupSetDao>().SaveAsync(backupSet, cancellationToken);
        }

        public Task RemoveAllBackupSetsAsync(CancellationToken cancellationToken)
        {
            return Container.Resolve<IBackupSetDao>().DeleteAllAsync(cancellationToken);
        }

        /// <summary>
        /// Every day at 12:00, dated day one of DateTime.MinValue like the Schedule tab's times.
        /// </summary>
        public IBackupSchedule GenerateDefaultBackupSchedule()
        {
            // Written through TimeFormat, this Time becomes "0001-01-01 12:00:00".
            return new BackupSchedule
            {
                Interval = BackupInterval.Daily,
                MounthDay = 1,
                WeekDay = DayOfWeek.Monday,
                Time = DateTime.MinValue.AddHours(12),
                UseRealTimeBackup = false
            };
        }

        /// <summary>
        /// The saved schedule, or null when none is saved.
        /// </summary>
        public async Task<IBackupSchedule> GetBackupScheduleAsync(CancellationToken cancellationToken)
        {
            string interval = await GetSettingAsync(BackupScheduleIntervalKey, cancellationToken);
            // The interval row marks whether a schedule was saved at all; the other fields fall
            // back one by one.
            if (interval == null)
                return null;

            return new BackupSchedule
            {
                Interval = EnumHelper.ParseEnum<BackupInterval>(interval),
                MounthDay = await GetIntAsync(BackupScheduleMounthDayKey, 1, cancellationToken),
                WeekDay = EnumHelper.ParseEnum(await GetSettingAsync(BackupScheduleWeekDayKey, cancellationToken), DayOfWeek.Monday),
                Time = DateTime.Parse(await GetSettingAsync(BackupScheduleTimeKey, cancellationToken), CultureInfo.InvariantCulture),
                UseRealTimeBackup = await GetBoolAsync(UseRealTimeBackupKey, false, cancellationToken)
            };
        }

        public async Task SetBackupScheduleAsync(IBackupSchedule backupSchedule, CancellationToken cancellationToken)
        {
            // The five fields are written as separate rows, one after another, with no transaction
            // around them.
            await SetSettingAsync(BackupScheduleIntervalKey, backupSchedule.Interval.ToString(), cancellationToken);
            await SetIntAsync(BackupScheduleMounthDayKey, backupSchedule.MounthDay, cancellationToken);
            await SetSettingAsync(BackupScheduleWeekDayKey, backupSchedule.WeekDay.ToString(), cancellationToken);
            // Seconds are kept and fractions of a second are dropped by the format.
            await SetSettingAsync(BackupScheduleTimeKey, backupSchedule.Time.ToString(TimeFormat, CultureInfo.InvariantCulture), cancellationToken);
            await SetBoolAsync(UseRealTimeBackupKey, backupSchedule.UseRealTimeBackup, cancellationToken);
        }

        #endregion

        #region Automatic delete

        /// <summary>
        /// The user's choice when the policy lets the user change it and one is saved, else the
        /// policy's default.
        /// </summary>
        public async Task<bool> GetIsAutomaticDeleteActiveAsync(IPolicy policy, CancellationToken cancellationToken)
        {
            // When the user may not change the setting, a saved choice is ignored even if one
            // exists.
            if (!policy.AutomaticDeleteCanUserChange)
                return policy.AutomaticDeleteDefaultValue;

            // The policy default doubles as the fallback, e.g. default true with no saved row
            // gives true, and a saved "False" gives false.
            return await GetBoolAsync(IsAutomaticDeleteActiveKey, policy.AutomaticDeleteDefaultValue, cancellationToken);
        }

        public Task SetIsAutomaticDeleteActiveAsync(bool value, CancellationToken cancellationToken)
        {
            return SetBoolAsync(IsAutomaticDeleteActiveKey, value, cancellationToken);
        }

        public Task<int> GetSelectedAutomaticDeleteSettingAsync(IPolicy policy, CancellationToken cancellationToken)
        {
            return GetSelectedAutomaticDeleteSettingAsync(policy.AutomaticDeleteAvailableSettings, cancellationToken);
        }

        /// <summary>
        /// The saved number of days when it is one of the available ones, else the first available.
        /// </summary>
        public async Task<int> GetSelectedAutomaticDeleteSettingAsync(IEnumerable<int> availableDeleteSettings, CancellationToken cancellationToken)
        {
            // Copied to a list so the sequence is enumerated only once, for both Contains and
            // FirstOrDefault.
            List<int> available = availableDeleteSettings.ToList();
            string value = await GetSettingAsync(SelectedAutomaticDeleteSettingKey, cancellationToken);

            // With available {7, 30, 90}: a saved "30" gives 30, a saved "14" gives 7, and nothing
            // saved gives 7. With an empty list the result is 0. Non-numeric text makes int.Parse
            // throw.
            if (value != null && available.Contains(int.Parse(value, CultureInfo.InvariantCulture)))
                return int.Parse(value, CultureInfo.InvariantCulture);

            return available.FirstOrDefault();
        }

        public Task SetSelectedAutomaticDeleteSettingAsync(int limit, CancellationToken cancellationToken)
        {
            return SetIntAsync(SelectedAutomaticDeleteSettingKey, limit, cancellationToken);
        }

        #endregion

        #region Clients

        public void StartMainClient()
        {
            StartClient(MainClientName);
        }

        public void StartRestoreClient()
        {
            StartClient(RestoreClientName);
        }

        /// <summary>
        /// The restore client gets the host and user as /h= and /u=.
        /// </summary>
        public void StartRestoreClient(string hostname, string username, string password)
        {
            // These arguments follow /b= and /l=, e.g. "/h=host" then "/u=name".
            StartClient(RestoreClientName, "/h=" + hostname, "/u=" + username);
        }

        /// <summary>
        /// Starts the other program, which is installed beside this one, with this branding and
        /// language.
        /// </summary>
        private void StartClient(string name, params string[] arguments)
        {
            // The executable is expected in the same folder as the running program.
            string fileName = Path.Combine(AppContext.BaseDirectory, name + ".exe");
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName) { UseShellExecute = false };

            // ArgumentList passes each entry as its own argument, so a branding or name containing
            // spaces is not split.
            startInfo.ArgumentList.Add("/b=" + m_ConfigurationHelper.Branding);
            // The current UI culture name, e.g. "de-DE", is the kind of value SetCulture accepts.
            startInfo.ArgumentList.Add("/l=" + CultureInfo.CurrentUICulture.Name);
            foreach (string argument in arguments)
                startInfo.ArgumentList.Add(argument);

            logger.InfoFormat("Starting {0}", fileName);
            Process.Start(startInfo);
        }

        #endregion

        #region Settings store

        /// <summary>
        /// Resolved on every access rather than cached in a field.
        /// </summary>
        private static IAppSettingDao AppSettingDao => Container.Resolve<IAppSettingDao>();

        /// <summary>
        /// The AppSettings table is made first when missing: settings are read at start-up before
        /// DatabaseHelper has made the tables of a new database.
        /// </summary>
        private static async Task<string> GetSettingAsync(string key, CancellationToken cancellationToken)
        {
            IAppSettingDao appSettingDao = AppSettingDao;
            // Every single read or write first runs the sqlite_master check, so settings work even
            // before the other tables exist.
            await appSettingDao.ValidateTableAsync(cancellationToken);
            return await appSettingDao.GetAsync(key, cancellationToken);
        }

        /// <summary>
        /// Null removes the key.
        /// </summary>
        private static async Task SetSettingAsync(string key, string value, CancellationToken cancellationToken)
        {
            IAppSettingDao appSettingDao = AppSettingDao;
            await appSettingDao.ValidateTableAsync(cancellationToken);

            // Deleting rather than storing makes a later read return the caller's default.
            if (value == null)
                await appSettingDao.DeleteAsync(key, cancellationToken);
            else
                await appSettingDao.SaveAsync(key, value, cancellationToken);
        }

        private static async Task<bool> GetBoolAsync(string key, bool defaultValue, CancellationToken cancellationToken)
        {
            string value = await GetSettingAsync(key, cancellationToken);
            // bool.Parse reads the "True"/"False" written by SetBoolAsync without regard to case;
            // any other text throws.
            return value == null ? defaultValue : bool.Parse(value);
        }

        private static Task SetBoolAsync(string key, bool value, CancellationToken cancellationToken)
        {
            return SetSettingAsync(key, value.ToString(), cancellationToken);
        }

        private static async Task<int> GetIntAsync(string key, int defaultValue, CancellationToken cancellationToken)
        {
            string value = await GetSettingAsync(key, cancellationToken);
            // Invariant culture matches how SetIntAsync writes the number, e.g. "1024".
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static Task SetIntAsync(string key, int value, CancellationToken cancellationToken)
        {
            return SetSettingAsync(key, value.ToString(CultureInfo.InvariantCulture), cancellationToken);
        }

        private static Guid ParseGuid(string value)
        {
            // Guid.Empty stands for "no id saved".
            return value == null ? Guid.Empty : Guid.Parse(value);
        }

        #endregion

        #region Classes

        /// <summary>
        /// Concrete holder returned for the schedule interface, filled from defaults or from the
        /// stored rows.
        /// </summary>
        private class BackupSchedule : IBackupSchedule
        {
            public BackupInterval Interval { get; set; }
            public int MounthDay { get; set; }
            public DayOfWeek WeekDay { get; set; }
            public DateTime Time { get; set; }
            public bool UseRealTimeBackup { get; set; }
        }

        /// <summary>
        /// Concrete holder returned by GetProxySettingsAsync, with the password already decrypted.
        /// </summary>
        private class ProxySetting : IProxySetting
        {
            public ProxySettingMode ProxySettingMode { get; set; }
            public string Server { get; set; }
            public int ServerPort { get; set; }
            public bool ProxyRequiresAuth { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
        }

        #endregion
    }
}
