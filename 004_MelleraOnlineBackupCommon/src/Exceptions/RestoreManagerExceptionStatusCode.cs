/*
 * Status codes for restore-manager exceptions. Unhandled is 0, so a default value and GeneralError
 * both mean Unhandled. Cancelled equals UserAbort (1).
 */
namespace Mellera.OnlineBackup.Common.Exceptions
{
    public enum RestoreManagerExceptionStatusCode
    {
        Unhandled,
        UserAbort,
        ConnectionError,
        Unauthorized,
        AccountLocked,
        BruteForceLocked,
        InternalServerError,
        LicenseNotFound,
        MissingProduct,
        LockedDueToPayment,
        ProxyAuthenticationRequired,
        /// <summary>
        /// LocalDatabaseError is 11 here and DatabaseError is another name for it. In the upload
        /// enum the same member is 15.
        /// </summary>
        LocalDatabaseError,
        AccessDenied,
        DailyUploadLimitExceeded,
        ExpiredAccessToken,
        FileConflict,
        FilenameNotAllowed,
        FolderCopyShareConflict,
        FolderMoveShareConflict,
        IncompatibleVersion,
        SourcePathError,
        StorageLimitExceeded,
        Timeout,
        // Other names the code uses for the members above.
        Cancelled = UserAbort,
        ConnectionFailed = ConnectionError,
        DatabaseError = LocalDatabaseError,
        GeneralError = Unhandled
    };
}
