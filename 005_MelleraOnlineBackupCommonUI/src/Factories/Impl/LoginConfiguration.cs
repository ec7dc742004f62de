/*
 * Settable holder LoginConfigurationFactory fills; other assemblies see only ILoginConfiguration.
 */
namespace Mellera.OnlineBackup.CommonUI.Factories.Impl
{
    internal class LoginConfiguration : ILoginConfiguration
    {
        public string ListenerUrl { get; set; }
        public string RedirectUri { get; set; }
    }
}
