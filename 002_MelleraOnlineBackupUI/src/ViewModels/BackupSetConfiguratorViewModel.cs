/*
 * Holds the editable path list of one backup set and rebuilds a new IBackupSet from it.
 * LoadViewModelData copies the name, license, id and paths from the given set, fetches the policy,
 * then asks the shared summary view model to load. GetBackupSet splits the list back into included
 * and excluded paths by each item's Type. If GetBackupSet runs before LoadViewModelData, it
 * returns default values and no paths. This view model owns the summary view model and disposes it
 * when it is disposed or finalized.
 */
namespace Mellera.OnlineBackup.UI.ViewModels
{
	using Mellera.Api4.Wrapper.Services;
	using Mellera.OnlineBackup.Common.BaseClasses;
	using Mellera.OnlineBackup.Common.Entities;
	using Mellera.OnlineBackup.Common.Extensions;
	using Mellera.OnlineBackup.CommonUI.Utils;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using System.Threading.Tasks;

	public class BackupSetConfiguratorViewModel : ViewModelBase, IDisposable
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		#region Fields

		private readonly IBackupClientsService m_BackupClientsService;

		private List<IBackupSetItem> m_BackupSetItemList = new List<IBackupSetItem>();
		/// <summary>
		/// Not shown in the UI; kept only so that GetBackupSet can pass it back unchanged.
		/// </summary>
		private Guid m_LicenseId;
		private string m_BackupSetName;

		#endregion Fields

		#region Ctor

		/// <summary>
		/// Contructor used for design time data. To load data at design time, set
		/// d:DataContext="{d:DesignInstance viewModels:BackupSetConfiguratorViewModel, IsDesignTimeCreatable=True}" in view resource file.
		/// </summary>
		public BackupSetConfiguratorViewModel()
		{
			if (!this.IsInDesignTime())
				throw new ArgumentException("Design time ctor used out of design time.");
		}

		/// <summary>
		/// The summary view model passed in here is disposed by Cleanup, so the caller must not
		/// reuse it after this instance is disposed.
		/// </summary>
		public BackupSetConfiguratorViewModel(BackupSetSummaryViewModel backupSetSummaryViewModel, IBackupClientsService backupClientsService)
		{
			this.BackupSetSummaryViewModel = backupSetSummaryViewModel;
			this.m_BackupClientsService = backupClientsService;
		}

		#endregion Ctor

		#region Prop

		public IPolicy Policy
		{
			get;
			private set;
		}

		/// <summary>
		/// Only replacing the list raises a change notification; adding to or removing from the
		/// List&lt;T&gt; in place does not.
		/// </summary>
		public List<IBackupSetItem> BackupSetItemList
		{
			get { return this.m_BackupSetItemList; }
			set
			{
				this.m_BackupSetItemList = value;
				RaisePropertyChanged(() => this.BackupSetItemList);
			}
		}

		public int BackupSetId
		{
			get;
			private set;
		}

		public BackupSetSummaryViewModel BackupSetSummaryViewModel
		{
			get;
			private set;
		}

		#endregion Prop

		#region Methods

		/// <summary>
		/// The name, id and path list are set before the await. If the policy fetch throws or is
		/// cancelled, they keep their new values while Policy keeps its old one and the summary is
		/// not loaded.
		/// </summary>
		internal async Task LoadViewModelData(IBackupSet backupSet, CancellationToken cancellationToken)
		{
			this.m_BackupSetName = backupSet.Name;
			this.m_LicenseId = backupSet.LicenseId;
			this.BackupSetId = backupSet.Id;
			// Union merges both sequences into one list and drops any item that equals an earlier
			// one. Each item's own Type is what later decides which side it goes back to.
			this.BackupSetItemList = backupSet.IncludedPaths.Union(backupSet.ExcludedPaths).ToList();

			this.Policy = (await this.m_BackupClientsService.GetPolicyAsync(cancellationToken)).ToPolicy();

			this.BackupSetSummaryViewModel.LoadViewModelData();
		}

		/// <summary>
		/// Example: a list with two Included items and one Excluded item gives a set with 2
		/// included and 1 excluded paths. An item of any other Type ends up in neither list. Status
		/// and scan time are always reset to NotAvailable and DateTime.MinValue; they are not
		/// carried over from the loaded set.
		/// </summary>
		public IBackupSet GetBackupSet()
		{
			var includedPaths = m_BackupSetItemList.Where((b) => b.Type.Equals(BackupSetItemType.Included)).ToList();
			var excludedPaths = m_BackupSetItemList.Where((b) => b.Type.Equals(BackupSetItemType.Excluded)).ToList();
			return new BackupSet(BackupSetId, m_LicenseId, includedPaths, excludedPaths, LastStatus.NotAvailable, DateTime.MinValue, m_BackupSetName);
		}

		#endregion Methods

		#region Private classes

		/// <summary>
		/// A snapshot type with private setters, used only to hand the edited paths back out
		/// through IBackupSet.
		/// </summary>
		private class BackupSet : IBackupSet
		{
			public int Id { get; private set; }
			public Guid LicenseId { get; private set; }
			public IEnumerable<IBackupSetItem> ExcludedPaths { get; private set; }
			public IEnumerable<IBackupSetItem> IncludedPaths { get; private set; }
			public LastStatus LastStatus { get; private set; }
			public DateTime LastScan { get; private set; }
			public string Name { get; private set; }

			public BackupSet(int id, Guid licenseId, IEnumerable<IBackupSetItem> includedPaths, IEnumerable<IBackupSetItem> excludedPaths, LastStatus lastStatus, DateTime lastScan, string name)
			{
				Id = id;
				LicenseId = licenseId;
				IncludedPaths = includedPaths;
				ExcludedPaths = excludedPaths;
				LastStatus = lastStatus;
				Name = name;
				LastScan = lastScan;
			}
		}

		#endregion Private classes

		#region Garbage collector

		/// <summary>
		/// Runs only if Dispose was never called, because Dispose suppresses finalization.
		/// </summary>
		~BackupSetConfiguratorViewModel()
		{
			Cleanup();
		}

		/// <summary>
		/// Exceptions are swallowed so that neither the finalizer nor Dispose throws while
		/// disposing the summary view model.
		/// </summary>
		private void Cleanup()
		{
			try
			{
				BackupSetSummaryViewModel?.Dispose();
			}
			catch { }
		}

		private bool m_Disposed;

		private bool Disposed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			get { return this.m_Disposed; }
		}

		/// <summary>
		/// Synchronized locks on this instance, so concurrent calls run one at a time. The flag
		/// makes Cleanup run once, but base.Dispose runs on every call.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void Dispose()
		{
			if (!this.m_Disposed)
			{
				Cleanup();
				this.m_Disposed = true;
				GC.SuppressFinalize(this);
			}
			base.Dispose();
		}

		#endregion Garbage collector
	}
}
