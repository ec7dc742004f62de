/*
 * Records file and directory paths in a SQLite BlackList table, each with a reason, and reads them
 * back as read-only items. Path is UNIQUE, so inserting a path that is already stored fails at the
 * database. Rows are added one by one, and they are removed by Id or all together, which also
 * resets the AUTOINCREMENT counter.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Data;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Enumerators;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Interfaces;
using System.IO;

namespace Mellera.OnlineBackup.Common.Dao.Impl
{
	public class BlackListDao : DaoBase, IBlackListDao
	{
		public BlackListDao(IConnectionManager connectionManager) : base(connectionManager)
		{ }

		protected override string TableName
		{
			get { return "BlackList"; }
		}

		protected override string CreateTableStatement
		{
			get { return "CREATE TABLE [BlackList] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [Path] VARCHAR(260) UNIQUE NOT NULL, [IsDirectory] BOOLEAN NOT NULL, [Reason] VARCHAR(64) NOT NULL);"; }
		}

		public async Task<int> CountAsync(CancellationToken cancellationToken)
		{
			var result = 0;
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				command.CommandText = "SELECT COUNT(*) FROM [BlackList];";

				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					if (await reader.ReadAsync(cancellationToken))
					{
						// If no row comes back, result stays 0.
						result = reader.GetInt32(0);
					}
				}
			}

			return result;
		}

		public async Task SaveAsync(IResourceItem blackListItem, CancellationToken cancellationToken)
		{
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				command.CommandText = "INSERT INTO [BlackList] ([Path], [IsDirectory], [Reason]) VALUES (@Path, @IsDirectory, @Reason);";

				command.Parameters.Add("@Path", DbType.String).Value = blackListItem.FullPath;
				// IsDirectory comes from the Directory attribute flag, so any item without that
				// flag is stored as a file.
				command.Parameters.Add("@IsDirectory", DbType.Boolean).Value = blackListItem.Attributes.HasFlag(FileAttributes.Directory);
				// The reason is stored by enum name, and GetAllAsync parses it back by that name.
				command.Parameters.Add("@Reason", DbType.String).Value = blackListItem.BlackListReason.ToString();

				await command.ExecuteNonQueryAsync(cancellationToken);
			}
		}

		public async Task SaveAsync(IEnumerable<IResourceItem> blackListItem, CancellationToken cancellationToken)
		{
			// Each item is a separate insert with no surrounding transaction. If one fails, for
			// example on a duplicate path, rows already inserted stay.
			foreach (var item in blackListItem)
			{
				await SaveAsync(item, cancellationToken);
			}
		}

		public async Task DeleteAsync(int id, CancellationToken cancellationToken)
		{
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				// An Id with no matching row deletes nothing and raises no error.
				command.CommandText = "DELETE FROM [BlackList] WHERE Id = @Id";
				command.Parameters.Add("@Id", DbType.Int32).Value = id;
				await command.ExecuteNonQueryAsync(cancellationToken);
			}
		}

		public async Task EmptyQueueAsync(CancellationToken cancellationToken)
		{
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				// Clearing the sqlite_sequence entry makes the next insert start again at Id 1.
				command.CommandText = "DELETE FROM [BlackList]; DELETE FROM [sqlite_sequence] WHERE name='BlackList';";
				await command.ExecuteNonQueryAsync(cancellationToken);
			}
		}

		public async Task<IEnumerable<IBlackListItem>> GetAllAsync(CancellationToken cancellationToken)
		{
			var result = new List<IBlackListItem>();
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				command.CommandText = "SELECT [Id], [Path], [IsDirectory], [Reason] FROM [BlackList];";
				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					while (await reader.ReadAsync(cancellationToken))
					{
						// Columns are read by position, so this order must match the SELECT list
						// above.
						var id = reader.GetInt32(0);
						var path = reader.GetString(1);
						var isDirectory = reader.GetBoolean(2);
						var reason = EnumHelper.ParseEnum<BlackListReason>(reader.GetString(3));

						IBlackListItem blackListItem = new BlackListItem(id, path, isDirectory, reason);
						result.Add(blackListItem);
					}

					reader.Close();
				}
			}

			return result;
		}

		private class BlackListItem : IBlackListItem
		{
			public BlackListItem(int id, string path, bool isDirectory, BlackListReason reason)
			{
				Id = id;
				Path = path;
				IsDirectory = isDirectory;
				Reason = reason;
			}

			public int Id { get; private set; }

			public string Path { get; private set; }

			public bool IsDirectory { get; private set; }

			public BlackListReason Reason { get; private set; }
		}
	}
}
