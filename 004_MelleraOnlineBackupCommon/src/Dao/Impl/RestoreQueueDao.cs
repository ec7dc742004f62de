/*
 * Keeps a queue of items to restore in a local SQLite table. Each item holds a local path, a
 * remote identifier, a size, a directory flag, a modification time and a license identifier.
 * SaveAsync adds one row per item, and PeekAsync takes items out by reading one row and then
 * deleting it by Id, so each call removes the item it returns. CountAsync and TotalQueueSizeAsync
 * report what is left, and EmptyQueueAsync clears the table and resets its Id counter. Every
 * method creates its own command on the connection from the connection manager.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Data;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.Common.Dao.Impl
{
    public class RestoreQueueDao : DaoBase, IRestoreQueueDao
    {
        protected override string TableName => "RestoreQueue";

        /// <summary>
        /// LocalPath has no UNIQUE constraint, so the same path can be queued more than once, and
        /// each copy is returned separately.
        /// </summary>
        protected override string CreateTableStatement => @"CREATE TABLE [RestoreQueue] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [LocalPath] VARCHAR(260) NOT NULL, [RemoteId] UNIQUEIDENTIFIER NOT NULL, [Size] INTEGER NOT NULL, [IsDirectory] BOOLEAN NOT NULL, [ModifyDate] VARCHAR(64) NOT NULL, [LicenseId] UNIQUEIDENTIFIER NOT NULL);";

        public RestoreQueueDao(IConnectionManager connectionManager) : base(connectionManager)
        {
        }

        /// <summary>
        /// Acts as a dequeue rather than a plain peek. The read and the delete that follows are two
        /// separate commands, and null is returned when the table is empty.
        /// </summary>
        public async Task<IRestoreQueueItem> PeekAsync(CancellationToken cancellationToken)
        {
            IRestoreQueueItem result = null;
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = $"SELECT [Id], [LocalPath], [RemoteId], [Size], [IsDirectory], [ModifyDate], [LicenseId] FROM [{TableName}] LIMIT 1;";

                using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                    {
                        result = new RestoreQueueItem(reader);
                    }
                }
            }
            // Id is an int, so result?.Id is null only when no row was read. For an empty queue
            // the delete is skipped and null is returned.
            if (result?.Id != null)
            {
                await DeleteAsync(result.Id, cancellationToken);
            }

            return result;
        }

        public async Task<long> TotalQueueSizeAsync(CancellationToken cancellationToken)
        {
            long result = 0;
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // Only file rows count toward the total. SUM gives NULL when no rows match, and
                // IFNULL turns that into 0 so GetInt64 receives a number. For example, two files
                // with sizes 100 and 250 plus one directory row give 350.
                command.CommandText = $"SELECT IFNULL(SUM([Size]),0) FROM [{TableName}] WHERE [IsDirectory]=0;";

                using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                    {
                        result = reader.GetInt64(0);
                    }
                }
            }
            return result;
        }

        public async Task<int> CountAsync(CancellationToken cancellationToken)
        {
            // COUNT(*) always returns one row, so this zero default holds only if nothing is read.
            int result = 0;
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = $"SELECT COUNT(*) FROM [{TableName}];";

                using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                    {
                        result = reader.GetInt32(0);
                    }
                }
            }
            return result;
        }

        public async Task SaveAsync(IRestoreQueueItem restoreQueueItem, CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText =
                    @"INSERT INTO [RestoreQueue] ([LocalPath], [RemoteId], [Size], [IsDirectory], [ModifyDate], [LicenseId]) VALUES (@LocalPath, @RemoteId, @Size, @IsDirectory, @ModifyDate, @LicenseId);";

                command.Parameters.Add("@LocalPath", DbType.String).Value = restoreQueueItem.LocalPath;
                command.Parameters.Add("@RemoteId", DbType.Guid).Value = restoreQueueItem.RemoteId;
                command.Parameters.Add("@Size", DbType.Int64).Value = restoreQueueItem.Size;
                command.Parameters.Add("@IsDirectory", DbType.Boolean).Value = restoreQueueItem.IsDirectory;
                // ModifyDate is stored as UTC text to the whole second, with no time zone.
                // RestoreQueueItem reads it back and marks it as Utc.
                command.Parameters.Add("@ModifyDate", DbType.String).Value = restoreQueueItem.ModifyDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                command.Parameters.Add("@LicenseId", DbType.Guid).Value = restoreQueueItem.LicenseId;
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Inserts the items one at a time in enumeration order, each with its own command. A
        /// failure stops the loop and leaves the earlier rows in the queue.
        /// </summary>
        public async Task SaveAsync(System.Collections.Generic.IEnumerable<IRestoreQueueItem> restoreQueueItem, CancellationToken cancellationToken)
        {
            foreach (var item in restoreQueueItem)
            {
                await SaveAsync(item, cancellationToken);
            }
        }

        public async Task DeleteAsync(int id, CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = $"DELETE FROM [{TableName}] WHERE Id = @Id";
                command.Parameters.Add("@Id", DbType.Int32).Value = id;
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        public async Task EmptyQueueAsync(CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // Removing the sqlite_sequence entry restarts AUTOINCREMENT, so Ids begin at 1
                // again after the queue is emptied.
                command.CommandText = $"DELETE FROM [{TableName}]; DELETE FROM [sqlite_sequence] WHERE name='{TableName}';";
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Filled by column name from the current reader row, so the SELECT in PeekAsync must list
        /// all seven columns that this constructor reads.
        /// </summary>
        private class RestoreQueueItem : IRestoreQueueItem
        {
            public RestoreQueueItem(IDataReader reader)
            {
                Id = DaoHelper.GetValue<int>(reader, "Id");

                LocalPath = DaoHelper.GetValue<string>(reader, "LocalPath");

                RemoteId = DaoHelper.GetValue<Guid>(reader, "RemoteId");

                Size = DaoHelper.GetValue<long>(reader, "Size");

                IsDirectory = DaoHelper.GetValue<bool>(reader, "IsDirectory");

                // The stored text has no time zone, so Kind is set to Utc to match the conversion
                // done in SaveAsync.
                ModifyDate = DateTime.SpecifyKind(DaoHelper.GetValue<DateTime>(reader, "ModifyDate"), DateTimeKind.Utc);

                LicenseId = DaoHelper.GetValue<Guid>(reader, "LicenseId");
            }

            public int Id { get; set; }

            public string LocalPath { get; set; }

            public Guid RemoteId { get; set; }

            public long Size { get; set; }

            public DateTime ModifyDate { get; set; }

            public bool IsDirectory { get; set; }

            public Guid LicenseId { get; set; }
        }
    }
}
