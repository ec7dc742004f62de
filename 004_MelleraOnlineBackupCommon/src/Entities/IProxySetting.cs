/*
 * Holds proxy settings: a mode, a server and port, a flag for whether the proxy needs
 * authentication, and credentials. NoProxy is 0, so an unset mode reads as NoProxy.
 */
namespace Mellera.OnlineBackup.Common.Entities
{
    public enum ProxySettingMode
    {
        NoProxy,
        AutoDetect,
        Manual
    }

    public interface IProxySetting
    {
        ProxySettingMode ProxySettingMode { get; }
        string Server { get; }
        int ServerPort { get; }
        bool ProxyRequiresAuth { get; }
        string Username { get; }
        string Password { get; }
    }
}
