/*
 * Turns any exception raised during backup work into a BackupManagerException whose status code
 * the backup core can act on. An ApiException is mapped case by case from the wrapper's status
 * code and keeps the API message, with the original exception stored as the inner exception.
 * Cancellation, HTTP and SQLite exceptions get a fixed message instead. An existing
 * BackupManagerException is returned as it is, and any other exception becomes Unspecified with
 * its own message.
 */
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.OnlineBackup.Common.Exceptions;
using ApiStatusCode = Mellera.Api4.Wrapper.Exceptions.StatusCode;
using System.Net.Http;
using System;
using log4net;
using System.Reflection;
using System.Data.SQLite;

namespace Mellera.OnlineBackup.Core.Helpers
{
    public class BackupManagerExceptionHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The result is returned, not thrown, so the caller decides whether to throw it. ex must
        /// not be null: a null passes every type test and then fails in the last branch on
        /// ex.Message.
        /// </summary>
        internal static BackupManagerException Convert(Exception ex)
        {
            BackupManagerException ret = null;

            // ApiException is tested first, so its status code decides the result before any of
            // the type checks below.
            if (ex is ApiException apiEx)
            {
                switch (apiEx.StatusCode)
                {
                    // The two lock-out codes and the connection error count as connection errors, so
                    // callers treat them like a lost connection rather than an account problem.
                    case ApiStatusCode.AccessForbidden:
                    case ApiStatusCode.ApiLocked:
                    case ApiStatusCode.ConnectionError:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.ConnectionError, apiEx.Message, apiEx);
                        break;
                    // BadValue means the server rejected a value it was sent, and here that is
                    // reported as a file that could not be read.
                    case ApiStatusCode.BadValue:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.UnreadableFile, apiEx.Message, apiEx);
                        break;
                    case ApiStatusCode.BadVersion:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.ClientVersionNoLongerSupported, apiEx.Message, apiEx);
                        break;
                    // A checksum mismatch is reported as FileChanged: the content the server
                    // received does not match the checksum that was sent with it.
                    case ApiStatusCode.ChecksumMismatch:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.FileChanged, apiEx.Message, apiEx);
                        break;
                    case ApiStatusCode.Conflict:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.ResourceConflict, apiEx.Message, apiEx);
                        break;
                    case ApiStatusCode.Forbidden:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.ClientNotAuthorized, apiEx.Message, apiEx);
                        break;
                    case ApiStatusCode.FullStorage:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.StorageFull, apiEx.Message, apiEx);
                        break;
                    // Every internal server error becomes BasketRetrivalError, whatever request
                    // caused it.
                    case ApiStatusCode.InternalServerError:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.BasketRetrivalError, apiEx.Message, apiEx);
                        break;
                    case ApiStatusCode.ItemExists:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.ItemExsists, apiEx.Message, apiEx);
                        break;
                    case ApiStatusCode.Locked:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.AccountLocked, apiEx.Message, apiEx);
                        break;
                    case ApiStatusCode.Unauthorized:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.Unauthorized, apiEx.Message, apiEx);
                        break;
                    case ApiStatusCode.AuthenticationError:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.InvalidToken, apiEx.Message, apiEx);
                        break;
                    case ApiStatusCode.PaymentRequired:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.TrialEnded, apiEx.Message, apiEx);
                        break;
                    // This computer's backup client is gone from the account.
                    case ApiStatusCode.ItemNotFound:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.ConfigurationFileChanged, apiEx.Message, apiEx);
                        break;
                    // Undefined keeps the API's own message, while the default case below swaps in
                    // a fixed text and leaves the API message only on the inner exception.
                    case ApiStatusCode.Undefined:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.Unspecified, apiEx.Message, apiEx);
                        break;
                    default:
                        ret = new BackupManagerException(BackupManagerExceptionStatusCode.Unspecified, "Unhandled error!", apiEx);
                        break;
                }
            }
            else if (ex is OperationCanceledException)
            {
                ret = new BackupManagerException(BackupManagerExceptionStatusCode.OperationCancelled, "Operation was cancelled.", ex);
            }
            else if (ex is HttpRequestException)
            {
                // Transport failures get the same status as the API's connection codes above, so
                // callers handle both kinds of failure the same way.
                ret = new BackupManagerException(BackupManagerExceptionStatusCode.ConnectionError, "Connection error", ex);
            }
            else if (ex is SQLiteException)
            {
                ret = new BackupManagerException(BackupManagerExceptionStatusCode.SettingsDataAccessError, "Error when accessing setting database.", ex);
            }
            else if (ex is BackupManagerException backupManagerException)
            {
                // Passing the exception through unchanged means an already converted exception,
                // converted again by an outer catch, comes back as the same instance and not
                // wrapped a second time.
                ret = backupManagerException;
            }
            else
            {
                // The message of the unknown exception is kept so the reason stays visible to
                // whoever reports the error.
                ret = new BackupManagerException(BackupManagerExceptionStatusCode.Unspecified, ex.Message, ex); 
            }

            return ret;
        }
    }
}
