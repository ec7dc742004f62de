using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.Api4.Wrapper.Local;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.UI.ViewModels;
using MelleraOnlineBackup.Tests.Common;
using Xunit;
using static MelleraOnlineBackup.Tests.Core.CoreContext;
using static MelleraOnlineBackup.Tests.MainApp.Wizards.WizardsContext;
using WizardStep = Mellera.OnlineBackup.UI.ViewModels.SetupWizardViewModel.WizardStep;

namespace MelleraOnlineBackup.Tests.MainApp.Wizards
{
    [Collection(LocalDatabase.Collection)]
    public class WizardLicenceTests
    {
        // A3/A4: the setup wizard registers the client at Finish. Without a free licence the
        // stand-in answers PaymentRequired (SetupWizard then shows the no-free-licences dialog)
        // and nothing is saved; once the account holds one, Finish saves set, schedule and
        // automatic delete.
        [Fact]
        public async Task FinishRegistersTheClientOnlyWithAFreeLicenceAndThenSavesTheSettings()
        {
            using var core = await WizardsContext.CreateAsync();
            await core.ApplicationHelper.RemoveAllBackupSetsAsync(None);
            var wizard = core.Resolve<SetupWizardViewModel>();
            var saved = false;
            wizard.ViewModelSaved += (s, e) => saved = true;

            await wizard.LoadViewModelDataAsync(None);
            // The account's earlier client "PC" is offered for restore; the user skips it.
            Assert.True(await wizard.RestoreViewModel.ShouldBeShownAsync());
            Assert.Null(await RunAsync(wizard, wizard.Next, () => wizard.VisibleWizardStep == WizardStep.License));
            wizard.LicenseViewModel.LicenseName = "Laptop";
            Assert.Null(await RunAsync(wizard, wizard.Next, () => wizard.VisibleWizardStep == WizardStep.BackupSet));
            // The policy's default folders do not exist here; the user ticks the backup folder.
            wizard.BackupSetViewModel.BackupSetConfiguratorViewModel.BackupSetItemList.Add(new Include(core.Folder));
            Assert.Null(await RunAsync(wizard, wizard.Next, () => wizard.VisibleWizardStep == WizardStep.Summary));

            var error = await RunAsync(wizard, wizard.Finish, () => saved);
            Assert.Equal(StatusCode.PaymentRequired, Assert.IsType<ApiException>(error).StatusCode);
            Assert.Null(await core.ApplicationHelper.GetBackupSetAsync(None));

            StubServer.AddFreeLicence(core.ServiceOptions, Username);
            Assert.Null(await RunAsync(wizard, wizard.Finish, () => saved));

            var backupSet = await core.ApplicationHelper.GetBackupSetAsync(None);
            Assert.Equal("Laptop", backupSet.Name);
            Assert.Equal("Laptop", (await core.Resolve<IBackupClientsService>().GetClientAsync(backupSet.LicenseId, None)).Name);
            Assert.Equal(core.Folder, Assert.Single(backupSet.IncludedPaths).Path);
            Assert.Equal(BackupInterval.Daily, (await core.ApplicationHelper.GetBackupScheduleAsync(None)).Interval);
            // The policy's first choice (30 days) is stored: a list that does not start with it
            // still answers 30.
            Assert.Equal(30, await core.ApplicationHelper.GetSelectedAutomaticDeleteSettingAsync(new[] { 90, 30 }, None));
        }

        // A13: recreating the licence registers a new client under the edited name, stores its id
        // and sends it with later requests.
        [Fact]
        public async Task RecreateRegistersANewClientAndStoresItsId()
        {
            using var core = await WizardsContext.CreateAsync();
            StubServer.AddFreeLicence(core.ServiceOptions, Username);
            var recreate = core.Resolve<RecreateLicenseViewModel>();
            var saved = false;
            System.Exception error = null;
            recreate.ViewModelSaved += (s, e) => saved = true;
            recreate.ViewModelError += (s, e) => error = e.ViewModelException;

            await recreate.LoadViewModelDataAsync(None);
            Assert.Equal("PC", recreate.BackupSetName);
            recreate.BackupSetName = "PC 2";
            await recreate.RecreateLicenseImplementation(None);

            Assert.Null(error);
            Assert.True(saved);
            var backupSet = await core.ApplicationHelper.GetBackupSetAsync(None);
            Assert.NotEqual(core.LicenseId, backupSet.LicenseId);
            Assert.Equal("PC 2", backupSet.Name);
            Assert.Equal("PC 2", (await core.Resolve<IBackupClientsService>().GetClientAsync(backupSet.LicenseId, None)).Name);
            Assert.Equal(backupSet.LicenseId, core.Resolve<ServiceOptions>().LicenseId);
        }

        private record Include(string Path) : IBackupSetItem
        {
            public bool IsDirectory => true;
            public BackupSetItemType Type => BackupSetItemType.Include;
        }
    }
}
