using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Mellera.OnlineBackup.CommonUI.Managers;

namespace Mellera.OnlineBackup.RestoreUI.Managers
{
	/// <summary>
	/// Opens the restore client's dialogs: sign-in and error messages from the base, and the
	/// restore wizard.
	/// </summary>
	public interface IWindowManager : IWindowManagerBase
	{
		/// <summary>
		/// True once the wizard has saved the restore queue; false or null when it was cancelled.
		/// </summary>
		Task<bool?> ShowRestoreWizardAsync(Window owner, CancellationToken cancellationToken = default);
	}
}
