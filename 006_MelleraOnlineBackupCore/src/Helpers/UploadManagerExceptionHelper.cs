/*
 * Turns any exception raised during an upload into an UploadManagerException whose status code
 * callers can branch on. An ApiException is mapped by its status code and carries that code's text
 * as the message, not the server message. Other exceptions are mapped by type in a fixed order,
 * and an existing UploadManagerException is returned unchanged. Anything unmatched becomes
 * GeneralError with its own message, and every new exception keeps the original as its inner
 * exception.
 */
using log4net;
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.OnlineBackup.Common.Exceptions;
using System;
using System.Data.SQLite;
using System.Net.Http;
using System.Reflection;

namespace Mellera.OnlineBackup.Core.Helpers
{
    internal class UploadManagerExceptionHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal static UploadManagerException Convert(System.Exception ex)
        {
            UploadManagerException exception = null;

            if (ex is ApiException aex)
            {
                // Some codes share a result: BAD_REQUEST and INVALID_PATH both give BadRequest,
                // and both unauthorized spellings give Unauthorized. FILENAME_PATH_NOT_ALLOWED and
                // INSUFFICIENT_STORAGE have their own results here, while BadVersion and
                // RequestTimeout fall to the default.
                switch (aex.StatusCode)
                {
                    case StatusCode.BAD_REQUEST:
                    case StatusCode.INVALID_PATH:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.BadRequest, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.ACCESS_DENIED:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.AccessDenied, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.CONFLICT:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.FileConflict, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.DAILY_UPLOAD_LIMIT_EXCEEDED:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.DailyUploadLimitExceeded, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.FILENAME_NOT_ALLOWED:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.FilenameNotAllowed, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.FILENAME_PATH_NOT_ALLOWED:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.FilenamePathNotAllowed, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.NOT_FOUND:
                        // NOT_FOUND is reported only as GeneralError, though with its code text as
                        // the message rather than the default text.
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.GeneralError, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.FOLDER_COPY_SHARE_CONFLICT:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.FolderCopyShareConflict, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.FOLDER_MOVE_SHARE_CONFLICT:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.FolderMoveShareConflict, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.STORAGE_LIMIT_EXCEEDED:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.StorageLimitExceeded, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.Unauthorized:
                    case StatusCode.UNAUTHORIZED:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.Unauthorized, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.INSUFFICIENT_STORAGE:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.InsufficientStorage, aex.StatusCode.ToString(), aex);
                        break;
                    case StatusCode.ConnectionError:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.ConnectionFailed, aex.StatusCode.ToString(), aex);
                        break;
                    // This computer's backup client is gone from the account.
                    case StatusCode.ItemNotFound:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.PcIsNotLinked, aex.StatusCode.ToString(), aex);
                        break;
                    // A required payment is reported as the trial or subscription having ended.
                    case StatusCode.PaymentRequired:
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.TrialEndedOrSubscriptionDiscontinued, aex.StatusCode.ToString(), aex);
                        break;

                    default:
                        // Any code not listed here gets "Unhandled error!" as its message; the
                        // code stays on the inner ApiException.
                        exception = new UploadManagerException(UploadManagerExceptionStatusCode.GeneralError, "Unhandled error!", aex);
                        break;
                }
            }
            else if (ex is UploadManagerException ume)
            {
                // This check comes before the other type checks, so an UploadManagerException is
                // returned as the same instance and conversion can be repeated safely.
                exception = ume;
            }
            else if (ex is OperationCanceledException)
            {
                // A type check also matches subclasses, so a TaskCanceledException also becomes
                // Cancelled.
                exception = new UploadManagerException(UploadManagerExceptionStatusCode.Cancelled, "Operation was cancelled.", ex);
            }
            else if (ex is HttpRequestException)
            {
                // An HTTP transport failure is reported as BadRequest with a fixed message.
                exception = new UploadManagerException(UploadManagerExceptionStatusCode.BadRequest, "Connection error", ex);
            }
            else if (ex is SQLiteException)
            {
                exception = new UploadManagerException(UploadManagerExceptionStatusCode.DatabaseError, "Error when accessing setting database.", ex);
            }
            else
            {
                // A null argument matches no type check and fails here on ex.Message with a
                // NullReferenceException.
                exception = new UploadManagerException(UploadManagerExceptionStatusCode.GeneralError, ex.Message, ex);
            }
            return exception;
        }
    }
}
