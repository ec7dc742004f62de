/*
 * Keeps a persistent queue of resumable uploads in the SQLite table ResumableUpload: one row per
 * local file path, with its upload URI and a modification time. Callers insert an entry and get
 * back a copy carrying the generated Id. Later they look it up by path or take any one entry,
 * update or delete it by that Id, or empty the whole queue. Rows become objects through the
 * private ResumableUpload class, which reads columns by name. Modification times are written as
 * UTC text with whole seconds and marked UTC again when read.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Data;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.Common.Dao
{
    public class ResumableUploadDao : DaoBase, IResumableUploadDao
    {
        protected override string TableName
        {
            get { return "ResumableUpload"; }
        }

        protected override string CreateTableStatement
        {
            get
            {
                // The UNIQUE constraint on FullPath allows one queued upload per path, so
                // inserting a second entry for the same path fails. AUTOINCREMENT keeps Ids from
                // being reused after deletes.
                return "CREATE TABLE [ResumableUpload] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [FullPath] VARCHAR(260) UNIQUE NOT NULL, [UploadUri] VARCHAR(512) NOT NULL, [ModifyDate] VARCHAR(64) NOT NULL);";
            }
        }

        public ResumableUploadDao(IConnectionManager connectionManager)
            : base(connectionManager)
        {

        }

        /// <summary>
        /// Returns one queued entry, or null when the table is empty; with no ORDER BY, SQLite does
        /// not promise which row comes back.
        /// </summary>
        public async Task<IResumableUpload> GetFirstAsync(CancellationToken cancellationToken)
        {
            IResumableUpload result = null;

            using (DbCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT [Id], [FullPath], [UploadUri], [ModifyDate] FROM [ResumableUpload] LIMIT 1;";

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                    {
                        result = new ResumableUpload(reader);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the entry for an exact FullPath. The = comparison uses SQLite's default binary
        /// collation, so it is case-sensitive. Null is returned when nothing matches.
        /// </summary>
        public async Task<IResumableUpload> GetResumableUploadAsync(string fullPath, CancellationToken cancellationToken)
        {
            IResumableUpload result = null;

            using (SQLiteCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT [Id], [FullPath], [UploadUri], [ModifyDate] FROM [ResumableUpload] WHERE [FullPath]=@FullPath";
                command.Parameters.Add("@FullPath", DbType.String).Value = fullPath;

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                    {
                        result = new ResumableUpload(reader);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts the entry and returns a new object carrying the generated Id; the caller's
        /// object is left unchanged. Progress is copied into the result but has no column and is
        /// not stored.
        /// </summary>
        public async Task<IResumableUpload> InsertAsync(IResumableUpload resumableUpload, CancellationToken cancellationToken)
        {
            using (SQLiteCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // Both statements run in one command. The reader's row comes from the trailing
                // SELECT, whose single column is the rowid just assigned; that rowid is the Id,
                // since Id is the INTEGER PRIMARY KEY.
                command.CommandText = "INSERT INTO [ResumableUpload] ([FullPath], [UploadUri], [ModifyDate]) VALUES(@Path, @UploadUri, @ModifyDate); SELECT last_insert_rowid();";
                command.Parameters.Add("@Path", DbType.String).Value = resumableUpload.FullPath;
                command.Parameters.Add("@UploadUri", DbType.String).Value = resumableUpload.UploadUri.ToString();
                // Times are stored as UTC text without fractional seconds, so a value with
                // milliseconds reads back truncated to the second. A DateTime of Unspecified kind
                // is treated as local time by ToUniversalTime.
                command.Parameters.Add("@ModifyDate", DbType.String).Value = resumableUpload.ModifyDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                    {
                        return new ResumableUpload(reader.GetInt32(0), resumableUpload);
                    }
                    else
                    {
                        // Reached only if the trailing SELECT yielded no row.
                        throw new Exception("No rowid was collected after insert.");
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the path, URI and time of the row with the entry's Id; an Id with no row
        /// updates nothing and raises no error. Progress is not written.
        /// </summary>
        public async Task UpdateAsync(IResumableUpload resumableUpload, CancellationToken cancellationToken)
        {
            using (SQLiteCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "UPDATE [ResumableUpload] SET [FullPath]=@FullPath, [UploadUri]=@UploadUri, [ModifyDate]=@ModifyDate WHERE [Id]=@Id;";
                command.Parameters.Add("@Id", DbType.Int32).Value = resumableUpload.Id;
                command.Parameters.Add("@FullPath", DbType.String).Value = resumableUpload.FullPath;
                command.Parameters.Add("@UploadUri", DbType.String).Value = resumableUpload.UploadUri.ToString();
                command.Parameters.Add("@ModifyDate", DbType.String).Value = resumableUpload.ModifyDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Deletes by the entry's Id alone; its other fields play no part.
        /// </summary>
        public async Task DeleteAsync(IResumableUpload resumableUpload, CancellationToken cancellationToken)
        {
            await DeleteAsync(resumableUpload.Id, cancellationToken);
        }

        public async Task DeleteAsync(int id, CancellationToken cancellationToken)
        {

            using (SQLiteCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "DELETE FROM [ResumableUpload] WHERE Id = @Id";

                DbParameter idParameter = command.Parameters.Add("@Id", DbType.Int32);
                idParameter.Value = id;

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        public async Task EmptyQueueAsync(CancellationToken cancellationToken)
        {
            using (DbCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "DELETE FROM [ResumableUpload];";

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Implements IResumableUpload from stored data. It is built either from a reader
        /// positioned on a row, or from an existing entry plus a newly assigned Id. Only Progress
        /// can change after construction.
        /// </summary>
        private class ResumableUpload : IResumableUpload
        {
            public int Id { get; private set; }
            public string FullPath { get; private set; }
            public Int64 Progress { get; set; }
            public Uri UploadUri { get; private set; }
            public DateTime ModifyDate { get; private set; }

            public ResumableUpload(IDataReader reader)
            {
                Id = DaoHelper.GetValue<Int32>(reader, "Id");
                FullPath = DaoHelper.GetValue<string>(reader, "FullPath");
                // Progress has no column, so every entry read from the table starts at 0.
                Progress = 0;
                UploadUri = new Uri(DaoHelper.GetValue<string>(reader, "UploadUri"));
                // The stored text is UTC, so the kind is set to Utc; later ToUniversalTime calls
                // in InsertAsync and UpdateAsync then leave the value unshifted.
                ModifyDate = DateTime.SpecifyKind(DaoHelper.GetValue<DateTime>(reader, "ModifyDate"), DateTimeKind.Utc);
            }

            public ResumableUpload(int id, IResumableUpload resumableUpload)
            {
                this.Id = id;
                this.FullPath = resumableUpload.FullPath;
                this.UploadUri = resumableUpload.UploadUri;
                this.Progress = resumableUpload.Progress;
                // Keeps the caller's ModifyDate value and kind, not the truncated UTC text that
                // was stored.
                this.ModifyDate = resumableUpload.ModifyDate;
            }
        }
    }
}
