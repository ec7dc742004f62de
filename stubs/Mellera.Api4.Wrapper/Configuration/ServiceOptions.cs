// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;

namespace Mellera.Api4.Wrapper.Configuration
{
    /// <summary>
    /// Where the services send their requests. In the stand-in a <c>file:</c> BaseUri names the server's data folder.
    /// </summary>
    public class ServiceOptions
    {
        public Uri BaseUri { get; set; }

        public UserAgent UserAgent { get; set; }

        /// <summary>The licence (backup client) later requests act for; set by SetLicenseHeader.</summary>
        internal Guid? LicenseId { get; set; }
    }
}
