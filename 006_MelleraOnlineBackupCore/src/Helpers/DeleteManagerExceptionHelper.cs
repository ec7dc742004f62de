/*
 * Turns exceptions raised during server deletes into DeleteManagerException. Unlike the backup
 * helper, the API cases use fixed messages, and the API's own message is kept only on the inner
 * exception. Cancellation, HTTP failures and SQLite errors get the same treatment as in the backup
 * helper. An existing DeleteManagerException passes through unchanged, and any other exception
 * keeps its message under Unspecified. ex must not be null, because the last branch reads
 * ex.Message.
 */
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.OnlineBackup.Common.Exceptions;
using System;
using System.Data.SQLite;
using System.Net.Http;

namespace Mellera.OnlineBackup.Core.Helpers
{
    internal static class DeleteManagerExceptionHelper
    {
        /// <summary>
        /// Same mapping pattern as the backup helper, but with fewer API codes: anything besides
        /// the lock-out and connection codes and internal server error becomes Unspecified with a fixed message.
        /// </summary>
        internal static DeleteManagerException Convert(Exception ex)
        {
            DeleteManagerException ret = null;

            if (ex is ApiException apiEx)
            {
                switch (apiEx.StatusCode)
                {
                    case StatusCode.AccessForbidden:
                    case StatusCode.ApiLocked:
                    case StatusCode.ConnectionError:
                        // The two lock-out codes and the connection error all become
                        // ConnectionError, so a delete run reacts to them as it would to a lost
                        // connection.
                        ret = new DeleteManagerException(DeleteManagerExceptionStatusCode.ConnectionError, "Connection error", apiEx);
                        break;
                    case StatusCode.InternalServerError:
                        ret = new DeleteManagerException(DeleteManagerExceptionStatusCode.ServerError, "Internal server error", apiEx);
                        break;
                    default:
                        ret = new DeleteManagerException(DeleteManagerExceptionStatusCode.Unspecified, "Unhandled error!", apiEx);
                        break;
                }
            }
            else if (ex is OperationCanceledException)
            {
                ret = new DeleteManagerException(DeleteManagerExceptionStatusCode.Cancelled, "Operation was cancelled.", ex);
            }
            else if (ex is System.Threading.Tasks.TaskCanceledException)
            {
                ret = new DeleteManagerException(DeleteManagerExceptionStatusCode.Cancelled, "Operation was cancelled.", ex);
            }
            else if (ex is HttpRequestException)
            {
                // HttpRequestException shares the ConnectionError status with the API connection
                // codes above.
                ret = new DeleteManagerException(DeleteManagerExceptionStatusCode.ConnectionError, "Connection error", ex);
            }
            else if (ex is SQLiteException)
            {
                ret = new DeleteManagerException(DeleteManagerExceptionStatusCode.SettingsDataAccessError, "Error when accessing setting database.", ex);
            }
            else if (ex is DeleteManagerException upEx)
            {
                // Returning the same instance keeps an exception that was already converted from
                // being wrapped again.
                ret = upEx;
            }
            else
            {
                ret = new DeleteManagerException(DeleteManagerExceptionStatusCode.Unspecified, ex.Message, ex); 
            }

            return ret;
        }
    }
}
