/*
 * State passed between restore wizard steps: the backup client, the destination folder and the
 * queue of items to restore.
 */
using System.Collections.Generic;

using Mellera.Api4.Wrapper.Entities;

namespace Mellera.OnlineBackup.RestoreUI.Entities
{
	public interface IRestoreWizardContextObject
	{
 		BackupClient BackupClient { get; set; }

		string DestinationPath { get; set; }

		IEnumerable<IRestoreWizardQueueItem> RestoreQueue { get; set; }
	}
}
