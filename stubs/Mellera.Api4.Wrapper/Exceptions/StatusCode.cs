// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
namespace Mellera.Api4.Wrapper.Exceptions
{
    /// <summary>
    /// The server's error codes. INSUFFICIENT_STORAGE is the same code as InsufficientStorage: the upload loop
    /// catches the one and UploadManagerExceptionHelper maps the other.
    /// </summary>
    public enum StatusCode
    {
        OK,
        Undefined,
        AccessForbidden,
        ApiLocked,
        AuthenticationError,
        BadValue,
        BadVersion,
        ChecksumMismatch,
        Conflict,
        ConnectionError,
        Forbidden,
        FullStorage,
        InsufficientStorage,
        InternalServerError,
        ItemExists,
        ItemNotFound,
        Locked,
        NotFound,
        PaymentRequired,
        RateLimitExceeded,
        RequestTimeout,
        Unauthorized,
        ACCESS_DENIED,
        BAD_REQUEST,
        CONFLICT,
        DAILY_UPLOAD_LIMIT_EXCEEDED,
        FILENAME_NOT_ALLOWED,
        FILENAME_PATH_NOT_ALLOWED,
        FOLDER_COPY_SHARE_CONFLICT,
        FOLDER_MOVE_SHARE_CONFLICT,
        INVALID_PATH,
        NOT_FOUND,
        RESOURCE_DOES_NOT_EXIST,
        STORAGE_LIMIT_EXCEEDED,
        UNAUTHORIZED,
        // An alias declared last, so the members after it keep their own values.
        INSUFFICIENT_STORAGE = InsufficientStorage,
    }
}
