/*
 * Drives the browser sign-in of the login service end to end on Linux: the service opens an
 * authorization URL, a shell script placed first on PATH as xdg-open fetches it with curl, and the
 * token, host and account are stored in the local database. The test then checks that a second
 * account is refused without changing what is stored, and how a cancelled and a hanging sign-in
 * affect later ones. The Api4 services point at a folder under the database root through a file
 * URI, and RegisterCommonUi adds the login service to the same static container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Mellera.Api4.Wrapper.Configuration;
using Mellera.Api4.Wrapper.Entities;
using Mellera.Api4.Wrapper.Services;
using Mellera.Api4.Wrapper.Services.Caching;
using Mellera.Api4.Wrapper.Services.Impl;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.CommonUI.Services.Exceptions;
using Mellera.OnlineBackup.CommonUI.Views;
using MelleraOnlineBackup.Tests.Common;
using Xunit;

namespace MelleraOnlineBackup.Tests.CommonUI
{
    /// <summary>
    /// Shares the LocalDatabase collection, since it swaps the data folder, the static container
    /// and PATH.
    /// </summary>
    [Collection(LocalDatabase.Collection)]
    public class LoginServiceTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        // A2: signing in through the browser stores token, host and account; another account is refused;
        // a cancelled sign-in leaves later ones taking turns.
        [Fact]
        public async Task BrowserSignInStoresAccountAndRefusesAnotherOne()
        {
            using var database = await LocalDatabase.CreateAsync();
            // The server base address is a folder; its path is what the stored hostname is
            // compared against.
            string server = Directory.CreateDirectory(Path.Combine(database.Root, "server")).FullName;
            var container = database.Container;
            // As 002's DependencyInjection registers them (the Api4 part that sign-in uses).
            container.Register(
                Component.For<IClient, Client>().Instance(Client.GetClient(container.Resolve<IConfigurationHelper>())),
                Component.For<IIdentityService>().ImplementedBy<IdentityService>(),
                Component.For<ServiceOptions>().Instance(new ServiceOptions { BaseUri = new Uri(server + "/") }),
                Component.For<ICache<UserStorage>>().ImplementedBy<DefaultCache<UserStorage>>().DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(30))),
                Component.For<ICache<Subscription>>().ImplementedBy<DefaultCache<Subscription>>().DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(30))),
                Component.For<ICache<User>>().ImplementedBy<DefaultCache<User>>().DependsOn(Dependency.OnValue<TimeSpan>(TimeSpan.FromSeconds(30))),
                Component.For<IUsersService>().ImplementedBy<UsersServiceWrapper>(),
                Component.For<IUsersService>().ImplementedBy<CachingUsersService>(),
                Component.For<IUsersService>().ImplementedBy<UsersService>());
            // Registers the CommonUI components after the Api4 ones, into the same static
            // container the login service is resolved from.
            container.RegisterCommonUi();

            var loginService = container.Resolve<ILoginService>();
            var applicationHelper = database.ApplicationHelper;
            var tokenStore = container.Resolve<ITokenStore>();

            // PATH holds the script only inside this block; disposal puts the old value back even
            // when an assertion fails.
            using (BrowserOnPath(database.Root))
            {
                // A true result is followed by checks that the token, account id and host were all
                // stored.
                Assert.True(await loginService.Login("anna@example.com", None));
                string token = (await tokenStore.GetAsync(None)).AccessToken;
                Guid accountId = await applicationHelper.GetAccountIdAsync(None);
                Assert.NotNull(token);
                Assert.NotEqual(Guid.Empty, accountId);
                // The stored hostname is a URI whose LocalPath, without a trailing slash, must
                // equal the server folder, so the host came from ServiceOptions.
                Assert.Equal(server, new Uri(await applicationHelper.GetHostnameAsync(None)).LocalPath.TrimEnd('/'));

                // Another account throws, and the next two checks show the stored account id and
                // token are unchanged.
                await Assert.ThrowsAsync<LoggedInToOtherAccountException>(() => loginService.Login("bert@example.com", None));
                Assert.Equal(accountId, await applicationHelper.GetAccountIdAsync(None));
                Assert.Equal(token, (await tokenStore.GetAsync(None)).AccessToken);

                // A cancelled sign-in takes no turn, so a newer sign-in still waits for the one it stops.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => loginService.Login("anna@example.com", new CancellationToken(true)));
                // The user hold makes the script skip curl, so this sign-in never gets its
                // redirect and stays pending; it is deliberately not awaited yet.
                var held = loginService.Login("hold", None);
                Assert.True(await loginService.Login("anna@example.com", None));
                // ThrowsAnyAsync accepts any exception type, so this checks only that the held
                // sign-in ended with a failure once the newer one finished.
                await Assert.ThrowsAnyAsync<Exception>(() => held);
            }
        }

        /// <summary>
        /// Process.Start of a URL opens it with xdg-open on Linux; this one requests the URL, as a
        /// browser would, except for the user "hold", whose browser never comes back.
        /// </summary>
        private static IDisposable BrowserOnPath(string root)
        {
            // The script folder lies under the database root and goes away with it.
            string bin = Directory.CreateDirectory(Path.Combine(root, "bin")).FullName;
            string opener = Path.Combine(bin, "xdg-open");
            // The case matches a URL ending in code=hold and does nothing; any other URL is
            // requested silently by curl with its output discarded, as a browser following the
            // link would.
            File.WriteAllText(opener, "#!/bin/sh\ncase \"$1\" in *code=hold) ;; *) exec curl -s -o /dev/null \"$1\" ;; esac\n");
            // Owner read, write and execute, so the shell can run the script through PATH.
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepended so this xdg-open is found before any system one.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            // Captures the old PATH so disposal can restore it.
            return new Restore(() => Environment.SetEnvironmentVariable("PATH", path));
        }

        /// <summary>
        /// Runs the given action on Dispose, letting a using block undo the PATH change.
        /// </summary>
        private sealed class Restore : IDisposable
        {
            private readonly Action m_Action;
            public Restore(Action action) => m_Action = action;
            public void Dispose() => m_Action();
        }
    }
}
