/*
 * Tests of the main window view model's states. The view model is resolved anew from a
 * WizardsContext container whose scheduler is already started, and it is driven by real work
 * against the server and by messages published on the bus. States are observed by polling with
 * WaitUntilAsync, which gives up after a minute, and by Record, which logs every CurrentState
 * change as a type name. StartReadyAsync brings a view model to a settled Idle state before a test
 * acts on it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using Mellera.Api4.Wrapper.Local;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.UI.ViewModels;
using Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates;
using MelleraOnlineBackup.Tests.Common;
using MelleraOnlineBackup.Tests.Core;
using MelleraOnlineBackup.Tests.MainApp.Wizards;
using Quartz;
using Xunit;

namespace MelleraOnlineBackup.Tests.MainApp
{
    /// <summary>
    /// A10, A11: the main window's view model over the real managers, the stand-in server and the
    /// bus, started as the window starts it (LoadViewModelDataAsync).
    /// </summary>
    [Collection(LocalDatabase.Collection)]
    public class MainWindowStateTests
    {
        [Fact]
        public async Task BackupGoesFromStartingThroughScanningAndUploadingToIdleAndNetworkLossToOffline()
        {
            using var core = await CreateAsync();
            core.File("a.txt", 3);
            core.File("sub/b.txt", 70_000);
            var viewModel = core.Resolve<MainWindowViewModel>();
            // Recording begins before loading, so the first entry is the state the view model
            // starts in.
            var states = Record(viewModel);

            await viewModel.LoadViewModelDataAsync();

            // The wait needs both conditions: Idle on its own could hold before any upload had
            // run.
            await WaitUntilAsync(() => states.Contains(nameof(Uploading)) && viewModel.CurrentState is Idle);
            var sequence = states.ToList();
            Assert.Equal(nameof(Starting), sequence[0]);
            // The first Scanning must come before the first Uploading.
            Assert.True(sequence.IndexOf(nameof(Scanning)) < sequence.IndexOf(nameof(Uploading)));
            Assert.Contains((await core.ListServerAsync()).Files, f => f.Name == "b.txt");

            // Network down must move the view model to Offline, and network up must bring it back
            // to Idle.
            core.Resolve<IMessageBus>().OnNetworkConnectionDown.Publish(new EmptyMessage());
            await WaitUntilAsync(() => viewModel.CurrentState is Offline);

            core.Resolve<IMessageBus>().OnNetworkConnectionUp.Publish(new EmptyMessage());
            await WaitUntilAsync(() => viewModel.CurrentState is Idle);
        }

        [Fact]
        public async Task UploadEndingForLackOfSpaceGivesInsufficientStorageAndResumeWithRoomEmptiesTheQueue()
        {
            using var core = await CreateAsync();
            core.File("a.txt", 10);
            core.File("sub/b.txt", 10);
            // A quota of 5 is set against two files of 10 each, so the upload cannot fit.
            StubServer.SetStorageQuota(core.ServiceOptions, CoreContext.Username, 5);
            var viewModel = core.Resolve<MainWindowViewModel>();

            await viewModel.LoadViewModelDataAsync();

            await WaitUntilAsync(() => viewModel.CurrentState is InsufficientStorage);
            // The quota is raised to 1000 before Resume, so the retried upload has room for both
            // files.
            StubServer.SetStorageQuota(core.ServiceOptions, CoreContext.Username, 1000);

            viewModel.Resume.Execute(null);

            // Folder rows included.
            await WaitUntilAsync(() => core.Resolve<IUploadQueueDao>().CountAsync(CoreContext.None).Result == 0);
        }

        [Fact]
        public async Task PauseStopsTheManagersAndResumeStartsThemAgain()
        {
            using var core = await CreateAsync();
            var viewModel = await StartReadyAsync(core);
            // This is the trigger of the scheduled backup, and its state shows whether Pause and
            // Resume reached the scheduler.
            var backupTrigger = new TriggerKey("BackupTrigger");
            var scheduler = core.Resolve<IScheduler>();

            viewModel.Pause.Execute(null);

            await WaitUntilAsync(() => viewModel.CurrentState is Paused);
            // Pause must leave the trigger Paused, and Resume must bring it back to Normal.
            await WaitUntilAsync(() => scheduler.GetTriggerState(backupTrigger).Result == TriggerState.Paused);

            viewModel.Resume.Execute(null);

            await WaitUntilAsync(() => scheduler.GetTriggerState(backupTrigger).Result == TriggerState.Normal);
            await WaitUntilAsync(() => viewModel.CurrentState is Idle);
        }

        [Fact]
        public async Task ScanNowWhenReadyUploadsANewFileAndShowsTheUploadProgress()
        {
            using var core = await CreateAsync();
            var viewModel = await StartReadyAsync(core);
            // The file is created only after the view model is ready, so only ScanNow can queue
            // it.
            core.File("new.txt", 5);

            viewModel.ScanNow.Execute(null);

            await WaitUntilAsync(() => core.ListServerAsync().Result.Files.Any(f => f.Name == "new.txt"));
            Assert.EndsWith("new.txt", viewModel.Statistics.CurrentFilePath);
        }

        /// <summary>
        /// Starts the view model with no scan due, so the start runs the upload manager once, and
        /// returns once it has handled that run's end (NumberOfUnuploadableItems counted again
        /// after LoadViewModelDataAsync): no manager message is left to move Ready on, and the
        /// next backup time is shown.
        /// </summary>
        private static async Task<MainWindowViewModel> StartReadyAsync(CoreContext core)
        {
            await core.SetBackupSetAsync(DateTime.Now);
            var viewModel = core.Resolve<MainWindowViewModel>();
            var counts = 0;
            viewModel.PropertyChanged += (s, e) => counts += e.PropertyName == nameof(MainWindowViewModel.NumberOfUnuploadableItems) ? 1 : 0;
            await viewModel.LoadViewModelDataAsync();
            await WaitUntilAsync(() => counts >= 2 && viewModel.CurrentState is Idle && viewModel.NextBackupScan > DateTime.Now);
            return viewModel;
        }

        private static async Task<CoreContext> CreateAsync()
        {
            var core = await WizardsContext.CreateAsync();
            // Transient registration means each Resolve builds a new view model, so every test and
            // StartReadyAsync get their own.
            core.Container.Register(Component.For<MainWindowViewModel>().LifestyleTransient());
            // The scheduler is started once per context, so scheduled work and trigger states are
            // live in every test.
            await core.Resolve<IScheduler>().Start();
            return core;
        }

        /// <summary>
        /// The names of the states the view model goes through, from its first one.
        /// </summary>
        private static ConcurrentQueue<string> Record(MainWindowViewModel viewModel)
        {
            var states = new ConcurrentQueue<string>();
            // The current state is taken before any change is handled, so the list begins with the
            // first state.
            states.Enqueue(viewModel.CurrentState.GetType().Name);
            viewModel.PropertyChanged += (s, e) =>
            {
                // Only CurrentState changes are recorded. A concurrent queue is used because the
                // handler may run on a thread other than the test's.
                if (e.PropertyName == nameof(MainWindowViewModel.CurrentState))
                    states.Enqueue(viewModel.CurrentState.GetType().Name);
            };
            return states;
        }

        private static async Task WaitUntilAsync(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The limit is checked before each 20 ms delay, so a condition that is never met
                // fails the test after one minute instead of hanging it.
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(1), "Timed out.");
                await Task.Delay(20);
            }
        }
    }
}
