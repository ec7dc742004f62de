/*
 * Brings the local database up to the running application's version. UpdateDatabaseAsync compares
 * the two versions. When the stored version is empty, it deletes the database file. Otherwise it
 * runs, oldest first, each migration step newer than the stored version, all inside one
 * TransactionScope. After the steps, every resolved DAO validates its table, and only then is the
 * application version written back, so a failure before that write leaves the old version stored.
 * A stored version newer than the application is refused with an exception.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Transactions;
using System.Threading.Tasks;
using log4net;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Data;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Ioc;
using System.Threading;
using System.IO;

namespace Mellera.OnlineBackup.Common.Helpers
{
    public class DatabaseHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IConnectionManager m_ConnectionManager;

        /// <summary>
        /// Both dependencies serve version lookup and storage, open connections and the database
        /// path; neither is checked for null.
        /// </summary>
        public DatabaseHelper(IApplicationHelper applicationHelper, IConnectionManager connectionManager)
        {
            m_ApplicationHelper = applicationHelper;
            m_ConnectionManager = connectionManager;
        }

        public async Task UpdateDatabaseAsync(CancellationToken cancellationToken)
        {
            Version applicationVersion = ApplicationHelper.GetCurrentVersion();
            Version databaseVersion = await m_ApplicationHelper.GetDatabaseVersionAsync(cancellationToken);

            // System.Version compares component by component, and an unset build counts as lower
            // than any set one, so 3.0 is less than 3.0.1.
            if (applicationVersion > databaseVersion)
            {
                try
                {
                    logger.InfoFormat("Starting to update database v{0} to v{1}", databaseVersion.ToString(), applicationVersion.ToString());

                    // new Version() is 0.0, so a database reporting that version has its file
                    // removed instead of being migrated.
                    if (databaseVersion == new Version())
                    {
                        DeleteDatabase();
                    }

                    // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow
                    // the awaits below onto other threads. Complete is reached only if every step
                    // returns without throwing.
                    using(TransactionScope tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                    {
                        // new Version(0, 0) equals new Version(), so a database that was just
                        // deleted skips every migration. Otherwise the steps are cumulative: a
                        // database at 3.0 skips the 3.0 step, then runs 3.0.1 (because 3.0 <
                        // 3.0.1) and 3.2.
                        if (databaseVersion != new Version(0, 0))
                        {
                            if (databaseVersion < new Version(3, 0))
                            {
                                await UpdateToVersion3_0(cancellationToken);
                            }

                            if(databaseVersion < new Version(3,0,1))
                            {
                                await UpdateToVersion3_0_1(cancellationToken);
                            }

                            if(databaseVersion < new Version(3,2))
                            {
                                await UpdateToVersion3_2(cancellationToken);
                            }
                        }
                        
                        tx.Complete();
                    }
                    

                    logger.Info("Database update complete!");
                }
                catch (Exception ex)
                {
                    // Any failure in the deletion or the migrations is wrapped with the original
                    // as inner exception, and the table validation and version write below are
                    // skipped.
                    throw new Exception("Failed to update database to current version!", ex);
                }

                // Every validation is awaited, so the version below is stored only after they all
                // finish, and a validation error fails the update.
                foreach (var dao in Container.Instance.ResolveAll<IDaoBase>())
                    await dao.ValidateTableAsync(cancellationToken);

                await m_ApplicationHelper.SetDatabaseVersionAsync(applicationVersion, cancellationToken);
            }
            else
            {
                // Equal versions fall through to the debug log; a newer database is rejected
                // because the steps here only migrate forward.
                if(applicationVersion < databaseVersion)
                {
                    logger.Info("Database version is higher than application version. Throwing exception..");
                    throw new Exception("Database version is higher than application version!");
                }
                else
                {
                    logger.Debug("Database is up to date!");
                }
            }
        }

        private void DeleteDatabase()
        {
            // Connections are closed first because an open handle on the database file could make
            // the delete fail.
            m_ConnectionManager.CloseAllConnections();
            string databasePath = ConnectionManager.GetDatabasePath(m_ApplicationHelper);

            File.Delete(databasePath);
        }

        /// <summary>
        /// Renames the two main credential keys in AppSettings and removes the host and restore
        /// entries in one batched command. Unlike the later steps, it logs errors instead of
        /// rethrowing, so a failure here does not stop the update or the version write.
        /// </summary>
        private async Task UpdateToVersion3_0(CancellationToken cancellationToken)
        {
            try
            {
                string query = @"UPDATE [AppSettings] SET [Id]='Username' WHERE [Id]='Main_Username'; " +
                               @"UPDATE [AppSettings] SET [Id]='TmpPassword' WHERE [Id]='Main_Password'; " +
                               @"DELETE FROM [AppSettings] WHERE [Id]= 'Main_Hostname';" +
                               @"DELETE FROM [AppSettings] WHERE [Id]= 'Restore_Username';" +
                               @"DELETE FROM [AppSettings] WHERE [Id]= 'Restore_Password';" +
                               @"DELETE FROM [AppSettings] WHERE [Id]= 'Restore_Hostname';" +
                               @"DELETE FROM [AppSettings] WHERE [Id]= 'AllowQuickLogin';";

                using (var cmd = m_ConnectionManager.GetConnection().CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = query;
                    await cmd.ExecuteNonQueryAsync(cancellationToken);
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Runs in two phases, each wrapping its own failure in a new exception. First it drops the
        /// queue and history tables and resets every backup set's LastScan. Then it rewrites the
        /// stored BackupScheduleTime into a fixed date-time format.
        /// </summary>
        private async Task UpdateToVersion3_0_1(CancellationToken cancellationToken)
        {
            logger.Info("Starting to update database to 3.0.1...");

            try
            {
                logger.Info("Starting process to empty queues and reset last scan value..");

                string query = @"DROP TABLE IF EXISTS [BlackList]; " +
                               @"DROP TABLE IF EXISTS [UploadQueue]; " +
                               @"DROP TABLE IF EXISTS [DesertedFileList]; " +
                               @"DROP TABLE IF EXISTS [TransferHistory]; " +
                               @"DROP TABLE IF EXISTS [RestoreQueue]; " +
                               @"DROP TABLE IF EXISTS [ResumableUpload]; " +
                               @"UPDATE [BackupSet] SET [LastScan]=@LastScan;";

                using (var cmd = m_ConnectionManager.GetConnection().CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = query;

                    var lastScanParam = cmd.Parameters.Add("@LastScan", DbType.String);
                    // Every row gets DateTime.MinValue shifted to UTC and formatted with the
                    // invariant culture, a date at the very start of the calendar, stored as text.
                    lastScanParam.Value = DateTime.MinValue.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                    await cmd.ExecuteNonQueryAsync(cancellationToken);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Failed to run migration script to empty queues and reset last scan date.", ex);
            }

            try
            {
                logger.Info("Starting process to clean up BackupScheduleTime value...");

                string backupSchedule = null;

                using (var cmd = m_ConnectionManager.GetConnection().CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT [Id], [Value] FROM AppSettings WHERE [Id]='BackupScheduleTime';";

                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken))
                    {
                        // Only the first matching row is read; if there is none, backupSchedule
                        // stays null and the rewrite below is skipped.
                        if (await reader.ReadAsync())
                        {
                            backupSchedule = (string)reader["Value"];
                        }
                    }
                }

                if (backupSchedule != null)
                {
                    logger.Info("BackupSchedule was found: " + backupSchedule);

                    // Dots become colons, so a stored 22.30 becomes 22:30. DateTime.TryParse then
                    // uses the current culture and, given only a time, fills in today's date,
                    // giving today's date followed by 22:30:00.
                    backupSchedule = backupSchedule.Replace('.', ':');

                    DateTime backupScheduleValue;
                    if (DateTime.TryParse(backupSchedule, out backupScheduleValue))
                    {
                        backupSchedule = backupScheduleValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        logger.Info("Could not parse backupSchedule.");
                    }

                    // If parsing failed, the colon-converted text is still written back as it is.
                    logger.Info("Updating backup schedule to: " + backupSchedule);

                    using (var cmd = m_ConnectionManager.GetConnection().CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = $"UPDATE [AppSettings] SET [Value]=@Value WHERE [Id]='BackupScheduleTime';";
                        var valueParam = cmd.Parameters.Add("@Value", DbType.String);
                        valueParam.Value = backupSchedule;

                        await cmd.ExecuteNonQueryAsync(cancellationToken);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to clean BackupScheduleTime.", e);
            }

            logger.Info("Update to v3.0.1 was successfully completed.");
        }

        /// <summary>
        /// Drops two tables again and resets LastScan the same way as the 3.0.1 step, in one
        /// batched command whose failure is rethrown.
        /// </summary>
        private async Task UpdateToVersion3_2(CancellationToken cancellationToken)
        {
            try
            {
                logger.Info("Starting to update database to 3.2...");

                string query = @"DROP TABLE IF EXISTS [DesertedFileList]; " +
                               @"DROP TABLE IF EXISTS [TransferHistory]; " +
                               @"UPDATE [BackupSet] SET [LastScan]=@LastScan;";

                using (var cmd = m_ConnectionManager.GetConnection().CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = query;

                    var lastScanParam = cmd.Parameters.Add("@LastScan", DbType.String);
                    lastScanParam.Value = DateTime.MinValue.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                    await cmd.ExecuteNonQueryAsync(cancellationToken);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to update database to v3.2.", e);
            }

            logger.Info("Update to v3.2 was successfully completed.");
        }
    }
}
