namespace Mellera.OnlineBackup.Common.Exceptions
{
    /// <summary>
    /// Codes carried by restore job errors.
    /// </summary>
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
        LocalDatabaseError
    };
}
