/*
 * Stores the upload queue in a SQLite table. Each row holds a path, a size, a directory flag, a
 * modify time and an IsFailed flag, and that flag splits the rows into pending and failed. Each of
 * the three Take methods reads one pending row, then deletes it by Id in a second command, and
 * returns the removed item, or null if no row matched. Saves insert rows. The table's UNIQUE(Path)
 * ON CONFLICT REPLACE rule makes saving a path that is already present replace the old row. Every
 * command runs on the connection handed out by the connection manager inherited from DaoBase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Data;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.Common.Dao.Impl
{
    public class UploadQueueDao : DaoBase, IUploadQueueDao
    {
        public UploadQueueDao(IConnectionManager connectionManager) : base(connectionManager)
        {
        }

        #region Public methods

        /// <summary>
        /// The query has LIMIT 1 and no ORDER BY, so the row returned is whichever pending row
        /// SQLite yields first.
        /// </summary>
        public async Task<IUploadQueueItem> TakeFirstAsync(CancellationToken cancellationToken)
        {
            IUploadQueueItem result = null;

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT [Id]
                                             , [Path]
                                             , [Size]
                                             , [IsDirectory]
                                             , [ModifyDate]
                                          FROM [UploadQueue]
                                         WHERE [IsFailed]=0
                                         LIMIT 1;";

                // The reader is disposed before Delete runs, so the select has finished before the
                // delete command is created.
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                        result = new UploadQueueItem(reader);
                }
            }

            // Id is an int, so result?.Id is null only when no row was read. When nothing was
            // found, no delete is issued.
            if (result?.Id != null) await Delete(result.Id, cancellationToken);

            return result;
        }
		 /// <summary>
		 /// Considers only pending files, because IsDirectory=0 excludes directories, and orders
		 /// them by Size ascending. For sizes 500, 20 and 3000, the item of size 20 is taken. If
		 /// only directories are pending, it returns null.
		 /// </summary>
		 public async Task<IUploadQueueItem> TakeSmallestAsync(CancellationToken cancellationToken)
        {
            IUploadQueueItem result = null;

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT [Id]
                                             , [Path]
                                             , [Size]
                                             , [IsDirectory]
                                             , [ModifyDate]
                                          FROM [UploadQueue]
                                         WHERE [IsFailed]=0 And [IsDirectory]=0
                                         ORDER BY [Size]
                                         LIMIT 1;";

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                        result = new UploadQueueItem(reader);
                }
            }

            if (result?.Id != null) await Delete(result.Id, cancellationToken);

            return result;
        }
		
		/// <summary>
		/// Matches the exact Path among pending rows only. A path that exists only as a failed row
		/// is not taken, and null is returned.
		/// </summary>
		public async Task<IUploadQueueItem> TakeFromPathAsync(string fullPath, CancellationToken cancellationToken)
        {
            IUploadQueueItem result = null;

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT [Id]
                                             , [Path]
                                             , [Size]
                                             , [IsDirectory]
                                             , [ModifyDate]
                                          FROM [UploadQueue]
                                         WHERE [Path]=@Path
                                           AND [IsFailed]=0
                                         LIMIT 1;";
                // The path is bound as a parameter, so any quotes in it are passed as data rather
                // than parsed as SQL.
                command.Parameters.Add("@Path", DbType.String).Value = fullPath;

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                        result = new UploadQueueItem(reader);
                }
            }

            if (result?.Id != null) await Delete(result.Id, cancellationToken);

            return result;
        }

        /// <summary>
        /// The default of 1000 applies only when this class is called directly. The caching wrapper
        /// always passes its own limit. In SQLite, a negative LIMIT removes the cap.
        /// </summary>
        public async Task<IEnumerable<IUploadQueueItem>> GetAllAsync(int limit = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            List<IUploadQueueItem> result = new List<IUploadQueueItem>();

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT [Id]
                                             , [Path]
                                             , [Size]
                                             , [IsDirectory]
                                             , [ModifyDate]
                                          FROM [UploadQueue]
                                         WHERE [IsFailed]=0
                                         LIMIT @Limit;";
                command.Parameters.Add("@Limit", DbType.Int32).Value = limit;

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        var uploadQueueItem = new UploadQueueItem(reader);
                        result.Add(uploadQueueItem);
                    }
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Mirrors GetAllAsync but returns only rows flagged as failed. Its default limit is 10000.
        /// </summary>
        public async Task<IEnumerable<IUploadQueueItem>> GetAllFailedAsync(int limit = 10000, CancellationToken cancellationToken = default(CancellationToken))
        {
            List<IUploadQueueItem> result = new List<IUploadQueueItem>();

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT [Id]
                                             , [Path]
                                             , [Size]
                                             , [IsDirectory]
                                             , [ModifyDate]
                                          FROM [UploadQueue]
                                         WHERE [IsFailed]=1
                                         LIMIT @Limit;";
                command.Parameters.Add("@Limit", DbType.Int32).Value = limit;

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        var uploadQueueItem = new UploadQueueItem(reader);
                        result.Add(uploadQueueItem);
                    }
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// There is no IsFailed filter, so both pending and failed rows count. Reading a single row
        /// is enough to answer.
        /// </summary>
        public async Task<bool> ExistsAsync(string path, CancellationToken cancellationToken)
        {
            bool result = false;

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT *
                                          FROM [UploadQueue]
                                         WHERE [Path]=@Path;";
                command.Parameters.Add("@Path", DbType.String).Value = path;

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                        result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks pending rows only. LIMIT 1 lets SQLite stop at the first match.
        /// </summary>
        public async Task<bool> AnyAsync(CancellationToken cancellationToken)
        {
            bool result = false;

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT *
                                          FROM [UploadQueue]
                                         WHERE [IsFailed]=0
                                         LIMIT 1;";

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                        result = true;
                }
            }
            return result;
        }

        public async Task<bool> AnyFailedAsync(CancellationToken cancellationToken)
        {
            bool result = false;

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT *
                                          FROM [UploadQueue]
                                         WHERE [IsFailed]=1
                                         LIMIT 1;";

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                        result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// COUNT(*) always returns one row, which is 0 when nothing is pending. The value is read
        /// as a 32-bit integer.
        /// </summary>
        public async Task<int> CountAsync(CancellationToken cancellationToken)
        {
            int result = 0;

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT COUNT(*)
                                          FROM [UploadQueue]
                                         WHERE [IsFailed]=0;";

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                        result = reader.GetInt32(0);
                }
            }
            return result;
        }

        public async Task<long> TotalQueueSizeAsync(CancellationToken cancellationToken)
        {
            long result = 0;

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // SUM over zero rows yields NULL, and IFNULL turns it into 0 so that GetInt64 has
                // a number to read. Directories and failed rows are excluded from the total.
                command.CommandText = @"SELECT IFNULL(SUM([Size]),0)
                                          FROM [UploadQueue]
                                         WHERE [IsDirectory]=0
                                           AND [IsFailed]=0;";

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                        result = reader.GetInt64(0);
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts the item as pending, with IsFailed set to 0. Because of the unique-path rule,
        /// saving a path already queued, even as a failed row, deletes that row and inserts a new
        /// pending row with a new Id.
        /// </summary>
        public async Task SaveAsync(IResourceItem uploadQueueItem, CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"INSERT INTO [UploadQueue]
                                                  ([Path], [Size], [IsDirectory], [ModifyDate], [IsFailed])
                                           VALUES (@Path, @Size, @IsDirectory, @ModifyDate, 0);";
                command.Parameters.Add("@Path", DbType.String).Value = uploadQueueItem.FullPath;
                command.Parameters.Add("@Size", DbType.Int64).Value = uploadQueueItem.Size;
                // The directory flag comes from the Directory bit of the item's file attributes.
                command.Parameters.Add("@IsDirectory", DbType.Boolean).Value = uploadQueueItem.Attributes.HasFlag(System.IO.FileAttributes.Directory);
                // The time is stored as UTC text in invariant culture, with fractional seconds
                // dropped. For example, a local 14:30:05.7 at UTC+2 is stored as 12:30:05.
                command.Parameters.Add("@ModifyDate", DbType.String).Value = uploadQueueItem.Modified.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        public async Task SaveAsync(IEnumerable<IResourceItem> uploadQueueItems, CancellationToken cancellationToken)
        {
            // Each item is inserted by its own awaited command, one after another, with no
            // transaction around them. An exception partway through leaves the earlier items
            // already saved.
            foreach (var item in uploadQueueItems) await SaveAsync(item, cancellationToken);
        }

        public async Task EmptyQueueAsync(CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // Removes every row, pending and failed. It then resets the AUTOINCREMENT counter
                // in sqlite_sequence, so the next inserted Id starts again from 1.
                command.CommandText = @"DELETE FROM [UploadQueue]; DELETE FROM [sqlite_sequence] WHERE name='UploadQueue';";

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Counts only failed rows; the count query returns 0 when none exist.
        /// </summary>
        public async Task<int> CountFailedAsync(CancellationToken cancellationToken)
        {
            int result = 0;

            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT COUNT(*)
                                          FROM [UploadQueue]
                                         WHERE [IsFailed]=1;";

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                        result = reader.GetInt32(0);
                }
            }
            return result;
        }

        /// <summary>
        /// Same insert as SaveAsync except that IsFailed is 1. The unique-path rule also applies,
        /// so a pending row with the same path is replaced by this failed one.
        /// </summary>
        public async Task SaveFailedAsync(IResourceItem uploadQueueItem, CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"INSERT INTO [UploadQueue]
                                                  ([Path], [Size], [IsDirectory], [ModifyDate], [IsFailed])
                                           VALUES (@Path, @Size, @IsDirectory, @ModifyDate, 1);";
                command.Parameters.Add("@Path", DbType.String).Value = uploadQueueItem.FullPath;
                command.Parameters.Add("@Size", DbType.Int64).Value = uploadQueueItem.Size;
                command.Parameters.Add("@IsDirectory", DbType.Boolean).Value = uploadQueueItem.Attributes.HasFlag(System.IO.FileAttributes.Directory);
                command.Parameters.Add("@ModifyDate", DbType.String).Value = uploadQueueItem.Modified.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        public async Task PutFailedBackInQueueAsync(CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // One statement turns every failed row back into a pending row. The rows keep
                // their Ids, so no new Ids are assigned.
                command.CommandText = @"UPDATE [UploadQueue] SET [IsFailed]=0 WHERE [IsFailed]=1;";

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Removes a single row by its primary key. The Take methods call it after reading the row.
        /// </summary>
        private async Task Delete(int id, CancellationToken cancellationToken)
        {
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "DELETE FROM [UploadQueue] WHERE Id = @Id";
                command.Parameters.Add("@Id", DbType.Int32).Value = id;

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        #endregion Private methods

        #region Overrides

        protected override string TableName => "UploadQueue";
        /// <summary>
        /// Provides the schema to DaoBase. [Id] INTEGER PRIMARY KEY AUTOINCREMENT is what creates
        /// the sqlite_sequence entry that EmptyQueueAsync resets. SQLite does not enforce the
        /// VARCHAR lengths.
        /// </summary>
        protected override string CreateTableStatement
        {
            get
            {
                return @"CREATE TABLE [UploadQueue] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [Path] VARCHAR(260) NOT NULL, [Size] INTEGER NOT NULL, [IsDirectory] BOOLEAN NOT NULL, [ModifyDate] VARCHAR(64) NOT NULL, [IsFailed] BOOLEAN NOT NULL, UNIQUE ([Path]) ON CONFLICT REPLACE);";
            }
        }

        #endregion Overrides

        /// <summary>
        /// An item built from the reader's current row, mapping each property to the column of the
        /// same name through DaoHelper.
        /// </summary>
        private class UploadQueueItem : IUploadQueueItem
        {
            #region Properties

            public int Id { get; set; }
            public int RemoteId { get; set; }
            public string Path { get; set; }
            public long Size { get; set; }
            public DateTime ModifyDate { get; set; }
            public bool IsDirectory { get; set; }

            #endregion Properties

            #region Constructor

            public UploadQueueItem(IDataReader reader)
            {
                Id = DaoHelper.GetValue<int>(reader, "Id");
                RemoteId = DaoHelper.GetValue<int>(reader, "RemoteId");
                Path = DaoHelper.GetValue<string>(reader, "Path");
                Size = DaoHelper.GetValue<long>(reader, "Size");
                IsDirectory = DaoHelper.GetValue<bool>(reader, "IsDirectory");
                // SpecifyKind only relabels the value as UTC without shifting it. This matches the
                // UTC text that the save methods write.
                ModifyDate = DateTime.SpecifyKind(DaoHelper.GetValue<DateTime>(reader, "ModifyDate"), DateTimeKind.Utc);
            }

            #endregion Constructor
        }
    }
}
