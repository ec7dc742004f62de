/*
 * Status codes for upload-manager exceptions. Unlike the other manager enums, ConnectionError
 * comes first, so shared names carry different numbers here. For example, UserAbort is 12, and
 * Cancelled, OperationAborted and OperationCanceled all equal it.
 */
namespace Mellera.OnlineBackup.Common.Exceptions
{
    public enum UploadManagerExceptionStatusCode
    {
        /// <summary>
        /// ConnectionError is 0, so default(UploadManagerExceptionStatusCode) reads as
        /// ConnectionError, not Unhandled.
        /// </summary>
        ConnectionError,
        Unauthorized,
        AccountLocked,
        BruteForceLocked,
        InsufficientStorage,
        /// <summary>
        /// Unhandled is 5 and GeneralError aliases it. UnknownError is a separate member with value
        /// 33 and does not compare equal to either.
        /// </summary>
        Unhandled,
        LicenseNotFound,
        MissingProduct,
        ProxyAuthenticationRequired,
        LockedDueToPayment,
        AccountHasExpired,
        InternalServerError,
        UserAbort,
        FileLocked,
        InvalidLicense,
        LocalDatabaseError,
        TimeOut,
        AccessDenied,
        BadRequest,
        ConnectionClosed,
        DailyUploadLimitExceeded,
        FileConflict,
        FilenameNotAllowed,
        FilenamePathNotAllowed,
        FolderCopyShareConflict,
        FolderMoveShareConflict,
        InvalidServerResponse,
        InvalidToken,
        PcIsNotLinked,
        RejectedBackupItemNameRestrictions,
        SessionExpired,
        ShowLoginDialog,
        StorageLimitExceeded,
        UnknownError,
        UploadIsBlockedByServer,
        // Other names the code uses for the members above.
        Cancelled = UserAbort,
        OperationAborted = UserAbort,
        OperationCanceled = UserAbort,
        ConnectionFailed = ConnectionError,
        DatabaseError = LocalDatabaseError,
        /// <summary>
        /// InvalidDatabase and DatabaseError both equal LocalDatabaseError (15).
        /// </summary>
        InvalidDatabase = LocalDatabaseError,
        FileIsLocked = FileLocked,
        GeneralError = Unhandled,
        InsufficientSpace = InsufficientStorage,
        ServerError = InternalServerError,
        TrialEndedOrSubscriptionDiscontinued = AccountHasExpired
    };
}
