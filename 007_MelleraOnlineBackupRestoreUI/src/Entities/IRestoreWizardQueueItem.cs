/*
 * Queue item that also keeps the local path intended before any long-path redirection.
 */
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.RestoreUI.Entities
{
	public interface IRestoreWizardQueueItem : IRestoreQueueItem
	{
		string IntendedLocalPath { get; }
	}
}
