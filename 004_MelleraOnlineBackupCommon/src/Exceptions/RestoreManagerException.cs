using System;

namespace Mellera.OnlineBackup.Common.Exceptions
{
    /// <summary>
    /// An error of the restore job, with a status code that tells the UI how to react.
    /// </summary>
    public class RestoreManagerException : Exception
    {
        public RestoreManagerExceptionStatusCode StatusCode { get; }

        public RestoreManagerException(RestoreManagerExceptionStatusCode statusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }
    }
}
