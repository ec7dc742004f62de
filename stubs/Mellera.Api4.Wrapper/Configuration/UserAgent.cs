// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;

namespace Mellera.Api4.Wrapper.Configuration
{
    /// <summary>What the client tells the server about itself.</summary>
    public class UserAgent
    {
        public string ProductName { get; set; }
        public Version Version { get; set; }
        public string OperatingSystem { get; set; }
        public bool IsArchitectureX64 { get; set; }
        public string Branding { get; set; }
    }
}
