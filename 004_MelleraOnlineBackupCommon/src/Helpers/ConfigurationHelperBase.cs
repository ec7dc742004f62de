using System;
using System.Linq;
using System.Reflection;
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.Common.Helpers
{
    /// <summary>
    /// Loads the branding assembly "OnlineBackup.Branding.&lt;branding&gt;" (Mellera when no
    /// branding is given, as with no /b= argument) and its IConfiguration.
    /// </summary>
    public abstract class ConfigurationHelperBase
    {
        private const string DefaultBranding = "Mellera";

        public IConfiguration Configuration { get; }

        /// <summary>
        /// The branding assembly, which also holds the branding's resources.
        /// </summary>
        public Assembly ResourceAssembly { get; }

        protected ConfigurationHelperBase(string branding)
        {
            if (string.IsNullOrEmpty(branding))
                branding = DefaultBranding;

            ResourceAssembly = Assembly.Load("OnlineBackup.Branding." + branding);

            Type configurationType = ResourceAssembly.GetExportedTypes().First(t => typeof(IConfiguration).IsAssignableFrom(t));
            Configuration = (IConfiguration)Activator.CreateInstance(configurationType);
        }
    }
}
