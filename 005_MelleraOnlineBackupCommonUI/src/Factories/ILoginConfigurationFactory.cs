/*
 * Hands out an ILoginConfiguration holding the sign-in listener and redirect addresses.
 */
namespace Mellera.OnlineBackup.CommonUI.Factories
{
    public interface ILoginConfigurationFactory
    {
        ILoginConfiguration Create();
    }
}
