/*
 * Turns any exception raised during a restore into a RestoreManagerException whose status code
 * callers can branch on. An ApiException is mapped by its server status code and keeps the server
 * message, except in the default case. Other exceptions are mapped by type: an existing
 * RestoreManagerException is returned as is, and anything unmatched becomes GeneralError with its
 * own message. Every new exception keeps the original as its inner exception.
 */
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.OnlineBackup.Common.Exceptions;
using System;
using System.Data.SQLite;
using System.Net.Http;

namespace Mellera.OnlineBackup.Core.Helpers
{
    internal static class RestoreManagerExceptionHelper
    {
        internal static RestoreManagerException Convert(System.Exception ex)
        {
            RestoreManagerException exception = null;
            if (ex is ApiException aex)
            {
                // Some codes share a result: BAD_REQUEST and INVALID_PATH both give
                // SourcePathError, and both unauthorized spellings give Unauthorized. NOT_FOUND
                // gives GeneralError but, unlike the default branch, keeps the server message.
                switch (aex.StatusCode)
                {
                    case StatusCode.BAD_REQUEST:
                    case StatusCode.INVALID_PATH:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.SourcePathError, aex.Message, aex);
                        break;
                    case StatusCode.ACCESS_DENIED:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.AccessDenied, aex.Message, aex);
                        break;
                    case StatusCode.CONFLICT:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.FileConflict, aex.Message, aex);
                        break;
                    case StatusCode.DAILY_UPLOAD_LIMIT_EXCEEDED:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.DailyUploadLimitExceeded, aex.Message, aex);
                        break;
                    case StatusCode.FILENAME_NOT_ALLOWED:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.FilenameNotAllowed, aex.Message, aex);
                        break;
                    case StatusCode.NOT_FOUND:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.GeneralError, aex.Message, aex);
                        break;
                    case StatusCode.FOLDER_COPY_SHARE_CONFLICT:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.FolderCopyShareConflict, aex.Message, aex);
                        break;
                    case StatusCode.FOLDER_MOVE_SHARE_CONFLICT:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.FolderMoveShareConflict, aex.Message, aex);
                        break;
                    case StatusCode.STORAGE_LIMIT_EXCEEDED:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.StorageLimitExceeded, aex.Message, aex);
                        break;
                    case StatusCode.Unauthorized:
                    case StatusCode.UNAUTHORIZED:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.Unauthorized, aex.Message, aex);
                        break;
                    case StatusCode.BadVersion:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.IncompatibleVersion, aex.Message, aex);
                        break;
                    case StatusCode.ConnectionError:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.ConnectionFailed, aex.Message, aex);
                        break;
                    case StatusCode.RequestTimeout:
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.Timeout, aex.Message, aex);
                        break;
                    default:
                        // Any code not listed here loses the server message and reads "Unhandled
                        // error!"; the code itself remains on the inner ApiException.
                        exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.GeneralError, "Unhandled error!", aex);
                        break;
                }
            }
            else if (ex is OperationCanceledException)
            {
                // A type check also matches subclasses, so a TaskCanceledException lands here as
                // Cancelled too.
                exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.Cancelled, "Operation was cancelled.", ex);
            }
            else if (ex is HttpRequestException)
            {
                // An HTTP transport failure is reported as SourcePathError with a fixed message.
                exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.SourcePathError, "Connection error", ex);
            }
            else if (ex is SQLiteException)
            {
                exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.DatabaseError, "Error when accessing setting database.", ex);
            }
            else if (ex is RestoreManagerException rme)
            {
                // An already converted exception comes back as the same instance, so converting a
                // result again changes nothing.
                exception = rme;
            }
            else
            {
                // A null argument matches no type check and fails here on ex.Message with a
                // NullReferenceException.
                exception = new RestoreManagerException(RestoreManagerExceptionStatusCode.GeneralError, ex.Message, ex);
            }
            return exception;
        }
    }
}
