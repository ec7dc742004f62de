using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Dao.Caching;
using Mellera.OnlineBackup.Common.Dao.Impl;
using Mellera.OnlineBackup.Common.Data;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using Xunit;

namespace MelleraOnlineBackup.Tests.Common
{
    /// <summary>
    /// Tests that use LocalDatabase belong to this collection: it runs alone, as it changes the
    /// process's local data folder and the program's static container.
    /// </summary>
    [CollectionDefinition(LocalDatabase.Collection, DisableParallelization = true)]
    public class LocalDatabaseCollection
    {
    }

    /// <summary>
    /// A temporary local data folder (XDG_DATA_HOME, which LocalApplicationData follows on Linux)
    /// and the program's Common components registered in Common.Ioc.Container.Instance as 002's
    /// DependencyInjection registers them (Mellera branding). Add more registrations to Container
    /// before resolving. Dispose disposes the container and removes the folder.
    /// </summary>
    public sealed class LocalDatabase : IDisposable
    {
        public const string Collection = "Local database";

        private readonly string m_PreviousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        /// <summary>
        /// The temporary folder; the program's data folder is below it.
        /// </summary>
        public string Root { get; } = Directory.CreateTempSubdirectory("mellera-common").FullName;

        public IWindsorContainer Container => Mellera.OnlineBackup.Common.Ioc.Container.Instance;

        public IApplicationHelper ApplicationHelper => Container.Resolve<IApplicationHelper>();

        public LocalDatabase()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            Mellera.OnlineBackup.Common.Ioc.Container.Dispose();

            Container.Register(
                Component.For<IConnectionManager>().ImplementedBy<ConnectionManager>(),
                Component.For<IApplicationHelper>().ImplementedBy<ApplicationHelper>(),
                Component.For<IConfigurationHelper>().Instance(new ConfigurationHelper(null)),
                Component.For<DatabaseHelper>().ImplementedBy<DatabaseHelper>(),
                Component.For<ITokenStore>().ImplementedBy<DbTokenStore>(),
                Component.For<IAppSettingDao, IDaoBase>().ImplementedBy<AppSettingDao>(),
                Component.For<IBackupSetDao, IDaoBase>().ImplementedBy<BackupSetDao>(),
                Component.For<IBlackListDao, IDaoBase>().ImplementedBy<BlackListDao>(),
                Component.For<IDesertedFileListDao, IDaoBase>().ImplementedBy<DesertedFileListDao>(),
                Component.For<IRestoreQueueDao, IDaoBase>().ImplementedBy<RestoreQueueDao>(),
                Component.For<ITransferHistoryDao, IDaoBase>().ImplementedBy<TransferHistoryDao>(),
                Component.For<IResumableUploadDao, IDaoBase>().ImplementedBy<ResumableUploadDao>(),
                Component.For<IUploadQueueDao>().ImplementedBy<CachingUploadQueueDao>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(60))),
                Component.For<IUploadQueueDao, IDaoBase>().ImplementedBy<UploadQueueDao>());
        }

        /// <summary>
        /// A LocalDatabase whose database DatabaseHelper has made (every table, current version).
        /// </summary>
        public static async Task<LocalDatabase> CreateAsync()
        {
            var database = new LocalDatabase();
            await database.UpdateDatabaseAsync();
            return database;
        }

        public Task UpdateDatabaseAsync()
        {
            return Container.Resolve<DatabaseHelper>().UpdateDatabaseAsync(CancellationToken.None);
        }

        /// <summary>
        /// Runs SQL on the program's connection, with the values as @p0, @p1 and so on, and returns
        /// the first column of the first row.
        /// </summary>
        public object Sql(string sql, params object[] values)
        {
            using (var command = Container.Resolve<IConnectionManager>().GetConnection().CreateCommand())
            {
                command.CommandText = sql;
                for (var i = 0; i < values.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            Mellera.OnlineBackup.Common.Ioc.Container.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_PreviousDataHome);
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
                // a manager's background work may still write its last file; the temp folder stays
            }
        }
    }
}
