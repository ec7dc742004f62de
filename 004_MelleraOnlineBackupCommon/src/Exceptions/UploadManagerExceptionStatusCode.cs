namespace Mellera.OnlineBackup.Common.Exceptions
{
    /// <summary>
    /// Codes carried by upload job errors, including cases only an upload meets, such as a locked
    /// file.
    /// </summary>
    public enum UploadManagerExceptionStatusCode
    {
        ConnectionError,
        Unauthorized,
        AccountLocked,
        BruteForceLocked,
        InsufficientStorage,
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
        TimeOut
    };
}
