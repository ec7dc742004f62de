namespace Mellera.OnlineBackup.Common.Exceptions
{
    /// <summary>
    /// Codes carried by delete job errors.
    /// </summary>
    public enum DeleteManagerExceptionStatusCode
    {
        Unhandled,
        ConnectionError,
        MissingProduct,
        LocalDatabaseError,
        InternalServerError,
        UserAbort
    };
}
