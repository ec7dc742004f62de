using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Transactions;
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.Common.Data
{
    /// <summary>
    /// Hands out connections to the SQLite file in the local data folder. Inside a
    /// TransactionScope every DAO gets the one connection enlisted in that transaction (two
    /// would lock each other out); outside one, each thread has its own connection.
    /// </summary>
    public class ConnectionManager : IConnectionManager, System.IDisposable
    {
        private const string DatabaseFileName = "Settings.db";

        private readonly string m_ConnectionString;
        private readonly object m_Lock = new object();
        private readonly Dictionary<Transaction, SQLiteConnection> m_TransactionConnections = new Dictionary<Transaction, SQLiteConnection>();
        private readonly ThreadLocal<SQLiteConnection> m_ThreadConnections = new ThreadLocal<SQLiteConnection>(true);

        public ConnectionManager(IApplicationHelper applicationHelper)
        {
            m_ConnectionString = new SQLiteConnectionStringBuilder { DataSource = GetDatabasePath(applicationHelper) }.ToString();
        }

        public static string GetDatabasePath(IApplicationHelper applicationHelper)
        {
            return Path.Combine(applicationHelper.GetLocalAppDataDirectory(), DatabaseFileName);
        }

        public SQLiteConnection GetConnection()
        {
            Transaction transaction = Transaction.Current;

            if (transaction == null)
            {
                SQLiteConnection connection = m_ThreadConnections.Value;
                if (connection == null)
                {
                    connection = new SQLiteConnection(m_ConnectionString);
                    m_ThreadConnections.Value = connection;
                }

                if (connection.State != ConnectionState.Open)
                    connection.Open();

                return connection;
            }

            lock (m_Lock)
            {
                if (m_TransactionConnections.TryGetValue(transaction, out SQLiteConnection existing))
                    return existing;
            }

            // Opened outside the lock: opening enlists the connection, which waits while another
            // transaction writes, and that transaction's DAO calls come through here.
            var enlisted = new SQLiteConnection(m_ConnectionString);
            enlisted.Open();
            lock (m_Lock)
            {
                m_TransactionConnections.Add(transaction, enlisted);
            }
            transaction.TransactionCompleted += (sender, e) =>
            {
                lock (m_Lock)
                {
                    m_TransactionConnections.Remove(transaction);
                }
                enlisted.Dispose();
            };
            return enlisted;
        }

        public void CloseAllConnections()
        {
            foreach (SQLiteConnection connection in m_ThreadConnections.Values)
            {
                connection?.Close();
            }
        }

        public void Dispose()
        {
            CloseAllConnections();
        }
    }
}
