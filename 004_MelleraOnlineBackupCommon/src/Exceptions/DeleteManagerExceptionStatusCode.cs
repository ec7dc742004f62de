/*
 * Status codes for delete-manager exceptions. The numbers differ from the other manager enums:
 * UserAbort and Cancelled are 5 here, not 1. Converting between these enums must therefore go by
 * name, not by casting through int.
 */
namespace Mellera.OnlineBackup.Common.Exceptions
{
    public enum DeleteManagerExceptionStatusCode
    {
        Unhandled,
        ConnectionError,
        MissingProduct,
        LocalDatabaseError,
        InternalServerError,
        UserAbort,
        ConnectionClosed,
        DeleteIsBlockedByServer,
        RejectedBackupItemNameRestrictions,
        // Other names the code uses for the members above.
        Cancelled = UserAbort,
        ConnectionFailed = ConnectionError,
        ServerError = InternalServerError,
        SettingsDataAccessError = LocalDatabaseError,
        Unspecified = Unhandled
    };
}
