using System;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Mellera.OnlineBackup.Common.Extensions;

namespace Mellera.OnlineBackup.Core.Managers.Impl
{
  public partial class DeleteManager
  {
    /// <summary>
    /// Builds the delete job's one-shot trigger from the automatic-delete setting. The job deletes
    /// the deserted items whose quarantine ended before the last scan, so it runs shortly after
    /// such an item is known (unless it has run since that scan), otherwise when the oldest item's
    /// quarantine ends, and a day later when that has passed without a scan. An empty list waits a
    /// whole quarantine; every list change and every run builds the trigger again.
    /// </summary>
    private async Task<ITrigger> GetDeleteTriggerAsync (CancellationToken cancellationToken) {
      var policy = m_BackupClientsService.GetPolicy (cancellationToken);
      var days = await m_ApplicationHelper.GetSelectedAutomaticDeleteSettingAsync (policy, cancellationToken);
      var lastScan = (await m_ApplicationHelper.GetBackupSetAsync (cancellationToken)).LastScan.ToUniversalTime ();
      var oldest = await GetOldestDeleteItemAsync (cancellationToken);
      var lastRun = (await m_Scheduler.GetTrigger (deleteTriggerKey, cancellationToken))?.GetPreviousFireTimeUtc ();

      var due = (oldest?.DetectedDate.ToUniversalTime () ?? DateTime.UtcNow).AddDays (days);
      DateTime startAt;
      if (oldest != null && due < lastScan && (lastRun == null || lastRun.Value.UtcDateTime < lastScan)) {
        startAt = DateTime.UtcNow;
      } else if (due > DateTime.UtcNow) {
        startAt = due;
      } else {
        startAt = DateTime.UtcNow.AddDays (1);
      }

      return TriggerBuilder.Create ()
        .WithIdentity (deleteTriggerKey)
        .StartAt (startAt.Add (deleteDelay))
        .Build ();
    }
  }
}
