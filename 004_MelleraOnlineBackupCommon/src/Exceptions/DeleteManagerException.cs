using System;

namespace Mellera.OnlineBackup.Common.Exceptions
{
    /// <summary>
    /// An error of the delete job, with a status code that tells the UI how to react.
    /// </summary>
    public class DeleteManagerException : Exception
    {
        public DeleteManagerExceptionStatusCode StatusCode { get; }

        public DeleteManagerException(DeleteManagerExceptionStatusCode statusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }
    }
}
