/*
 * Gets SQLite connections and closes all connections at once.
 */
using System.Data.SQLite;

namespace Mellera.OnlineBackup.Common.Interfaces
{
    public interface IConnectionManager
    {
        SQLiteConnection GetConnection();
        void CloseAllConnections();
    }
}
