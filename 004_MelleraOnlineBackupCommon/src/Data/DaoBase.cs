/*
 * Makes sure a DAO's table exists before it is used. ValidateTableAsync counts the sqlite_master
 * rows of type 'table' that carry the subclass's TableName. When the count is zero, it runs the
 * subclass's CreateTableStatement on the same command. Subclasses supply those two abstract
 * properties. The connection comes from the shared connection manager, so the check joins any
 * ambient transaction.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.Common.Data
{
    /// <summary>
    /// Base of the DAOs: each one owns a table, created from CreateTableStatement when missing.
    /// </summary>
    public abstract class DaoBase : IDaoBase
    {
        protected readonly IConnectionManager m_ConnectionManager;

        protected DaoBase(IConnectionManager connectionManager)
        {
            m_ConnectionManager = connectionManager;
        }

        protected abstract string TableName { get; }

        protected abstract string CreateTableStatement { get; }

        public async Task ValidateTableAsync(CancellationToken cancellationToken = default)
        {
            // Only the command is disposed. The connection belongs to the connection manager,
            // which keeps it per thread or per transaction.
            using (var command = m_ConnectionManager.GetConnection().CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT COUNT(*) FROM [sqlite_master] WHERE [type]='table' AND [name]=@Name;";
                command.Parameters.Add("@Name", DbType.String).Value = TableName;

                // Convert.ToInt64 accepts whatever numeric type the scalar comes back as. A count
                // of 0 means the table is missing and gets created; 1 means it exists and nothing
                // more runs.
                if (Convert.ToInt64(await command.ExecuteScalarAsync(cancellationToken)) == 0)
                {
                    // Clears the @Name parameter so it is not carried over into the create
                    // statement.
                    command.Parameters.Clear();
                    command.CommandText = CreateTableStatement;
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }
    }
}
