using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mellera.Api4.Wrapper.Entities;
using Mellera.OnlineBackup.RestoreUI.Entities;
using Mellera.OnlineBackup.RestoreUI.Extensions;
using Xunit;

namespace MelleraOnlineBackup.Tests.RestoreClient
{
    public class ToRemoteItemTests
    {
        // C2, files step: the listing of a client's backed-up folder becomes the tree the user ticks.
        [Fact]
        public void ListingBecomesTreeUnderTheListedFolder()
        {
            Guid root = Guid.NewGuid(), drive = Guid.NewGuid(), data = Guid.NewGuid(), sub = Guid.NewGuid();
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            var modified = new DateTime(2024, 3, 3, 14, 5, 9, DateTimeKind.Utc);
            var listing = new Root
            {
                // As GetFileListAsync lists it: the listed folder itself has an empty parent and no name.
                Dirs = new List<ResourceDir>
                {
                    new ResourceDir { Id = root, ParentId = Guid.Empty, Name = "" },
                    new ResourceDir { Id = drive, ParentId = root, Name = "C" },
                    new ResourceDir { Id = data, ParentId = drive, Name = "Data", Modified = modified },
                    new ResourceDir { Id = sub, ParentId = data, Name = "Sub" },
                },
                Files = new List<ResourceFile>
                {
                    new ResourceFile { Id = a, DirectoryId = data, Name = "a.txt", Size = 10, Modified = modified },
                    new ResourceFile { Id = b, DirectoryId = sub, Name = "b.txt", Size = 20 },
                },
            };

            IRemoteItem c = listing.ToRemoteItem(CancellationToken.None).Single();

            Assert.Equal(("C", true, (IRemoteItem)null), (c.Name, c.IsDirectory, c.Parent));
            IRemoteItem dataItem = c.Children.Single();
            Assert.Equal(new[] { "Sub", "a.txt" }, dataItem.Children.Select(i => i.Name));
            IRemoteItem aItem = dataItem.Children.Last();
            Assert.Equal((a, 10L, false, "/C/Data/a.txt", true), (aItem.RemoteId, aItem.Size, aItem.IsDirectory, aItem.FullName, aItem.IsChecked));
            Assert.Same(dataItem, aItem.Parent);
            Assert.Equal(modified, aItem.ModifyDate.ToUniversalTime());
            IRemoteItem bItem = dataItem.Children.First().Children.Single();
            Assert.Equal((b, 20L, "/C/Data/Sub/b.txt"), (bItem.RemoteId, bItem.Size, bItem.FullName));
        }
    }
}
