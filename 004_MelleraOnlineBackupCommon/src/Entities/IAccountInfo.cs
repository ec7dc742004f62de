/*
 * Read-only account data: username and password, account and space GUIDs, storage Size, Usage and
 * Availible as long values, an end date, a state string, a team flag and a notification host URL.
 */
using System;

namespace Mellera.OnlineBackup.Common.Entities
{
    public interface IAccountInfo
    {
        #region Properties

        string Username { get; }
        string Password { get; }
        Guid AccountId { get; }
        long Availible { get; }
        DateTime EndAt { get; }
        bool IsTeam { get; }
        long Size { get; }
        Guid SpaceId { get; }
        string State { get; }
        string SyncNotificationHostUrl { get; }
        long Usage { get; }

        #endregion
    }
}
