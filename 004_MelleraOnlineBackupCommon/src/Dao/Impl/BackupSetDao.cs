/*
 * Persists backup sets and their include and exclude path lists in two SQLite tables, BackupSet
 * and BackupSetItem, linked by BackupSetId, on the connection supplied by the connection manager.
 * Saving writes the set row first, by update or insert, and then rewrites all of that set's item
 * rows, so the stored items always mirror the lists in memory. Loading reads every item row into
 * memory first, then every set row, and attaches each set's matching items. Timestamps are stored
 * as invariant "yyyy-MM-dd HH:mm:ss" UTC text and enums as their names, and the nested
 * reader-based constructors parse them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Data;
using System.Data.SQLite;
using System.Data;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Entities;
using System.Data.Common;
using Mellera.OnlineBackup.Common.Interfaces;
using System.IO;

namespace Mellera.OnlineBackup.Common.Dao.Impl
{
	public class BackupSetDao : DaoBase, IBackupSetDao
	{
		public BackupSetDao(IConnectionManager connectionManager): base(connectionManager)
		{ }

		protected override string TableName
		{
			get
			{
				return "BackupSet";
			}
		}

		protected override string CreateTableStatement
		{
			get
			{
				// Both tables are created in one batch. Created, Modified, LastStatus and LastScan
				// hold text rather than native date or enum types.
				return "CREATE TABLE[BackupSet]([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] VARCHAR(256) NOT NULL, [LicenseId] UNIQUEIDENTIFIER NOT NULL, [Created] VARCHAR(64) NOT NULL, [Modified] VARCHAR(64) NOT NULL, [LastStatus] VARCHAR(64) NOT NULL, [LastScan] VARCHAR(64) NOT NULL); CREATE TABLE[BackupSetItem] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [BackupSetId] INTEGER NOT NULL REFERENCES[BackupSet]([Id]) ON DELETE CASCADE, [Path] VARCHAR(512) NOT NULL, [IsDirectory] BOOLEAN NOT NULL, [Type] VARCHAR(32) NOT NULL);";
			}
		}

		public async Task<IEnumerable<IBackupSet>> GetAllAsync(CancellationToken cancellationToken)
		{
			List<IBackupSet> result = new List<IBackupSet>();
			List<BackupSetItem> items = new List<BackupSetItem>();

			// One command is reused for two queries, so the first reader must be disposed before
			// the second query runs.
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				command.CommandText = "SELECT [Id], [BackupSetId], [Path], [IsDirectory], [Type] FROM [BackupSetItem]";

				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					// Items are loaded in full before any set is read, so each set can be filled
					// with an in-memory filter and no second query per set is needed.
					while (await reader.ReadAsync())
					{
						items.Add(new BackupSetItem(reader));
					}
				}

				command.CommandText = "SELECT [Id], [Name], [LicenseId], [LastStatus], [LastScan] FROM [BackupSet];";

				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					while (await reader.ReadAsync())
					{
						var backupSet = new BackupSet(reader);
						// Only Exclude and Include items are attached to a set. A set with no
						// matching rows keeps empty lists.
						backupSet.AddExclude(items.Where(e => e.BackupSetId.Equals(backupSet.Id) && e.Type.Equals(BackupSetItemType.Exclude)));
						backupSet.AddInclude(items.Where(e => e.BackupSetId.Equals(backupSet.Id) && e.Type.Equals(BackupSetItemType.Include)));
						result.Add(backupSet);
					}
				}
			}

			return result;
		}

		public async Task<IBackupSet> SaveAsync(IBackupSet backupSet, CancellationToken cancellationToken)
		{
			// An Id above zero marks a row that already exists. Zero or a negative Id means the
			// set is inserted.
			if (backupSet.Id > 0)
			{
				await UpdateBackupSet(backupSet, cancellationToken);
			}
			else
			{
				// The result is reassigned because the insert returns a new object carrying the
				// generated Id, and the item rows below must be written under that Id.
				backupSet = await InsertBackupSet(backupSet, cancellationToken);
			}

			await UpdateBackupSetItems(backupSet, cancellationToken);

			return backupSet;
		}

		public async Task DeleteAllAsync(CancellationToken cancellationToken)
		{
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				// Removing the BackupSet row from sqlite_sequence restarts AUTOINCREMENT numbering
				// at 1 for the next insert.
				command.CommandText = "DELETE FROM [BackupSet]; DELETE FROM [sqlite_sequence] WHERE name='BackupSet';";
				await command.ExecuteNonQueryAsync();
			}

			// The item table is also cleared explicitly, and its counter reset, once the set rows
			// are gone.
			await DeleteBackupSetItems(cancellationToken);
		}

		private async Task<IBackupSet> InsertBackupSet(IBackupSet backupSet, CancellationToken cancellationToken)
		{
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				// The insert and SELECT last_insert_rowid() run as one batch, so the reader's
				// first row holds the Id SQLite assigned to the new row.
				command.CommandText = "INSERT INTO [BackupSet] ([Name], [LicenseId], [Created], [Modified], [LastStatus], [LastScan]) VALUES(@Name, @LicenseId, @Created, @Modified, @LastStatus, @LastScan); SELECT last_insert_rowid();";

				command.Parameters.Add("@Name", DbType.String).Value = backupSet.Name;
				command.Parameters.Add("@LicenseId", DbType.Guid).Value = backupSet.LicenseId;
				// Created and Modified get the same current UTC time, to whole seconds, with no
				// fraction or offset.
				command.Parameters.Add("@Created", DbType.String).Value = DateTime.UtcNow.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
				command.Parameters.Add("@Modified", DbType.String).Value = DateTime.UtcNow.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
				command.Parameters.Add("@LastStatus", DbType.String).Value = backupSet.LastStatus.ToString();
				// ToUniversalTime leaves a Utc value unchanged and converts Local or Unspecified
				// values from local time, so the stored text is always UTC.
				command.Parameters.Add("@LastScan", DbType.String).Value = backupSet.LastScan.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					if (await reader.ReadAsync(cancellationToken))
					{
						var backupSetId = reader.GetInt32(0);
						// The incoming set's fields and item references are copied into a nested
						// BackupSet, since only that type can carry the new Id.
						return new BackupSet(backupSet, backupSetId);
					}
					else
					{
						throw new Exception("No rowid was collected after insert.");
					}
				}
			}
		}

		private async Task UpdateBackupSet(IBackupSet backupSet, CancellationToken cancellationToken)
		{
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				// Created is not touched here, and Modified is refreshed. If no row has this Id,
				// nothing changes and no error is raised.
				command.CommandText = "UPDATE [BackupSet] SET [Name]=@Name, [LicenseId]=@LicenseId, [Modified]=@Modified, [LastStatus]=@LastStatus, [LastScan]=@LastScan WHERE [Id]=@Id;";

				command.Parameters.Add("@Name", DbType.String).Value = backupSet.Name;
				command.Parameters.Add("@LicenseId", DbType.Guid).Value = backupSet.LicenseId;
				command.Parameters.Add("@Modified", DbType.String).Value = DateTime.UtcNow.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
				command.Parameters.Add("@LastStatus", DbType.String).Value = backupSet.LastStatus.ToString();
				command.Parameters.Add("@LastScan", DbType.String).Value = backupSet.LastScan.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
				command.Parameters.Add("@Id", DbType.Int32).Value = backupSet.Id;

				await command.ExecuteNonQueryAsync();
			}
		}

		private async Task UpdateBackupSetItems(IBackupSet backupSet, CancellationToken cancellationToken)
		{
			// Items are replaced wholesale, delete first and then reinsert, so each save gives
			// every item a new Id.
			await DeleteBackupSetItems(backupSet.Id, cancellationToken);

			foreach (var item in backupSet.IncludedPaths)
			{
				await SaveBackupSetItem(item, backupSet.Id, cancellationToken);
			}

			foreach (var item in backupSet.ExcludedPaths)
			{
				await SaveBackupSetItem(item, backupSet.Id, cancellationToken);
			}
		}

		private async Task DeleteBackupSetItems(CancellationToken cancellationToken)
		{
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				command.CommandText = "DELETE FROM [BackupSetItem]; DELETE FROM [sqlite_sequence] WHERE name='BackupSetItem';";
				// This overload clears items for every set and resets their AUTOINCREMENT counter.
				// It is used only by DeleteAllAsync.
				await command.ExecuteNonQueryAsync(cancellationToken);
			}
		}

		private async Task DeleteBackupSetItems(int backupSetId, CancellationToken cancellationToken)
		{
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				command.CommandText = "DELETE FROM [BackupSetItem] WHERE [BackupSetId] = @BackupSetId;";
				command.Parameters.Add("@BackupSetId", DbType.Int32).Value = backupSetId;
				await command.ExecuteNonQueryAsync(cancellationToken);
			}
		}

		private async Task SaveBackupSetItem(IBackupSetItem item, int backupSetId, CancellationToken cancellationToken)
		{
			using (var command = m_ConnectionManager.GetConnection().CreateCommand())
			{
				command.CommandType = CommandType.Text;
				// The BackupSetId written is the one passed in, not the item's own value, so items
				// follow the set's current Id.
				command.CommandText = "INSERT INTO [BackupSetItem] ([BackupSetId], [Path], [IsDirectory], [Type]) VALUES(@BackupSetId, @Path, @IsDirectory, @Type);";

				command.Parameters.Add("@BackupSetId", DbType.Int32).Value = backupSetId;
				command.Parameters.Add("@Path", DbType.String).Value = item.Path;
				command.Parameters.Add("@IsDirectory", DbType.Boolean).Value = item.IsDirectory;
				command.Parameters.Add("@Type", DbType.String).Value = item.Type;

				await command.ExecuteNonQueryAsync(cancellationToken);
			}
		}

		private class BackupSet : IBackupSet
		{
			/// <summary>
			/// Both lists start empty and allow duplicates. The Add and Remove methods below change
			/// them in place.
			/// </summary>
			private List<IBackupSetItem> m_IncludedPaths = new List<IBackupSetItem>();
			private List<IBackupSetItem> m_ExcludedPaths = new List<IBackupSetItem>();
			public int Id { get; private set; }
			public Guid LicenseId { get; private set; }
			public string Name { get; private set; }
			public LastStatus LastStatus { get; private set; }
			public DateTime LastScan { get; private set; }

			public IEnumerable<IBackupSetItem> IncludedPaths
			{
				get
				{
					return m_IncludedPaths;
				}
			}

			public IEnumerable<IBackupSetItem> ExcludedPaths
			{
				get
				{
					return m_ExcludedPaths;
				}
			}

			public BackupSet(IDataReader reader)
			{
				Id = DaoHelper.GetValue<int>(reader, "Id");
				LicenseId = DaoHelper.GetValue<Guid>(reader, "LicenseId");
				Name = DaoHelper.GetValue<string>(reader, "Name");
				// The stored text is already UTC, so SpecifyKind only sets the Kind and does not
				// shift the time.
				LastScan = DateTime.SpecifyKind(DaoHelper.GetValue<DateTime>(reader, "LastScan"), DateTimeKind.Utc);

				string lastStatusRaw = DaoHelper.GetValue<string>(reader, "LastStatus");
				// The text is parsed by enum member name, matching the ToString used on write.
				// Unknown text makes Enum.Parse throw.
				LastStatus = (LastStatus)Enum.Parse(typeof(LastStatus), lastStatusRaw);
			}

			public BackupSet(IBackupSet backupSet, int id)
			{
				this.Id = id;
				this.LicenseId = backupSet.LicenseId;
				this.Name = backupSet.Name;
				this.LastScan = backupSet.LastScan;
				this.LastStatus = backupSet.LastStatus;
				// The item references are copied into this object's own new lists, so later Add or
				// Remove calls on either object do not affect the other's lists.
				AddInclude(backupSet.IncludedPaths);
				AddExclude(backupSet.ExcludedPaths);
			}

			public void AddExclude(IEnumerable<IBackupSetItem> items)
			{
				foreach (var item in items)
				{
					AddExclude(item);
				}
			}

			public void AddExclude(IBackupSetItem item)
			{
				m_ExcludedPaths.Add(item);
			}

			public void RemoveExclude(IBackupSetItem item)
			{
				// List.Remove drops only the first equal entry and does nothing when the item is
				// absent.
				m_ExcludedPaths.Remove(item);
			}

			public void AddInclude(IEnumerable<IBackupSetItem> items)
			{
				foreach (var item in items)
				{
					AddInclude(item);
				}
			}

			public void AddInclude(IBackupSetItem item)
			{
				m_IncludedPaths.Add(item);
			}

			public void RemoveInclude(IBackupSetItem item)
			{
				m_IncludedPaths.Remove(item);
			}
		}

		private class BackupSetItem : IBackupSetItem
		{
			public int Id { get; set; }
			public int BackupSetId { get; set; }
			public string Path { get; set; }
			public bool IsDirectory { get; set; }
			public BackupSetItemType Type { get; set; }

			public BackupSetItem(IDataReader reader)
			{
				Id = DaoHelper.GetValue<int>(reader, "Id");
				BackupSetId = DaoHelper.GetValue<int>(reader, "BackupSetId");
				Path = DaoHelper.GetValue<string>(reader, "Path");
				IsDirectory = DaoHelper.GetValue<bool>(reader, "IsDirectory");
				string typeRaw = DaoHelper.GetValue<string>(reader, "Type");
				// The Type column holds the enum name, and it is parsed the same way as
				// LastStatus.
				Type = (BackupSetItemType)Enum.Parse(typeof(BackupSetItemType), typeRaw);
			}

			public override string ToString()
			{
				// For example, an Include item with path C:\Data gives "Include - C:\Data".
				return string.Format("{0} - {1}", Type.ToString(), Path);
			}
		}
	}
}
