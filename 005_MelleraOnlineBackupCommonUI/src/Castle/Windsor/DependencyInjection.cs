/*
 * Adds the common UI's login services to a Windsor container as an extension method, mapping each
 * of three interfaces to one implementation and returning the same container so further calls can
 * be chained.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Mellera.OnlineBackup.CommonUI.Factories;
using Mellera.OnlineBackup.CommonUI.Factories.Impl;
using Mellera.OnlineBackup.CommonUI.Managers.Impl;
using Mellera.OnlineBackup.CommonUI.Views;

namespace Castle.Windsor
{
    public static class DependencyInjection
    {
        public static IWindsorContainer RegisterCommonUi(this IWindsorContainer container)
        {
            // Each Register call returns the container, so the three registrations chain; no
            // lifestyle is set, so Windsor's default applies to all of them.
            return container
                .Register(Component.For<ILoginDialogFactory>().ImplementedBy<LoginDialogFactory>())
                .Register(Component.For<ILoginConfigurationFactory>().ImplementedBy<LoginConfigurationFactory>())
                .Register(Component.For<ILoginService>().ImplementedBy<LoginService>());
        }
    }
}
