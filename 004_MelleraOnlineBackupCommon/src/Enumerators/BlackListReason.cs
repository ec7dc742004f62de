/*
 * Lists the reasons an item is excluded from backup. Each alias below shares its target's value,
 * so AccessDenied == UnauthorizedAccess.
 */
namespace Mellera.OnlineBackup.Common.Enumerators
{
  public enum BlackListReason
  {
    /// <summary>
    /// None is 0, so an unset BlackListReason means not blacklisted.
    /// </summary>
    None,
    Unknown,
    FileSize,
    BlackListedFileName,
    BlackListedDirectoryName,
    BlackListedPath,
    BlacklistedParent,
    Hidden,
    DriveType,
    PathTooLong,
    UnauthorizedAccess,
    PathNotUnique,
    System,
    InvalidFileTime,
    InvalidCharInFileName,
    PathNull,
    // Other names the code uses for the members above.
    NotBlackListed = None,
    AccessDenied = UnauthorizedAccess,
    DuplicatesFound = PathNotUnique,
    InSystemFolder = System,
    InvalidDateTime = InvalidFileTime,
    PathIsWithinBlacklistedFolder = BlacklistedParent
  };
}
