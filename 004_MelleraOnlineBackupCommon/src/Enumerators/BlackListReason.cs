namespace Mellera.OnlineBackup.Common.Enumerators
{
  /// <summary>
  /// Why a file was kept from backup; None means it was not blacklisted.
  /// </summary>
  public enum BlackListReason
  {
    None,
    Unknown,
    FileSize,
    BlackListedFileName,
    BlackListedDirectoryName,
    BlackListedPath,
    /// <summary>
    /// A parent folder is blacklisted, so this item is too.
    /// </summary>
    BlacklistedParent,
    Hidden,
    DriveType,
    PathTooLong,
    UnauthorizedAccess,
    PathNotUnique,
    System,
    InvalidFileTime,
    InvalidCharInFileName
  };
}
