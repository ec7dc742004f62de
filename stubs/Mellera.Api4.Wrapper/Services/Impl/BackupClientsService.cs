// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Exceptions;
using Mellera.Api4.Wrapper.Local;

namespace Mellera.Api4.Wrapper.Services.Impl
{
    public class BackupClientsService : AccountServiceBase, IBackupClientsService
    {
        public BackupClientsService(ITokenStore tokenStore, ServiceOptions serviceOptions)
            : base(tokenStore, serviceOptions)
        {
        }

        /// <summary>The same policy for every account; it needs no sign-in and no licence.</summary>
        public Task<BackupPolicy> GetPolicyAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(new BackupPolicy
            {
                Blacklist = new BackupBlacklist
                {
                    Files = new BackupBlacklistFiles { File = new List<string> { "*.tmp", "Thumbs.db" } },
                    Dirs = new BackupBlacklistDirs { Dir = new List<string> { @"\$Recycle.Bin" } },
                    AbsolutePaths = new List<BackupBlacklistAbsolutePaths>
                    {
                        new BackupBlacklistAbsolutePaths { Type = PlatformType.Pc, AbsolutePath = new List<string> { "%WINDIR%", "%ProgramFiles%" } }
                    },
                    MaxFileSize = long.MaxValue,
                    System = true
                },
                BackupSchedule = new BackupPolicyBackupSchedule { RealTimeBackupAvailible = true },
                AutomaticDelete = new BackupPolicyAutomaticDelete
                {
                    UserCanChange = true,
                    AvailibleSettings = new AutomaticDeleteAvailibleSettings { Days = new List<int> { 30, 60, 90 } }
                },
                MaxUploadSpeed = 1_000_000_000,
                MaxDownloadSpeed = 1_000_000_000,
                DefaultBackupSet = new List<BackupPolicyDefaultBackupSet>
                {
                    new BackupPolicyDefaultBackupSet { Type = PlatformType.Pc, BackupSetItem = new List<string> { @"%USERPROFILE%\Documents", @"%USERPROFILE%\Pictures" } }
                }
            });
        }

        public async Task<BackupClient> GetClientAsync(Guid licenseId, CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            var client = account.Read(index => index.Clients.FirstOrDefault(c => c.Id == licenseId))
                ?? throw new ApiException(StatusCode.ItemNotFound, $"No backup client {licenseId}.");
            return ToBackupClient(client);
        }

        public async Task<BackupClients> GetClientsAsync(CancellationToken cancellationToken)
        {
            var account = await OpenAccountAsync(cancellationToken);
            var clients = account.Read(index => index.Clients);
            return new BackupClients { Clients = clients.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase).Select(ToBackupClient).ToList() };
        }

        /// <summary>A new client uses up one of the account's free licences; without one the answer is PaymentRequired.</summary>
        public async Task RegisterClientAsync(Guid licenseId, string name, CancellationToken cancellationToken = default)
        {
            var account = await OpenAccountAsync(cancellationToken);
            account.Write(index =>
            {
                var client = index.Clients.FirstOrDefault(c => c.Id == licenseId);
                if (client != null)
                {
                    client.Name = name;
                    return client;
                }
                if (!StubServer.TakeFreeLicence(account))
                {
                    throw new ApiException(StatusCode.PaymentRequired, "The account holds no free licence.");
                }
                var folder = new FolderRecord { Id = Guid.NewGuid(), ParentId = Guid.Empty, Name = string.Empty, Created = DateTime.UtcNow, Modified = DateTime.UtcNow, Accessed = DateTime.UtcNow };
                index.Folders.Add(folder);
                client = new ClientRecord { Id = licenseId, Name = name, FolderId = folder.Id };
                index.Clients.Add(client);
                return client;
            });
        }

        private static BackupClient ToBackupClient(ClientRecord client)
        {
            return new BackupClient { Id = client.Id, Name = client.Name, FolderId = client.FolderId };
        }
    }
}
