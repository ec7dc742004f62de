/*
 * Tests the restore wizard's files step against a remote tree built on the test server. Each test
 * takes CoreContext's registered client, creates folders under that client's folder with
 * IFilesService, and uploads files through UploadAsync. It then resolves a fresh step view model,
 * loads it with a hand-made WizardContext and reads the tree it shows in RemoteItems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.RestoreUI.Entities;
using Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreWizard;
using MelleraOnlineBackup.Tests.Common;
using MelleraOnlineBackup.Tests.Core;
using Xunit;
using static MelleraOnlineBackup.Tests.Core.CoreContext;

namespace MelleraOnlineBackup.Tests.RestoreClient
{
    /// <summary>
    /// Tests in the same xUnit collection run one after another, not in parallel.
    /// </summary>
    [Collection(LocalDatabase.Collection)]
    public class RestoreWizardTests
    {
        // C2: the files step shows the backed-up folder of the computer chosen in the step before as
        // the tree the user ticks, from its first level with more than one item. (The wizard is
        // entered here at this step: the destination step reads its folder name from the phrases,
        // which are WPF resources.)
        [Fact]
        public async Task FilesStepShowsTheChosenComputersTree()
        {
            using var core = await CoreContext.CreateAsync();
            var client = await core.Resolve<IBackupClientsService>().GetClientAsync(core.LicenseId, None);
            var files = core.Resolve<IFilesService>();
            var drive = await files.CreateFolderAsync(new FolderMetadata { ParentId = client.FolderId, Name = "C" }, None);
            var data = await files.CreateFolderAsync(new FolderMetadata { ParentId = drive.Id, Name = "Data" }, None);
            var sub = await files.CreateFolderAsync(new FolderMetadata { ParentId = data.Id, Name = "Sub" }, None);
            var modified = new DateTime(2024, 3, 3, 14, 5, 9, DateTimeKind.Utc);
            await UploadAsync(core, data.Id, "a.txt", 10, modified);
            await UploadAsync(core, sub.Id, "b.txt", 20, modified);
            // Registered as transient, so each Resolve builds a new step.
            core.Container.Register(Component.For<RestoreWizardStepFilesViewModel>().LifestyleTransient());
            var step = core.Resolve<RestoreWizardStepFilesViewModel>();

            // Only the client and a destination are set; RestoreQueue stays null.
            await step.LoadViewModelDataAsync(new WizardContext { BackupClient = client, DestinationPath = "/restored" }, None);

            var tree = step.RemoteItems;
            // C holds only Data, while Data holds Sub and a.txt, so Data is the first level with
            // more than one item and its two children form the top of the tree.
            Assert.Equal(new[] { "Sub", "a.txt" }, tree.Select(i => i.Name));
            var a = tree.Last();
            // Items shown at the top still carry their full remote path and their real parent, and
            // they start ticked.
            Assert.Equal((10L, false, "/C/Data/a.txt", true, "Data"), (a.Size, a.IsDirectory, a.FullName, a.IsChecked, a.Parent.Name));
            // Compared after ToUniversalTime, so the check holds whatever DateTimeKind the step
            // stores the time with.
            Assert.Equal(modified, a.ModifyDate.ToUniversalTime());
            var b = tree.First().Children.Single();
            Assert.Equal((20L, "/C/Data/Sub/b.txt"), (b.Size, b.FullName));

            // Unticking a folder's every child unticks the folder, so it is not restored.
            b.IsChecked = false;
            Assert.False(tree.First().IsChecked);
        }

        // A backup whose folder chain ends in one file shows that file.
        [Fact]
        public async Task FilesStepShowsASingleFileAtTheEndOfAFolderChain()
        {
            using var core = await CoreContext.CreateAsync();
            var client = await core.Resolve<IBackupClientsService>().GetClientAsync(core.LicenseId, None);
            var drive = await core.Resolve<IFilesService>().CreateFolderAsync(new FolderMetadata { ParentId = client.FolderId, Name = "C" }, None);
            await UploadAsync(core, drive.Id, "a.txt", 10, DateTime.UtcNow);
            core.Container.Register(Component.For<RestoreWizardStepFilesViewModel>().LifestyleTransient());
            var step = core.Resolve<RestoreWizardStepFilesViewModel>();

            await step.LoadViewModelDataAsync(new WizardContext { BackupClient = client, DestinationPath = "/restored" }, None);

            // Here C holds only a.txt, so the chain never reaches a level with two items, and the
            // single file is shown with its full path.
            Assert.Equal("/C/a.txt", step.RemoteItems.Single().FullName);
        }

        /// <summary>
        /// Plain settable implementation of the wizard context, filled in by hand by the tests.
        /// </summary>
        private class WizardContext : IRestoreWizardContextObject
        {
            public BackupClient BackupClient { get; set; }
            public string DestinationPath { get; set; }
            public IEnumerable<IRestoreWizardQueueItem> RestoreQueue { get; set; }
        }

        /// <summary>
        /// Uploads a file of size zero bytes as one resumable upload: it opens a session with the
        /// metadata, with all three timestamps set to modified, then sends the whole content as a
        /// single chunk from offset 0.
        /// </summary>
        private static async Task UploadAsync(CoreContext core, Guid folderId, string name, int size, DateTime modified)
        {
            var upload = core.Resolve<IUploadService>();
            var uri = await upload.StartResumableAsync(new FileMetadata { FileName = name, ParentId = folderId, FileSize = size, Modified = modified, Created = modified, Accessed = modified }, None);
            await upload.UploadChunkAsync(uri, new MemoryStream(new byte[size]), 0, size, None);
        }
    }
}
