using System;

namespace Mellera.OnlineBackup.Common.Exceptions
{
    /// <summary>
    /// An error of the upload job, with a status code that tells the UI how to react.
    /// </summary>
    public class UploadManagerException : Exception
    {
        public UploadManagerExceptionStatusCode StatusCode { get; }

        public UploadManagerException(UploadManagerExceptionStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public UploadManagerException(UploadManagerExceptionStatusCode statusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }
    }
}
