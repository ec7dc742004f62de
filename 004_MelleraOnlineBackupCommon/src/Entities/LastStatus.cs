/*
 * Gives the outcome of the last run. Unknown, NotAvailable and None all equal 3.
 */
namespace Mellera.OnlineBackup.Common.Entities
{
    public enum LastStatus { NotFinished, Ok, Error, None, OkWithMissingBackupSetNodes, Scanning,
        Aborted = NotFinished, MissingBackupSetNode = OkWithMissingBackupSetNodes, NotAvailable = None, Unknown = None };
}
