/*
 * Checks that the shutdown manager, listening on a loopback TCP port, turns a bare connection into
 * an OnShutdown message on the UI bus. The test subscribes on a pool fiber, picks a free port,
 * starts the manager, connects once and waits up to ten seconds for the message.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.CommonUI.Managers;
using Mellera.OnlineBackup.CommonUI.Managers.Impl;
using Mellera.OnlineBackup.CommonUI.Messaging;
using Retlang.Fibers;
using Xunit;

namespace MelleraOnlineBackup.Tests.CommonUI
{
    public class ShutdownManagerTests
    {
        // A23: a connection to the shutdown port publishes OnShutdown on the bus the app listens to.
        [Fact]
        public async Task RequestOnShutdownPortPublishesOnShutdown()
        {
            // A private container rather than the static one, so this class needs no shared
            // collection.
            using var container = new WindsorContainer();
            // As 002's DependencyInjection registers them.
            container.Register(
                Component.For<IShutdownManager>().ImplementedBy<ShutdownManager>(),
                Component.For<IMessageBus, IUiMessageBus>().ImplementedBy<MessageBus>());

            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the fiber's
            // thread.
            var shutdown = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using var fiber = new PoolFiber();
            fiber.Start();
            container.Resolve<IUiMessageBus>().OnShutdown.Subscribe(fiber, _ => shutdown.TrySetResult(true));

            int port = FreePort();
            container.Resolve<IShutdownManager>().Start(0, port);

            using (var client = new TcpClient())
            {
                await client.ConnectAsync(IPAddress.Loopback, port);
            }

            // WhenAny returns the shutdown task only if the message arrived before the ten-second
            // delay.
            Assert.Same(shutdown.Task, await Task.WhenAny(shutdown.Task, Task.Delay(TimeSpan.FromSeconds(10))));
        }

        /// <summary>
        /// Binds port 0 so the system picks a free port, reads which one it chose and releases it
        /// for the manager.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
