namespace Mellera.OnlineBackup.Common.Exceptions
{
    /// <summary>
    /// Codes carried by backup job errors; order fixes the stored integer values.
    /// </summary>
    public enum BackupManagerExceptionStatusCode
    {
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
        LocalDatabaseError
    };
}
