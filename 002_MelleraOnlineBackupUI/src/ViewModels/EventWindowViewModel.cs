/*
 * Loads the four panels of the event window in turn: deserted files, upload history, upload queue
 * and files not yet uploaded. The backup policy is fetched first from the clients service and
 * converted with ToPolicy, and only the deserted files panel receives it. The loads are awaited
 * one after another inside one try block, so an exception in any of them stops the remaining loads
 * and is reported through OnViewModelError. Example: if the upload history load throws, the queue
 * and unuploaded panels are not loaded.
 */
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.UI.ViewModels.EventWindow;
using System.Threading;
using System.Threading.Tasks;
using System;
using Mellera.OnlineBackup.CommonUI.Utils;

namespace Mellera.OnlineBackup.UI.ViewModels
{
    public class EventWindowViewModel : ViewModelBase
    {
        public DesertedFilesViewModel DesertedFilesViewModel { get; private set; }
        public UploadHistoryViewModel UploadHistoryViewModel { get; private set; }
        public UploadQueueViewModel UploadQueueViewModel { get; private set; }
        public UnuploadedViewModel UnuploadedViewModel { get; private set; }

        private readonly IBackupClientsService m_BackupClientsService;

        /// <summary>
        /// Designer-only constructor. The panel properties stay null.
        /// </summary>
        public EventWindowViewModel()
        {
            if (!this.IsInDesignTime())
            {
                throw new ArgumentException("Design time ctor used out of design time.");
            }
        }

        public EventWindowViewModel(UnuploadedViewModel unuploadedViewModel,
          DesertedFilesViewModel desertedFilesViewModel,
          UploadHistoryViewModel uploadHistoryViewModel,
          UploadQueueViewModel uploadQueueViewModel,
          IBackupClientsService backupClientsService)
        {
            DesertedFilesViewModel = desertedFilesViewModel;
            UploadHistoryViewModel = uploadHistoryViewModel;
            UploadQueueViewModel = uploadQueueViewModel;
            UnuploadedViewModel = unuploadedViewModel;
            m_BackupClientsService = backupClientsService;
        }

        internal async Task LoadViewModelDataAsync(CancellationToken cancellationToken)
        {
            try
            {
                OnViewModelWorking(0);

                // GetPolicyAsync takes no token, so cancellation only reaches the panel loads
                // below.
                var policy = (await m_BackupClientsService.GetPolicyAsync()).ToPolicy();

                await DesertedFilesViewModel.LoadViewModelDataAsync(policy, cancellationToken);
                await UploadHistoryViewModel.LoadViewModelDataAsync(cancellationToken);
                await UploadQueueViewModel.LoadViewModelDataAsync(cancellationToken);
                await UnuploadedViewModel.LoadViewModelDataAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                OnViewModelError(ex);
            }
            finally
            {
                OnViewModelWorkCompleted();
            }
        }
    }
}
