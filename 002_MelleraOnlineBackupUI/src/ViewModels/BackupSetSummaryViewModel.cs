/*
 * Computes the folder count, file count and total size of a backup set, for display. UpdateSummary
 * resolves a BackupHelper, fetches the policy and hands both to UpdateValuesAsync. That method
 * lists the set's local files, drops blacklisted ones and fills the three totals. Each call to
 * UpdateSummary cancels the run still in flight through the shared m_CancellationTokenSource, so
 * overlapping requests do not keep working side by side. Dispose and the finalizer cancel whatever
 * run is still active.
 */
namespace Mellera.OnlineBackup.UI.ViewModels
{
	using Mellera.Api4.Wrapper.Services;
	using Mellera.OnlineBackup.Common.BaseClasses;
	using Mellera.OnlineBackup.Common.Dao;
	using Mellera.OnlineBackup.Common.Entities;
	using Mellera.OnlineBackup.Common.Extensions;
	using Mellera.OnlineBackup.CommonUI.Utils;
	using Mellera.OnlineBackup.Core.Helpers;
	using Mellera.OnlineBackup.Common.Ioc;
	using System;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using System.Threading.Tasks;
	using Mellera.OnlineBackup.Common;

	public class BackupSetSummaryViewModel : ViewModelBase, IDisposable
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		#region Fields

		private readonly IBackupClientsService m_BackupClientsService;

		private readonly IDesertedFileListDao m_DesertedFilesDao;
		private readonly IUploadQueueDao m_UploadQueueDao;
		private readonly IBlackListDao m_BlackListDao;

		/// <summary>
		/// A null total means it has not been computed yet, or is being recomputed.
		/// </summary>
		private int? m_TotalFolders;
		private int? m_TotalFiles;
		private long? m_TotalSize;

		private CancellationTokenSource m_CancellationTokenSource;

		#endregion Fields

		#region Ctor

		/// <summary>
		/// Contructor used for design time data. To load data at design time, set
		/// d:DataContext="{d:DesignInstance viewModels:BackupSetSummaryViewModel, IsDesignTimeCreatable=True}" in view resource file.
		/// </summary>
		public BackupSetSummaryViewModel()
		{
			if (!this.IsInDesignTime())
				throw new ArgumentException("Design time ctor used out of design time.");
		}

		public BackupSetSummaryViewModel
		(
			IBackupClientsService backupClientsService,
			IDesertedFileListDao desertedFileListDao,
			IUploadQueueDao uploadQueueDao,
			IBlackListDao blackListDao
		)
		{
			this.m_BackupClientsService = backupClientsService;
			this.m_DesertedFilesDao = desertedFileListDao;
			this.m_UploadQueueDao = uploadQueueDao;
			this.m_BlackListDao = blackListDao;
		}

		#endregion Ctor

		#region Prop

		public int? TotalFolders
		{
			get { return this.m_TotalFolders; }
			set
			{
				this.m_TotalFolders = value;
				RaisePropertyChanged(() => this.TotalFolders);
			}
		}

		public int? TotalFiles
		{
			get { return this.m_TotalFiles; }
			set
			{
				this.m_TotalFiles = value;
				RaisePropertyChanged(() => this.TotalFiles);
			}
		}

		public long? TotalSize
		{
			get { return this.m_TotalSize; }
			set
			{
				this.m_TotalSize = value;
				RaisePropertyChanged(() => this.TotalSize);
			}
		}

		#endregion Prop

		#region Methods

		/// <summary>
		/// Because this is async void, callers cannot await it, and every exception is logged here
		/// rather than passed on. A null backupSet does nothing and leaves the current totals as
		/// they are.
		/// </summary>
		public async void UpdateSummary(IBackupSet backupSet, CancellationToken cancellationToken = default)
		{
			CancellationTokenSource cancellationTokenSource = null;
			try
			{
				if (backupSet != null)
				{
					// Signals the previous overlapping run to stop before this run takes over the
					// shared field.
					if (this.m_CancellationTokenSource != null)
					{
						this.m_CancellationTokenSource.Cancel();
					}

					// The linked source is cancelled by the caller's token, by a later
					// UpdateSummary call, or by Cleanup. The using block disposes it when this run
					// ends.
					using (cancellationTokenSource = this.m_CancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
					{
						try
						{
							var helper = Container.Instance.Resolve<BackupHelper>();
							var policy = (await m_BackupClientsService.GetPolicyAsync()).ToPolicy();
							await UpdateValuesAsync(this, helper, backupSet, policy, cancellationTokenSource.Token);
						}
						catch (Exception)
						{
							// Cancelling here stops any work still tied to this token before the
							// rethrow reaches the outer catch, which logs it.
							cancellationTokenSource.Cancel();
							throw;
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex);
			}
			finally
			{
				// Cleared so the next call does not cancel a disposed source, unless a newer
				// overlapping call has replaced it with its own.
				if (this.m_CancellationTokenSource == cancellationTokenSource)
					this.m_CancellationTokenSource = null;
			}
			await Task.FromResult(true);
		}

		/// <summary>
		/// Static and given the view model explicitly, so it can fill any summary instance.
		/// Cancellation ends it silently and other errors are logged. In both cases, totals that
		/// were already reset stay null.
		/// </summary>
		public static async Task UpdateValuesAsync(BackupSetSummaryViewModel viewModel, BackupHelper backupHelper, IBackupSet backupSet, IPolicy policy, CancellationToken cancellationToken)
		{
			try
			{
				//Reset values
				viewModel.TotalFolders = null;
				viewModel.TotalFiles = null;
				viewModel.TotalSize = null;

				// Blacklisted entries are removed first, so they count toward none of the three
				// totals.
				var localFiles = (await backupHelper.GetLocalFilesAsync(backupSet, policy, cancellationToken)).Where(f => !f.IsBlackListed()).ToList();
				viewModel.TotalFolders = localFiles.Where(u => u.Attributes.HasFlag(FileAttributes.Directory)).Count();
				viewModel.TotalFiles = localFiles.Where(u => !u.Attributes.HasFlag(FileAttributes.Directory)).Count();
				// The size sums every entry, folders included. Example: a folder with Size 0 and
				// files of 10 and 20 give 1 folder, 2 files and 30.
				viewModel.TotalSize = localFiles.Sum(u => u.Size);
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				logger.Error(ex);
			}
		}

		public void LoadViewModelData() { }

		#endregion Methods

		#region Garbage collector

		~BackupSetSummaryViewModel()
		{
			Cleanup();
		}

		private void Cleanup()
		{
			try
			{
				// Cancels before disposing so that a run still in progress sees cancellation, not
				// only a disposed source.
				this.m_CancellationTokenSource?.Cancel();
				this.m_CancellationTokenSource?.Dispose();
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
		/// Same once-only pattern as the configurator: the lock, then the flag, then
		/// SuppressFinalize, with base.Dispose on every call.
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
