using System;

namespace Mellera.OnlineBackup.Common.Exceptions
{
    /// <summary>
    /// An error of the backup job, with a status code that tells the UI how to react.
    /// </summary>
    public class BackupManagerException : Exception
    {
        public BackupManagerExceptionStatusCode StatusCode { get; }

        public BackupManagerException(BackupManagerExceptionStatusCode statusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }
    }
}
