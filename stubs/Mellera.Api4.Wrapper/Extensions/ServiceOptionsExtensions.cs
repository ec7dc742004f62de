// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;
using Mellera.Api4.Wrapper.Configuration;

namespace Mellera.Api4.Wrapper.Extensions
{
    public static class ServiceOptionsExtensions
    {
        /// <summary>Makes later requests act for this licence (backup client).</summary>
        public static void SetLicenseHeader(this ServiceOptions serviceOptions, Guid licenseId)
        {
            serviceOptions.LicenseId = licenseId;
        }
    }
}
