/*
 * Stores application settings as key/value rows in the AppSettings table of the SQLite database
 * reached through the base class's connection manager. Each method builds one parameterized
 * command on that connection, runs it and disposes it before returning. Saving upserts by key.
 * Reading returns either one value or every pair. Deleting removes either one key or all rows. The
 * table name and creation statement are handed to the base class through the two overridden
 * properties.
 */
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Data;
using System.Collections.Generic;
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.Common.Dao.Impl
{
    public class AppSettingDao : DaoBase, IAppSettingDao
    {
        public AppSettingDao(IConnectionManager connectionManager)
            : base(connectionManager)
        {

        }

        /// <summary>
        /// Upserts a setting: SQLite's INSERT OR REPLACE removes any row whose Id equals key before
        /// inserting. So SaveAsync("a","1") followed by SaveAsync("a","2") leaves a single row with
        /// value 2.
        /// </summary>
        public async Task SaveAsync(string key, string value, CancellationToken cancellationToken)
        {
            using (SQLiteCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "INSERT OR REPLACE INTO AppSettings (Id, Value) VALUES(@Id, @Value)";

                command.Parameters.Add("@Id", DbType.String).Value = key;
                command.Parameters.Add("@Value", DbType.String).Value = value;

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Removes the row for key; a key with no row deletes nothing and raises no error.
        /// </summary>
        public async Task DeleteAsync(string key, CancellationToken cancellationToken)
        {

            using (SQLiteCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "DELETE FROM AppSettings WHERE Id = @Id";

                DbParameter idParameter = command.Parameters.Add("@Id", DbType.String);
                idParameter.Value = key;

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Clears every setting by deleting all rows; the table itself stays.
        /// </summary>
        public async Task DeleteAsync(CancellationToken cancellationToken)
        {

            using (DbCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "DELETE FROM AppSettings";

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Returns the stored value for key, or null when no row matches; since Id is the primary
        /// key, at most one row can be read.
        /// </summary>
        public async Task<string> GetAsync(string key, CancellationToken cancellationToken)
        {

            using (SQLiteCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT Id, Value FROM AppSettings WHERE Id = @Id";

                DbParameter idParameter = command.Parameters.Add("@Id", DbType.String);
                idParameter.Value = key;

                using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (await reader.ReadAsync(cancellationToken))
                    {
                        return (string)reader["Value"];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a dictionary of every setting keyed by Id. Add cannot meet a duplicate key
        /// because Id is the table's primary key. An empty table yields an empty dictionary, not
        /// null.
        /// </summary>
        public async Task<IDictionary<string, string>> GetAsync(CancellationToken cancellationToken)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            using (DbCommand command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT Id, Value FROM AppSettings";


                using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (reader.Read())
                    {
                        result.Add((string)reader["Id"], (string)reader["Value"]);
                    }
                }
            }

            return result;
        }

        protected override string TableName
        {
            get { return "AppSettings"; }
        }

        protected override string CreateTableStatement
        {
            // SQLite does not enforce VARCHAR lengths, so the 40 and 256 sizes are declarations
            // only, while the NOT NULL constraints are enforced.
            get { return "CREATE TABLE AppSettings (Id VARCHAR(40) NOT NULL PRIMARY KEY, Value VARCHAR(256) NOT NULL);"; }
        }
    }
}
