using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Castle.MicroKernel.Registration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Services;
using Mellera.Api4.Wrapper.Services.Caching;
using Mellera.Api4.Wrapper.Services.Impl;
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.UI.ViewModels;
using Mellera.OnlineBackup.UI.ViewModels.DeleteWizard.Impl;
using Mellera.OnlineBackup.UI.ViewModels.EventWindow;
using Mellera.OnlineBackup.UI.ViewModels.Settings;
using Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl;
using MelleraOnlineBackup.Tests.Core;

namespace MelleraOnlineBackup.Tests.MainApp.Wizards
{
    /// <summary>
    /// CoreContext (signed in, one client registered, a backup set) plus the main app's users and
    /// settings services and the view models of the wizards and dialogs, registered as 002's
    /// DependencyInjection registers them (view models transient). The views are WPF and are not
    /// built here.
    /// </summary>
    internal static class WizardsContext
    {
        public static async Task<CoreContext> CreateAsync()
        {
            var core = await CoreContext.CreateAsync();
            core.Container.Register(
                Component.For<ICache<WebUrls>>().ImplementedBy<DefaultCache<WebUrls>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromHours(24))),
                Component.For<ISettingsService>().ImplementedBy<CachingSettingsService>(),
                Component.For<ISettingsService>().ImplementedBy<SettingsService>(),
                Component.For<ICache<UserStorage>>().ImplementedBy<DefaultCache<UserStorage>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(30))),
                Component.For<ICache<Subscription>>().ImplementedBy<DefaultCache<Subscription>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(30))),
                Component.For<ICache<User>>().ImplementedBy<DefaultCache<User>>()
                    .DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(30))),
                Component.For<IUsersService>().ImplementedBy<UsersServiceWrapper>(),
                Component.For<IUsersService>().ImplementedBy<CachingUsersService>(),
                Component.For<IUsersService>().ImplementedBy<UsersService>());

            foreach (var viewModel in new[]
            {
                typeof(SetupWizardViewModel), typeof(WizardStepRestoreViewModel), typeof(WizardStepLicenseViewModel),
                typeof(WizardStepBackupSetViewModel), typeof(Mellera.OnlineBackup.UI.ViewModels.SetupWizard.Impl.WizardStepSummaryViewModel),
                typeof(BackupSetConfiguratorViewModel), typeof(BackupSetSummaryViewModel), typeof(RecreateLicenseViewModel),
                typeof(EventWindowViewModel), typeof(UploadHistoryViewModel), typeof(UnuploadedViewModel),
                typeof(DesertedFilesViewModel), typeof(UploadQueueViewModel), typeof(GeneralViewModel), typeof(ScheduleViewModel),
                typeof(DeleteWizardViewModel), typeof(WizardStepSelectFilesViewModel),
                typeof(Mellera.OnlineBackup.UI.ViewModels.DeleteWizard.Impl.WizardStepSummaryViewModel)
            })
            {
                core.Container.Register(Component.For(viewModel).LifestyleTransient());
            }
            return core;
        }

        /// <summary>
        /// Runs a command of the view model (async void, as the view runs it) and waits until the
        /// view model has reached the given state and is no longer busy. Returns the error the
        /// view model reports instead, or null.
        /// </summary>
        public static async Task<Exception> RunAsync(ViewModelBase viewModel, ICommand command, Func<bool> reached)
        {
            Exception error = null;
            ViewModelErrorEventHandler onError = (s, e) => error = e.ViewModelException;
            viewModel.ViewModelError += onError;
            try
            {
                command.Execute(null);
                var until = DateTime.UtcNow.AddMinutes(1);
                while (!reached() || viewModel.IsBusy)
                {
                    if (error != null)
                        return error;
                    if (DateTime.UtcNow > until)
                        throw new TimeoutException();
                    await Task.Delay(10);
                }
                return error;
            }
            finally
            {
                viewModel.ViewModelError -= onError;
            }
        }
    }
}
