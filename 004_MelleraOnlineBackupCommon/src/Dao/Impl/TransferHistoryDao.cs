/*
 * Records a capped transfer history in a local SQLite table and reads it back newest first. Each
 * SaveAsync inserts one row and, in the same command, deletes every row older than the newest
 * HISTORYPOSTLIMIT entries, so after each save the table holds at most that many rows. GetAllAsync
 * returns up to top rows in descending Id order. EmptyQueueAsync clears the table and resets its
 * Id counter.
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
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.Common.Dao.Impl
{
    public class TransferHistoryDao : DaoBase, ITransferHistoryDao
    {
        /// <summary>
        /// Sets both the number of rows kept after each insert and the default number of rows that
        /// GetAllAsync returns.
        /// </summary>
        private const int HISTORYPOSTLIMIT = 1000000;
        protected override string TableName => "TransferHistory";

        protected override string CreateTableStatement => @"CREATE TABLE [TransferHistory] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [FullPath] VARCHAR(256) NOT NULL, [IsDirectory] BOOLEAN NOT NULL, [Size] INTEGER NOT NULL, [Time] VARCHAR(64) NOT NULL, [Type] VARCHAR(32) NOT NULL);";

        public TransferHistoryDao(IConnectionManager connectionManager) : base(connectionManager)
        {
        }

        public async Task<IEnumerable<ITransferHistoryItem>> GetAllAsync(int top = HISTORYPOSTLIMIT, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = new List<ITransferHistoryItem>();
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // Ordering by descending Id puts the newest rows first, because AUTOINCREMENT Ids
                // only grow until EmptyQueueAsync resets the counter.
                command.CommandText = $"SELECT [Id], [FullPath], [IsDirectory], [Size], [Time], [Type] FROM [{TableName}] ORDER BY [Id] DESC LIMIT @Limit;";

                command.Parameters.Add("@Limit", DbType.Int32).Value = top;
                using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        ITransferHistoryItem item = new HistoryItem(reader);
                        result.Add(item);
                    }
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Saves the items one by one, and each insert also runs the trim. A failing item stops the
        /// loop, and the earlier items stay stored.
        /// </summary>
        public async Task SaveAsync(IEnumerable<ITransferHistoryItem> items, CancellationToken cancellationToken)
        {
            foreach (var item in items)
            {
                await SaveAsync(item, cancellationToken);
            }
        }

        public async Task SaveAsync(ITransferHistoryItem item, CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // In SQLite, LIMIT -1 OFFSET @Limit skips the newest @Limit rows and takes all the
                // rest, so those older rows are deleted. With 1,000,001 rows after an insert, only
                // the row with the lowest Id is removed. With fewer rows the subquery is empty and
                // nothing is deleted.
                command.CommandText =
                    @"INSERT INTO [TransferHistory] ([FullPath], [IsDirectory], [Size], [Time], [Type]) VALUES (@FullPath, @IsDirectory, @Size, @Time, @Type); DELETE FROM [TransferHistory] WHERE [Id] IN (SELECT [Id] FROM [TransferHistory] ORDER BY [Id] DESC LIMIT -1 OFFSET @Limit)";
                command.Parameters.Add("@FullPath", DbType.String).Value = item.FullPath;
                command.Parameters.Add("@IsDirectory", DbType.Boolean).Value = item.IsDirectory;
                command.Parameters.Add("@Size", DbType.String).Value = item.Size;
                // Time is converted to UTC and written without fractional seconds, so 09:15:42.300
                // UTC is stored as the text 09:15:42.
                command.Parameters.Add("@Time", DbType.String).Value = item.Time.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // The enum is stored by its name, which the HistoryItem constructor parses back
                // into TransferHistoryItemType.
                command.Parameters.Add("@Type", DbType.String).Value = item.Type.ToString();
                command.Parameters.Add("@Limit", DbType.UInt32).Value = HISTORYPOSTLIMIT;
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        public async Task EmptyQueueAsync(CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // Clearing the sqlite_sequence entry resets AUTOINCREMENT, so Ids restart from 1,
                // and the newest-first order starts again from there.
                command.CommandText = $"DELETE FROM [{TableName}]; DELETE FROM [sqlite_sequence] WHERE name='{TableName}';";
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// A read-only view of one row, built by column name from the current reader position, so
        /// the SELECT in GetAllAsync must include all six columns.
        /// </summary>
        private class HistoryItem : ITransferHistoryItem
        {
            public int Id { get; private set; }

            public string FullPath { get; private set; }

            public bool IsDirectory { get; private set; }

            public DateTime Time { get; private set; }

            public TransferHistoryItemType Type { get; private set; }

            public long Size { get; private set; }

            public HistoryItem(DbDataReader reader)
            {
                Id = DaoHelper.GetValue<int>(reader, "Id");

                FullPath = DaoHelper.GetValue<string>(reader, "FullPath");

                IsDirectory = DaoHelper.GetValue<bool>(reader, "IsDirectory");

                Size = DaoHelper.GetValue<long>(reader, "Size");

                var time = DaoHelper.GetValue<string>(reader, "Time");

                // Parsed with the invariant culture it was written with, then tagged Utc,
                // matching how it was written.
                Time = DateTime.SpecifyKind(DateTime.Parse(time, CultureInfo.InvariantCulture), DateTimeKind.Utc);

                Type = EnumHelper.ParseEnum<TransferHistoryItemType>(DaoHelper.GetValue<string>(reader, "Type"));
            }
        }
    }
}
