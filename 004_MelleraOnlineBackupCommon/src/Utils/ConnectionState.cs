/*
 * A two-state network flag. Up is 0, so default(ConnectionState) is Up.
 */
namespace Mellera.OnlineBackup.Common.Utils
{
    public enum ConnectionState { Up, Down }
}
