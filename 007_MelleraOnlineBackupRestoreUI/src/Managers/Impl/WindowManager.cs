using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Ioc;
using Mellera.OnlineBackup.CommonUI.Managers.Impl;

namespace Mellera.OnlineBackup.RestoreUI.Managers.Impl
{
	public class WindowManager : WindowManagerBase, IWindowManager
	{
		public WindowManager(IApplicationHelper applicationHelper, ILoginDialogFactory loginDialogFactory)
			: base(applicationHelper, loginDialogFactory)
		{
		}

		public async Task<bool?> ShowRestoreWizardAsync(Window owner, CancellationToken cancellationToken)
		{
			// The window is transient and tracked by the container until Release. The finally
			// releases it even when loading fails or is cancelled.
			var dialog = Container.Resolve<RestoreWizard>();
			try
			{
				dialog.Owner = owner;
				// The first step loads before the dialog opens; ShowDialog blocks until it closes.
				await dialog.ViewModel.LoadViewModelDataAsync(cancellationToken);
				return dialog.ShowDialog();
			}
			finally
			{
				Container.Instance.Release(dialog);
			}
		}
	}
}
