// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Local;

namespace Mellera.Api4.Wrapper.Services.Impl
{
    public class SettingsService : ISettingsService
    {
        private readonly ServiceOptions m_ServiceOptions;

        public SettingsService(ServiceOptions serviceOptions)
        {
            m_ServiceOptions = serviceOptions;
        }

        /// <summary>The stand-in has no web pages; both addresses open its data folder.</summary>
        public Task<WebUrls> GetWebUrlsAsync(CancellationToken cancellationToken)
        {
            var url = new Uri(Path.GetFullPath(StubServer.GetRoot(m_ServiceOptions))).AbsoluteUri;
            return Task.FromResult(new WebUrls { BackupManagementUrl = url, AccountUrl = url });
        }
    }
}
