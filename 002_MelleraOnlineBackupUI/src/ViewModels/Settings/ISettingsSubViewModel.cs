/*
 * A disposable part of the settings view that saves its own changes asynchronously, with optional
 * cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.UI.ViewModels.Settings
{
	public interface ISettingsSubViewModel : IDisposable
	{
		Task SaveImplementationAsync(CancellationToken cancellationToken = default);
	}
}
