/*
 * Tells whether a progress report concerns reading data or writing it.
 */
namespace Mellera.OnlineBackup.Core.Utils
{
    internal enum ProgressChangedType
    {
        Read,
        Write
    }
}
