namespace Mellera.OnlineBackup.CommonUI.Factories
{
    /// <summary>
    /// Where the browser sign-in is received: the local listener prefix and the redirect address
    /// sent to the identity service.
    /// </summary>
    public interface ILoginConfiguration
    {
        string ListenerUrl { get; }
        string RedirectUri { get; }
    }
}
