/*
 * Keeps one Quartz delete job, identified by fixed job and trigger keys, scheduled while the
 * backup client policy has automatic delete turned on. StartAsync checks that setting, creates the
 * job if it is missing and resumes it. StopAsync pauses and interrupts the job. Both share the
 * m_IsStarted flag, which RescheduleDeleteJobAsync reads to decide whether a newly scheduled job
 * stays paused. The job is rescheduled after each run by the job listener, on deserted file list
 * or delete settings messages, and by StartAsync when the job or trigger is absent.
 * EmptyDesertedFileListAsync stops the manager, clears the stored list, drops the job and restarts
 * only if the manager had been running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using log4net;
using Quartz;
using Quartz.Impl.Matchers;
using Retlang.Channels;
using Retlang.Fibers;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Exceptions;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.Core.Helpers;

namespace Mellera.OnlineBackup.Core.Managers.Impl
{
  public partial class DeleteManager : IDeleteManager, IManager
  {
    private static readonly ILog logger = LogManager.GetLogger (MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Fixed keys, so at most one delete job and one delete trigger exist in the scheduler, and
    /// rescheduling replaces them instead of adding more.
    /// </summary>
    private static readonly JobKey deleteJobKey = new JobKey ("DeleteJob");
    private static readonly TriggerKey deleteTriggerKey = new TriggerKey ("DeleteTrigger");
    private static readonly TimeSpan deleteDelay = TimeSpan.FromSeconds (10);
    private readonly IScheduler m_Scheduler;
    private readonly IApplicationHelper m_ApplicationHelper;
    private readonly IDesertedFileListDao m_DesertedFileListDao;
    private readonly IBackupClientsService m_BackupClientsService;
    private readonly IMessageBus m_MessageBus;
    private readonly IFiber m_Fiber;
    /// <summary>
    /// Set by StartAsync and cleared by StopAsync. When false, RescheduleDeleteJobAsync leaves a
    /// newly scheduled job paused.
    /// </summary>
    private bool m_IsStarted;

    /// <summary>
    /// Registered only for the delete job key, so its callbacks run for that job alone. Only the
    /// after-execution callback does any work.
    /// </summary>
    private class DeleteJobListener : IJobListener {
      private readonly DeleteManager m_DeleteManager;
      private readonly IMessageBus m_MessageBus;
      public string Name { get; set; }

      public DeleteJobListener (DeleteManager deleteManager, IMessageBus bus) {
        m_DeleteManager = deleteManager;
        m_MessageBus = bus;
      }

      public Task JobToBeExecuted (IJobExecutionContext context, CancellationToken cancellationToken = new CancellationToken()) {
        return Task.FromResult (0);
      }

      public Task JobExecutionVetoed (IJobExecutionContext context, CancellationToken cancellationToken = new CancellationToken()) {
        return Task.FromResult (0);
      }

      /// <summary>
      /// Reschedules after every run, whatever jobException holds, so the next fire time is worked
      /// out again from current data. A message is published only when rescheduling itself throws.
      /// </summary>
      public async Task JobWasExecuted (IJobExecutionContext context,
        JobExecutionException jobException, CancellationToken cancellationToken = new CancellationToken()) {

        DeleteManagerException error = null;
        try {
          if (m_DeleteManager != null) {
            await m_DeleteManager.RescheduleDeleteJobAsync (cancellationToken);
          }
        } catch (Exception e) {
          error = DeleteManagerExceptionHelper.Convert (e);
        }

        if (error != null && m_MessageBus != null) {
          m_MessageBus.OnDeleteJobEnded.Publish (new DeleteJobEndedMessage (error));
        }
      }
    }

    /// <summary>
    /// All dependencies are required. The constructor also hooks this instance into the scheduler
    /// and the message bus, so the manager reacts to job completion and list changes even before
    /// StartAsync is called.
    /// </summary>
    public DeleteManager (IScheduler scheduler, IApplicationHelper applicationHelper,
      IDesertedFileListDao desertedFileListDao, IBackupClientsService backupClientsService, IMessageBus messageBus) {

      if (scheduler == null) {
        throw new ArgumentNullException ("scheduler");
      }

      if (applicationHelper == null) {
        throw new ArgumentNullException ("applicationHelper");
      }

      if (desertedFileListDao == null) {
        throw new ArgumentNullException ("desertedFileListDao");
      }

      if (backupClientsService == null) {
        throw new ArgumentNullException ("backupClientsService");
      }

      if (messageBus == null) {
        throw new ArgumentNullException ("messageBus");
      }

      m_Scheduler = scheduler;
      m_ApplicationHelper = applicationHelper;
      m_DesertedFileListDao = desertedFileListDao;
      m_BackupClientsService = backupClientsService;
      m_MessageBus = messageBus;
      // A pool fiber runs the subscribed message handlers in sequence, so two reschedules
      // triggered by messages never overlap each other.
      m_Fiber = new PoolFiber ();
      m_Fiber.Start ();

      var deleteJobListener = new DeleteJobListener (this, m_MessageBus) {
        Name = "DeleteJobListener"
      };

      m_Scheduler.ListenerManager.AddJobListener (
        deleteJobListener,
        KeyMatcher<JobKey>.KeyEquals (deleteJobKey));

      if (m_MessageBus != null) {
        // List changes are handled on this manager's own fiber, so they are processed one at a
        // time. Each change, of the list or of the delete settings, reschedules the delete job.
        m_MessageBus.OnDesertedFileListChanged.Subscribe (m_Fiber, OnDesertedFileListChanged);
        m_MessageBus.OnDeleteSettingsChanged.Subscribe (m_Fiber, OnDesertedFileListChanged);
      }
    }

    /// <summary>
    /// Blocks the caller until the scheduler has been queried. Task.Run runs the async check on the
    /// thread pool instead of on the caller's synchronization context.
    /// </summary>
    public WorkingState WorkingState {
      get {
        return Task.Run(() => IsWorking(CancellationToken.None)).Result
          ? Managers.WorkingState.Working
          : Managers.WorkingState.Idle;
      }
    }

    /// <summary>
    /// Returns true only if a currently executing job instance is an IDeleteJob that reports
    /// IsWorking. Other jobs, and a delete job that is not working, count as idle.
    /// </summary>
    public async Task<bool> IsWorking (CancellationToken cancellationToken) {
      var currentlyExecutingJobs = await m_Scheduler.GetCurrentlyExecutingJobs (cancellationToken);
      foreach (var jobExecutionContext in currentlyExecutingJobs) {
        var deleteJob = jobExecutionContext.JobInstance as IDeleteJob;
        if (deleteJob?.IsWorking == true) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Calling it again while started does nothing. Any failure after the settings check stops the
    /// manager and is rethrown as a DeleteManagerException.
    /// </summary>
    public async Task StartAsync (CancellationToken cancellationToken) {
      if (m_IsStarted) {
        return;
      }

      // Set before rescheduling so that RescheduleDeleteJobAsync does not pause the job it creates
      // here. StopAsync clears it again on every early return.
      m_IsStarted = true;

      try {

        try {
          var policy = (await m_BackupClientsService.GetPolicyAsync (CancellationToken.None)).ToPolicy ();
          if (await m_ApplicationHelper.GetIsAutomaticDeleteActiveAsync (policy, cancellationToken) == false) {
            logger.Info ("Automatic delete is turned off. No delete will be scheduled..");
            await StopAsync (cancellationToken);
            return;
          }
        } catch (Exception ex) {
          logger.Error ("Could not determin delete settings. Abort start...", ex);
          await StopAsync (cancellationToken);
          return;
        }

        logger.Info ("Starting manager...");

        var job = await m_Scheduler.GetJobDetail (deleteJobKey);
        var trigger = await m_Scheduler.GetTrigger (deleteTriggerKey);

        // The job is built only when the job or the trigger is missing. An existing job keeps its
        // schedule and is just resumed.
        if (job == null || trigger == null) {
          await RescheduleDeleteJobAsync (cancellationToken);
        }

        await m_Scheduler.ResumeJob (deleteJobKey, cancellationToken);
        await m_Scheduler.ResumeTrigger (deleteTriggerKey, cancellationToken);

        if (m_MessageBus != null) {
          m_MessageBus.OnManagerStateChanged.Publish (new ManagerStateChangedMessage (ManagerType.Delete));
        }
      } catch (Exception ex) {
        // Stopping first clears m_IsStarted, so a later StartAsync tries again instead of
        // returning early.
        await StopAsync (cancellationToken);
        throw DeleteManagerExceptionHelper.Convert (ex);
      }
    }

    /// <summary>
    /// Pausing and interrupting are skipped once the scheduler has shut down, but the started flag
    /// is reset in every case.
    /// </summary>
    public Task StopAsync (CancellationToken cancellationToken) {
      logger.Info ("Stopping manager...");

      if (m_Scheduler?.IsShutdown == false) {
        m_Scheduler.PauseJob (deleteJobKey);
        m_Scheduler.Interrupt (deleteJobKey);
      }

      m_IsStarted = false;
      return Task.FromResult (true);
    }

    /// <summary>
    /// The stored list is emptied while the manager is stopped. Because the job is deleted
    /// afterwards, the restart finds no job and schedules a new one.
    /// </summary>
    public async Task EmptyDesertedFileListAsync (CancellationToken cancellationToken) {
      var wasStarted = m_IsStarted;
      await StopAsync (cancellationToken);

      using (var scope = new TransactionScope (TransactionScopeAsyncFlowOption.Enabled)) {
        await m_DesertedFileListDao.EmptyQueueAsync (cancellationToken);
        scope.Complete ();
      }

      await m_Scheduler.DeleteJob (deleteJobKey, cancellationToken);

      if (wasStarted) {
        await StartAsync (cancellationToken);
      }
    }

    /// <summary>
    /// Does nothing when automatic delete is off or the settings cannot be read. The error is
    /// logged and not rethrown, so callers such as the job listener go on normally.
    /// </summary>
    private async Task RescheduleDeleteJobAsync (CancellationToken cancellationToken) {
      try {
        var policy = m_BackupClientsService.GetPolicy (cancellationToken);
        if (await m_ApplicationHelper.GetIsAutomaticDeleteActiveAsync (policy, cancellationToken) == false) {
          logger.Info ("Automatic delete is turned off. No delete will be scheduled..");
          return;
        }
      } catch (Exception e) {
        logger.Error ("Could not determin delete settings.", e);

        return;
      }

      if (m_Scheduler != null && !m_Scheduler.IsShutdown) {
        var job = JobBuilder.Create<IDeleteJob> ()
          .WithIdentity (deleteJobKey)
          .Build ();

        var trigger = await GetDeleteTriggerAsync (cancellationToken);

        // The old job is removed before the new one is scheduled, because scheduling a job under a
        // key that already exists would be rejected.
        await m_Scheduler.DeleteJob (deleteJobKey, cancellationToken);
        await m_Scheduler.ScheduleJob (job, trigger, cancellationToken);
        // A stopped manager keeps the new job paused until StartAsync resumes it.
        if (!m_IsStarted) {
          await m_Scheduler.PauseJob (deleteJobKey, cancellationToken);
        }

        logger.InfoFormat ("Delete job scheduled to {0}.", trigger.GetNextFireTimeUtc ().ToString ());
      }
    }

    /// <summary>
    /// Returns the entry with the earliest DetectedDate, or null when the list is empty. For
    /// example, of entries detected on the 3rd and on the 1st, the one from the 1st is returned.
    /// </summary>
    private async Task<IDesertedFileItem> GetOldestDeleteItemAsync (CancellationToken cancellationToken) {
      IEnumerable<IDesertedFileItem> desertedFiles;

      using (var scope = new TransactionScope (TransactionScopeAsyncFlowOption.Enabled)) {
        desertedFiles = await m_DesertedFileListDao.GetAllAsync (cancellationToken);
        scope.Complete ();
      }

      return desertedFiles.OrderBy (x => x.DetectedDate).FirstOrDefault ();
    }

    /// <summary>
    /// An async void handler's exceptions cannot reach the bus, so they are caught and logged here
    /// to keep them from escaping the fiber.
    /// </summary>
    private async void OnDesertedFileListChanged (EmptyMessage obj) {
      try {
        await RescheduleDeleteJobAsync (CancellationToken.None);
      } catch (Exception e) {
        logger.Error (e);
      }
    }
  }
}
