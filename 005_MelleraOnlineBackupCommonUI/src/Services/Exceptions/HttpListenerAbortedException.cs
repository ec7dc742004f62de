/*
 * Declares an exception type that adds nothing beyond the three standard Exception constructors,
 * each passing its arguments to the base class.
 */
namespace Mellera.OnlineBackup.CommonUI.Services.Exceptions
{
    using System;

    public class HttpListenerAbortedException : Exception
    {
        public HttpListenerAbortedException()
        {
        }

        public HttpListenerAbortedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Stores the causing exception as InnerException.
        /// </summary>
        public HttpListenerAbortedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
