/*
 * Status codes for backup-manager exceptions. Aborted and OperationCancelled both equal UserAbort
 * (1), so they compare equal, a switch can use only one of them as a case label, and Enum.ToString
 * may print any of the three names.
 */
namespace Mellera.OnlineBackup.Common.Exceptions
{
    public enum BackupManagerExceptionStatusCode
    {
        /// <summary>
        /// Unhandled is 0, so default(BackupManagerExceptionStatusCode) and Unspecified both mean
        /// Unhandled. Inserting a member before the alias block shifts every later value and alias.
        /// </summary>
        Unhandled,
        UserAbort,
        LicenseNotFound,
        ProxyAuthenticationRequired,
        LockedDueToPayment,
        MissingProduct,
        InsufficientStorage,
        InternalServerError,
        BruteForceLocked,
        AccountLocked,
        Unauthorized,
        ConnectionError,
        AccountHasExpired,
        LocalDatabaseError,
        ApiError,
        BasketRetrivalError,
        ClientNotAuthorized,
        ClientVersionNoLongerSupported,
        ConfigurationFileChanged,
        ConnectionClosed,
        DatabaseIsCorrupt,
        FCCMustRenameSource,
        FileChanged,
        FileStorageIsDamaged,
        InternetProtectionContradictsCurrentState,
        InvalidToken,
        IoCriticalErrorInDatabase,
        ItemExsists,
        ResourceConflict,
        SessionExpired,
        ShowLoginDialog,
        TrialEnded,
        UnreadableFile,
        // Other names the code uses for the members above.
        Aborted = UserAbort,
        OperationCancelled = UserAbort,
        ConnectionFailed = ConnectionError,
        SettingsDataAccessError = LocalDatabaseError,
        StorageFull = InsufficientStorage,
        Unspecified = Unhandled
    };
}
