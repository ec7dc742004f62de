/*
 * Controls the scheduled backup. It registers a Quartz job and cron trigger for the backup job,
 * starts and stops them together with the real-time watcher, and runs a fifteen-minute timer that
 * requeues failed uploads. StartAsync recreates the job and trigger when either is missing and
 * resumes both, since StopAsync pauses the job through AbortBackupJob. It also fires an immediate
 * scan when IsScanNeededNowAsync finds a missed run, or a run that failed or did not finish.
 * Schedule and real-time settings are read from the application helper on each call. Working state
 * comes from the scheduler's currently executing jobs and is not stored here.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Transactions;

using log4net;

using Quartz;

using Mellera.Api4.Wrapper.Services;

using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.Core.PubSub;
using Mellera.OnlineBackup.Core.Settings;
using Mellera.OnlineBackup.Core.Helpers;
using Mellera.OnlineBackup.Core.Watchers;

namespace Mellera.OnlineBackup.Core.Managers.Impl
{
    public class BackupManager : IBackupManager
    {
        #region logger
        private static readonly ILog logger = 
          LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Class Member Declarations
        private readonly IScheduler m_Scheduler;

        private readonly IApplicationHelper m_ApplicationHelper;

        private readonly IUploadQueueDao m_UploadQueueDao;
        private readonly IBlackListDao m_BlackListDao;
        private readonly IDesertedFileListDao m_DesertedFileListDao;
        private readonly IResumableUploadDao m_ResumableUploadDao;
        private readonly IBackupClientsService m_BackupClientsService;

        private readonly IMessageBus m_MessageBus;

        private readonly IRealTimeBackupWatcher m_RealTimeBackupWatcher;

        /// <summary>
        /// Requeue timer for failed uploads; created in the constructor, started by StartAsync,
        /// stopped by StopAsync and disposed in Cleanup.
        /// </summary>
        private readonly System.Timers.Timer m_RetryTimer;

        /// <summary>
        /// Set at the start of StartAsync and cleared by StopAsync, including the StopAsync call
        /// made when startup fails.
        /// </summary>
        private bool m_IsStarted;
        #endregion

        public WorkingState WorkingState 
        { 
            get 
            {
                // Runs the async IsWorking on the thread pool and blocks the caller until it
                // returns, so reading this property waits on the scheduler query.
                if (Task.Run(() => { return IsWorking(CancellationToken.None); }).Result)
                    return WorkingState.Working;
                else
                    return WorkingState.Idle;
            } 
        }

        #region Class Constructors
        public BackupManager(
            IScheduler scheduler,
            IApplicationHelper applicationHelper,
            IUploadQueueDao uploadQueueDao,
            IBlackListDao blackListDao,
            IDesertedFileListDao desertedFileListDao,
            IBackupClientsService backupClientsService,
            IResumableUploadDao resumableUploadDao,
            IMessageBus messageBus,
            IRealTimeBackupWatcher realTimeBackupWatcher)
        {
            if (scheduler == null) throw new ArgumentNullException("scheduler");
            if (applicationHelper == null) throw new ArgumentNullException("applicationHelper");
            if (uploadQueueDao == null) throw new ArgumentNullException("uploadQueueDao");
            if (blackListDao == null) throw new ArgumentNullException("blackListDao");
            if (desertedFileListDao == null) throw new ArgumentNullException("desertedFileListDao");
            if (backupClientsService == null) throw new ArgumentNullException("backupClientsService");
            if (resumableUploadDao == null) throw new ArgumentNullException("resumableUploadDao");
            if (messageBus == null) throw new ArgumentNullException("messageBus");
            if (realTimeBackupWatcher == null) throw new ArgumentNullException("realTimeBackupWatcher");

            m_Scheduler = scheduler;
            m_ApplicationHelper = applicationHelper;
            m_UploadQueueDao = uploadQueueDao;
            m_BlackListDao = blackListDao;
            m_DesertedFileListDao = desertedFileListDao;
            m_BackupClientsService = backupClientsService;
            m_ResumableUploadDao = resumableUploadDao;
            m_MessageBus = messageBus;
            m_RealTimeBackupWatcher = realTimeBackupWatcher;
            // System.Timers.Timer repeats by default (AutoReset is true), so once started the
            // handler runs every 15 minutes, on a thread-pool thread.
            m_RetryTimer = new System.Timers.Timer();
            m_RetryTimer.Interval = TimeSpan.FromMinutes(15).TotalMilliseconds;
            m_RetryTimer.Elapsed += new ElapsedEventHandler(RetryTimer_Elapsed);
        }
        #endregion

        /// <summary>
        /// Fixed identities shared by every scheduler call here; SetupSchemeAsync, RescheduleJob
        /// and the pause, interrupt and resume calls all address the job and trigger by these keys.
        /// </summary>
        private readonly JobKey m_BackupJobKey = new JobKey("BackupJob");
        private readonly TriggerKey m_BackupTriggerKey = new TriggerKey("BackupTrigger");

        /// <summary>
        /// Puts failed uploads back into the upload queue, but only when the queue is currently
        /// empty. The handler is async void, so the outer catch is what keeps an exception from
        /// escaping the timer callback; errors are only logged.
        /// </summary>
        private async void RetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                bool hasFilesBeenPutBack = false;

                using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var cancellationTokenSource = new CancellationTokenSource())
                    {
                        var cancellationToken = cancellationTokenSource.Token;

                        // Example: an empty queue with failed entries leads to a requeue. A queue
                        // that still holds items, or one with no failures, is left alone until the
                        // next tick.
                        if (await m_UploadQueueDao.AnyAsync(cancellationToken) == false &&
                            await m_UploadQueueDao.AnyFailedAsync(cancellationToken))
                        {
                            logger.Info("Putting failed files back in upload queue.");
                            await m_UploadQueueDao.PutFailedBackInQueueAsync(cancellationToken);
                            hasFilesBeenPutBack = true;
                        }
                        else
                            logger.Debug("Skip putting failed files back in upload queue because there are either no unsuccessful uploads or files in queue already.");
                    }
                    // The queue check and the requeue commit together. The queue-changed message
                    // is sent only after the scope is disposed, and only if files were actually
                    // put back.
                    scope.Complete();
                }

                if (m_MessageBus != null && hasFilesBeenPutBack == true)
                    m_MessageBus.OnUploadQueueChanged.Publish(new EmptyMessage());
            }

            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }


        #region Class Methods
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // A second StartAsync while the manager is running does nothing.
            if (m_IsStarted)
                return;

            logger.Info("Starting manager...");

            try
            {
                // The flag is set before any scheduler work. On failure the catch calls StopAsync,
                // which clears it again, so a later StartAsync can retry.
                m_IsStarted = true;

                // try to get the job and the trigger
                var jobDetail = await m_Scheduler.GetJobDetail(m_BackupJobKey);
                var trigger = await m_Scheduler.GetTrigger(m_BackupTriggerKey);

                // have they changed, if so create a new
                if (jobDetail == null || trigger == null)
                    await SetupSchemeAsync(cancellationToken);

                // resume
                await m_Scheduler.ResumeJob(m_BackupJobKey, cancellationToken);
                // resume trigger
                await m_Scheduler.ResumeTrigger(m_BackupTriggerKey, cancellationToken);

                // check if scan is needed
                if (await IsScanNeededNowAsync(cancellationToken))
                    await m_Scheduler.TriggerJob(m_BackupJobKey, cancellationToken);

                // start real time backup
                var backupSchedule = await m_ApplicationHelper.GetBackupScheduleAsync(cancellationToken);
                if (backupSchedule.UseRealTimeBackup)
                    await m_RealTimeBackupWatcher.StartAsync(cancellationToken);

                // The retry timer only starts after the scheduler and watcher setup succeeds.
                m_RetryTimer.Start();

                if (m_MessageBus != null)
                    m_MessageBus.OnManagerStateChanged.Publish(
                        new ManagerStateChangedMessage(ManagerType.BackupManager));
            }
            catch (Exception ex)
            {
                // Undoes the partial start (pauses and interrupts the job, stops the watcher and
                // timer), then rethrows the failure as a manager exception.
                await StopAsync(cancellationToken);

                throw BackupManagerExceptionHelper.Convert(ex);
            }
        }

        /// <summary>
        /// Pauses and interrupts the backup job first, then stops the watcher and the timer. Unlike
        /// StartAsync, no state-changed message is published here.
        /// </summary>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            logger.Info("Stopping manager...");

            // stop job
            await AbortBackupJob(cancellationToken);

            // stop watcher
            m_RealTimeBackupWatcher.Stop();

            // stop timer
            m_RetryTimer.Stop();

            m_IsStarted = false;
        }

        /// <summary>
        /// Fires the backup job once outside its schedule. The returned task is not awaited, so
        /// this returns before the scheduler has queued the run.
        /// </summary>
        public void ScanBackupSetNow()
        {
            m_Scheduler.TriggerJob(m_BackupJobKey);
        }


        /// <summary>
        /// Rebuilds the cron trigger from the current schedule and swaps it in under the same key.
        /// It then starts or stops the real-time watcher to match the schedule's flag.
        /// </summary>
        public async Task UpdateBackupScheduleAsync(CancellationToken cancellationToken)
        {
            var newTrigger = await GetBackupTriggerAsync(cancellationToken);

            // replace trigger
            await m_Scheduler.RescheduleJob(m_BackupTriggerKey, newTrigger, cancellationToken);

            // update real time backup
            var backupSchedule = await m_ApplicationHelper.GetBackupScheduleAsync(cancellationToken);
            if (backupSchedule.UseRealTimeBackup)
                await m_RealTimeBackupWatcher.StartAsync(cancellationToken);
            else
                m_RealTimeBackupWatcher.Stop();
        }

        public async Task<DateTime> GetNextBackupScan(CancellationToken cancellationToken)
        {
            if (m_Scheduler.IsShutdown == false)
            {
                // The next fire time comes back in UTC and is null when the trigger is missing or
                // has no later firing.
                DateTimeOffset? dtNextBackup =
                    (await m_Scheduler?.GetTrigger(m_BackupTriggerKey, cancellationToken))?.GetNextFireTimeUtc();

                if (dtNextBackup != null)
                    return ((DateTimeOffset)dtNextBackup).LocalDateTime;
            }
            // DateTime.MinValue stands for "no next scan": the scheduler is shut down or no fire
            // time is known.
            return DateTime.MinValue;
        }

        /// <summary>
        /// The token parameter is optional so that Cleanup can call this without one. Nothing is
        /// done once the scheduler is shut down.
        /// </summary>
        private async Task AbortBackupJob(CancellationToken cancellationToken = new CancellationToken())
        {
            if (m_Scheduler.IsShutdown == false)
            {
                // Pausing first keeps the trigger from starting a new run. Interrupt then signals
                // the cancellation token of the run in progress, which BackupJob checks.
                await m_Scheduler.PauseJob(m_BackupJobKey, cancellationToken);
                await m_Scheduler.Interrupt(m_BackupJobKey, cancellationToken);
            }
        }

        /// <summary>
        /// Builds the job for IBackupJob and its cron trigger, then registers them under the fixed
        /// keys.
        /// </summary>
        private async Task SetupSchemeAsync(CancellationToken cancellationToken)
        {
            // build job
            var jobDetail = JobBuilder.Create<IBackupJob>().WithIdentity(m_BackupJobKey).Build();

            // build trigger
            var trigger = await GetBackupTriggerAsync(cancellationToken);

            // remove job
            await m_Scheduler.DeleteJob(m_BackupJobKey, cancellationToken);

            // schedule job
            await m_Scheduler.ScheduleJob(jobDetail, trigger, cancellationToken);

            logger.InfoFormat("Backup job scheduled to {0}.", trigger.GetNextFireTimeUtc());
        }


        /// <summary>
        /// Returns true if a scan is needed.
        /// If the last scan is older than the trigger time and the next scan is earlier then this moment a scan is needed.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> IsScanNeededNowAsync(CancellationToken cancellationToken)
        {
            var backupSet = await m_ApplicationHelper.GetBackupSetAsync(cancellationToken);

            var lastScan = backupSet.LastScan;

            var schedule = await m_ApplicationHelper.GetBackupScheduleAsync(cancellationToken);
            var cronExpression = schedule.GetCronExpression();
            
            // GetNextValidTimeAfter returns a nullable value; when the expression has no later
            // time the result is null and the comparison is false.
            var nextScheduledScan = new CronExpression(cronExpression).GetNextValidTimeAfter(lastScan);
            if (nextScheduledScan < DateTime.Now)
                return true;
            

            // These statuses mean the last run failed or never finished. Scanning persists when a
            // run was interrupted before BackupJob wrote its final status.
            if (backupSet.LastStatus == LastStatus.Aborted ||
                backupSet.LastStatus == LastStatus.Error ||
                backupSet.LastStatus == LastStatus.Scanning)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// StartNow with a cron schedule makes the first firing the next matching cron time.
        /// </summary>
        private async Task<ITrigger> GetBackupTriggerAsync(CancellationToken cancellationToken)
        {
            var schedule = await m_ApplicationHelper.GetBackupScheduleAsync(cancellationToken);
            string cronExpression = schedule.GetCronExpression();

            return TriggerBuilder.Create()
                .WithIdentity(m_BackupTriggerKey)
                .StartNow()
                .WithSchedule(CronScheduleBuilder.CronSchedule(cronExpression).WithMisfireHandlingInstructionFireAndProceed())
                .Build();
        }

        /// <summary>
        /// Returns true if any currently executing job in this scheduler is a backup job whose
        /// IsWorking flag is set. Other job types, and backup jobs with the flag off, are ignored.
        /// </summary>
        public async Task<bool> IsWorking(CancellationToken cancellationToken)
        {
            // get all currently executing tasks

            var jobs = await m_Scheduler.GetCurrentlyExecutingJobs(cancellationToken);

            foreach (var jobContext in jobs)
            {
                // find the one working for us

                IBackupJob backupJob = jobContext.JobInstance as IBackupJob;
                if (backupJob != null && backupJob.IsWorking)
                    return true;
            }

            return false;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// The finalizer runs Cleanup only if Dispose was not called, because Dispose suppresses
        /// finalization.
        /// </summary>
        ~BackupManager()
        {
            Cleanup();
        }

        /// <summary>
        /// Disposes the retry timer and blocks until the backup job is paused and interrupted. Any
        /// exception is swallowed so that neither Dispose nor the finalizer throws.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                if (m_RetryTimer != null) 
                    m_RetryTimer.Dispose();

                Task.Run(() => { return AbortBackupJob(); }).Wait();
            }
            catch
            { 
                // silence
            }
        }


        private bool m_Disposed;

        private bool Disposed
        {
            [System.Runtime.CompilerServices.MethodImpl(
              System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get { return m_Disposed; }
        }

        /// <summary>
        /// MethodImplOptions.Synchronized locks on this instance, so concurrent Dispose calls run
        /// one at a time and Cleanup runs at most once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
          System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            if (!m_Disposed)
            {
                this.Cleanup();
                m_Disposed = true;

                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
