/*
 * Opens the application's dialogs, allowing only one window of each kind at a time. Each method
 * resolves its window from the container and stores it in a field. It hooks Closed to release the
 * window back to the container and clear that field, sets the owner, awaits the view model's data
 * load and then shows the window. While a field is set, a further call for that dialog returns at
 * once with a default result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Ioc;
using Mellera.OnlineBackup.CommonUI.Managers.Impl;
using Mellera.OnlineBackup.UI.Views;

namespace Mellera.OnlineBackup.UI.Managers.Impl
{
	public class WindowManager : WindowManagerBase, IWindowManager
	{
		/// <summary>
		/// Holds the open Settings window, or null; the Closed handler clears it, so the next call
		/// resolves a new window.
		/// </summary>
		private Settings m_SettingsInstance;
		private EventWindow m_EventWindowInstance;
		private RecreateLicense m_RecreateLicenseInstance;
		private NoFreeLicenses m_NoFreeLicensesInstance;
		private EditBackupSet m_BackupSetInstance;
		private DeleteWizard m_CleanBackupInstance;

		public WindowManager(IApplicationHelper applicationHelper, ILoginDialogFactory loginDialogFactory)
			: base(applicationHelper, loginDialogFactory)
		{
		}

		public async Task ShowSettingsDialog(Window owner, Settings.SettingsTab activeTab, System.Threading.CancellationToken cancellationToken)
		{
			if (m_SettingsInstance == null)
			{
				var dialog = Container.Instance.Resolve<Settings>();
				// The window is released on close, and the field is cleared so a later call opens
				// a fresh instance.
				dialog.Closed += (sender, e) =>
				{
					Container.Instance.Release(m_SettingsInstance);
					m_SettingsInstance = null;
				};

				// Set before the await, so a call arriving while data loads finds the field set
				// and returns without opening a second window.
				m_SettingsInstance = dialog;
				dialog.Owner = owner;
				dialog.SetTabActive(activeTab);
				// ShowDialog blocks until the user closes the window, so the returned task
				// completes only after the dialog is closed.
				await dialog.ViewModel.LoadViewModelDataAsync(cancellationToken);
				dialog.ShowDialog();
			}
		}


		public async Task ShowEventWindowDialog(Window owner, EventWindow.EventTab activeTab, System.Threading.CancellationToken cancellationToken)
		{
			if (m_EventWindowInstance == null)
			{
				var dialog = Container.Instance.Resolve<EventWindow>();
				dialog.Closed += (sender, e) =>
				{
					Container.Instance.Release(m_EventWindowInstance);
					m_EventWindowInstance = null;
				};

				m_EventWindowInstance = dialog;
				dialog.Owner = owner;
				dialog.SetTabActive(activeTab);
				await dialog.ViewModel.LoadViewModelDataAsync(cancellationToken);
				dialog.ShowDialog();
			}
		}

		public async Task ShowCleanBackupDialog(Window owner, System.Threading.CancellationToken cancellationToken)
		{
			if (m_CleanBackupInstance == null)
			{
				var dialog = Container.Instance.Resolve<DeleteWizard>();
				dialog.Closed += (sender, e) =>
				{
					Container.Instance.Release(m_CleanBackupInstance);
					m_CleanBackupInstance = null;
				};

				m_CleanBackupInstance = dialog;
				await dialog.ViewModel.LoadViewModelDataAsync(cancellationToken);
				// Show is modeless, so the task completes as soon as the window appears, while the
				// field stays set until it closes; no owner is assigned here.
				dialog.Show();
			}
		}

		/// <summary>
		/// Returns NotSet without showing anything when this dialog is already open.
		/// </summary>
		public async Task<RecreateLicense.RecreateLicenseDialogResult> ShowRecreateLicenseDialog(Window owner, System.Threading.CancellationToken cancellationToken)
		{
			if (m_RecreateLicenseInstance == null)
			{
				var dialog = Container.Instance.Resolve<RecreateLicense>();
				dialog.Closed += (sender, e) =>
				{
					Container.Instance.Release(m_RecreateLicenseInstance);
					m_RecreateLicenseInstance = null;
				};
				m_RecreateLicenseInstance = dialog;
				dialog.Owner = owner;
				try
				{
					await dialog.ViewModel.LoadViewModelDataAsync(cancellationToken);
				}
				catch
				{
					// A dialog that is never shown never closes, so it is released here.
					Container.Instance.Release(dialog);
					m_RecreateLicenseInstance = null;
					// Rethrows so the caller sees the load failure or cancellation instead of a
					// result.
					throw;
				}
				dialog.ShowDialog();
				// Read after ShowDialog returns, so it reflects the user's choice.
				return dialog.Result;
			}
			else
				return RecreateLicense.RecreateLicenseDialogResult.NotSet;
		}

		public async Task ShowNoFreeLicensesDialogAsync(Window owner, System.Threading.CancellationToken cancellationToken)
		{
			if (m_NoFreeLicensesInstance == null)
			{
				var dialog = Container.Instance.Resolve<NoFreeLicenses>();
				dialog.Closed += (sender, e) =>
				{
					Container.Instance.Release(m_NoFreeLicensesInstance);
					m_NoFreeLicensesInstance = null;
				};
				m_NoFreeLicensesInstance = dialog;
				dialog.Owner = owner;
				await dialog.ViewModel.LoadViewModelDataAsync(cancellationToken);
				dialog.ShowDialog();
			}
		}


		public async Task<IBackupSet> ShowEditBackupSetDialogAsync(Window owner, IBackupSet backupSet, System.Threading.CancellationToken cancellationToken)
		{
			if (m_BackupSetInstance == null)
			{
				var dialog = Container.Resolve<EditBackupSet>();
				dialog.Closed += (sender, e) =>
				{
					Container.Instance.Release(m_BackupSetInstance);
					m_BackupSetInstance = null;
				};

				m_BackupSetInstance = dialog;
				dialog.Owner = owner;
				// The backup set to edit is handed to the view model before the window is shown.
				await dialog.ViewModel.LoadViewModelData(backupSet, cancellationToken);
				dialog.ShowDialog();
				return dialog.Result;
			}
			// Null when an edit dialog is already open; otherwise the dialog's Result after it
			// closes.
			return null;
		}
	}

}
