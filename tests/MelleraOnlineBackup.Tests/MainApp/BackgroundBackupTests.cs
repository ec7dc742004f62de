using System.IO;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using log4net.Repository.Hierarchy;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.Common.Ioc;
using Mellera.OnlineBackup.Core.Helpers;
using Mellera.OnlineBackup.Core.Managers;
using Mellera.OnlineBackup.UI;
using MelleraOnlineBackup.Tests.Common;
using MelleraOnlineBackup.Tests.Core;
using Xunit;

namespace MelleraOnlineBackup.Tests.MainApp
{
    [Collection(LocalDatabase.Collection)]
    public class BackgroundBackupTests
    {
        // B1: the main app has signed in (hostname and token stored) and saved a backup set; the
        // background pass registers its own container over that database.
        [Fact]
        public async Task BackgroundPassBacksUpTheFolder()
        {
            using var core = await CoreContext.CreateAsync();
            core.File("a.txt", 3);
            await core.ApplicationHelper.SetHostnameAsync(core.ServiceOptions.BaseUri.AbsoluteUri, CancellationToken.None);
            Container.Dispose();
            using var backgroundBackup = new BackgroundBackup();
            try
            {
                await backgroundBackup.Initialize(new ConfigurationHelper(null), new UserAgent(), CancellationToken.None);

                // What Run does after its single-instance check.
                await Container.Resolve<BackupHelper>().BuildUploadQueueAsync(CancellationToken.None);
                await Container.Resolve<IUploadManager>().DoWork();
            }
            finally
            {
                ((Hierarchy)LogManager.GetRepository()).Root.RemoveAllAppenders();
            }

            Assert.Contains((await core.ListServerAsync()).Files, f => f.Name == "a.txt");
        }
    }
}
