/*
 * Keeps a list of deserted items in a local SQLite table and reads it back. Each item holds a
 * path, a remote identifier, a directory flag, a size and a detection time. Every method creates
 * its own command on the connection from the connection manager, so the methods share only that
 * connection and the table. Saving writes one row per item, and reading builds private
 * DesertedFileItem objects from each row. Clearing deletes all rows and resets the table's
 * AUTOINCREMENT counter. Times are written as UTC text to the whole second and are read back
 * tagged as UTC.
 */
using System;
using System.Collections.Generic;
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
    public class DesertedFileListDao : DaoBase, IDesertedFileListDao
    {
        protected override string TableName => "DesertedFileList";

        /// <summary>
        /// Path is UNIQUE, so saving a second item with the same FullPath makes the INSERT fail. Id
        /// is AUTOINCREMENT, so SQLite keeps a counter for it in sqlite_sequence, which
        /// EmptyQueueAsync resets.
        /// </summary>
        protected override string CreateTableStatement => @"CREATE TABLE [DesertedFileList] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [RemoteId] UNIQUEIDENTIFIER NOT NULL, [Path] VARCHAR(260) UNIQUE NOT NULL, [IsDirectory] BOOLEAN NOT NULL, [Size] INTEGER NOT NULL, [DeletedDate] VARCHAR(64) NOT NULL);";

        public DesertedFileListDao(IConnectionManager connectionManager) : base(connectionManager)
        {
        }

        public async Task<int> CountAsync(CancellationToken cancellationToken)
        {
            // COUNT(*) always yields one row, so this zero default is returned only if no row is
            // read at all.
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

        public async Task SaveAsync(IDesertedFileItem item, CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"INSERT INTO [DesertedFileList] ([Path], [RemoteId], [IsDirectory], [Size], [DeletedDate]) VALUES (@Path, @RemoteId, @IsDirectory, @Size, @DeletedDate);";

                command.Parameters.Add("@Path", DbType.String).Value = item.FullPath;
                command.Parameters.Add("@RemoteId", DbType.Guid).Value = item.RemoteId;
                command.Parameters.Add("@IsDirectory", DbType.Boolean).Value = item.IsDirectory;
                command.Parameters.Add("@Size", DbType.Int64).Value = item.Size;
                // DetectedDate is converted to UTC and formatted without fractional seconds or
                // time zone. For example, 14:30:05.750 local time at UTC+2 is stored as 12:30:05.
                // The DesertedFileItem constructor tags the value as UTC again when it is read
                // back.
                command.Parameters.Add("@DeletedDate", DbType.String).Value = item.DetectedDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Each item is inserted in enumeration order by its own command. If one fails, for example
        /// on a duplicate Path, the exception stops the loop and the rows already inserted stay in
        /// the table.
        /// </summary>
        public async Task SaveAsync(IEnumerable<IDesertedFileItem> items, CancellationToken cancellationToken)
        {
            foreach (var item in items)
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
                // Deleting the table's row from sqlite_sequence resets AUTOINCREMENT, so the next
                // saved item gets Id 1 again instead of continuing after the highest Id ever used.
                command.CommandText = $"DELETE FROM [{TableName}]; DELETE FROM [sqlite_sequence] WHERE name='{TableName}';";
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Reads every row into a list before returning, so the caller gets a complete collection
        /// after the reader has closed. An empty table yields an empty list.
        /// </summary>
        public async Task<IEnumerable<IDesertedFileItem>> GetAllAsync(CancellationToken cancellationToken)
        {
            List<IDesertedFileItem> result = new List<IDesertedFileItem>();
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = $"SELECT [Id], [Path], [RemoteId], [IsDirectory], [Size], [DeletedDate] FROM [{TableName}];";
                using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        IDesertedFileItem item = new DesertedFileItem(reader);
                        result.Add(item);
                    }
                    reader.Close();
                }
            }

            return result;
        }

        public async Task<IEnumerable<IDesertedFileItem>> GetAllAsync(int limit, CancellationToken cancellationToken)
        {
            List<IDesertedFileItem> result = new List<IDesertedFileItem>();
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // This is the same read as the unlimited GetAllAsync, but SQLite returns at most
                // @Limit rows, so a limit of 0 gives an empty list.
                command.CommandText = $"SELECT [Id], [Path], [RemoteId], [IsDirectory], [Size], [DeletedDate] FROM [{TableName}] LIMIT @Limit;";
                command.Parameters.Add("@Limit", DbType.Int32).Value = limit;
                using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        IDesertedFileItem item = new DesertedFileItem(reader);
                        result.Add(item);
                    }
                    reader.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Built by column name from the current row of an open reader, so any query that feeds it
        /// must select Id, RemoteId, Path, IsDirectory, Size and DeletedDate.
        /// </summary>
        private class DesertedFileItem : IDesertedFileItem
        {
            public DesertedFileItem(IDataReader reader)
            {
                Id = DaoHelper.GetValue<int>(reader, "Id");

                RemoteId = DaoHelper.GetValue<Guid>(reader, "RemoteId");

                FullPath = DaoHelper.GetValue<string>(reader, "Path");

                IsDirectory = DaoHelper.GetValue<bool>(reader, "IsDirectory");

                Size = DaoHelper.GetValue<long>(reader, "Size");

                // The DeletedDate column feeds DetectedDate. The stored text has no time zone, so
                // Kind is set to Utc to match the UTC conversion done in SaveAsync.
                DetectedDate = DateTime.SpecifyKind(DaoHelper.GetValue<DateTime>(reader, "DeletedDate"), DateTimeKind.Utc);
            }

            public int Id { get; set; }

            public Guid RemoteId { get; set; }

            public string FullPath { get; set; }

            public bool IsDirectory { get; set; }

            public long Size { get; set; }

            public DateTime DetectedDate { get; set; }
        }
    }
}
