using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;

namespace Mellera.OnlineBackup.CommonUI.Managers.Impl
{
    /// <summary>
    /// Lets another process (the installer) ask the running client to close: every connection
    /// made to the loopback port publishes OnShutdown.
    /// </summary>
    public class ShutdownManager : IShutdownManager
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IMessageBus m_MessageBus;
        private TcpListener m_Listener;

        public ShutdownManager(IMessageBus messageBus)
        {
            m_MessageBus = messageBus;
        }

        /// <summary>
        /// backlog goes to TcpListener.Start; a port already in use throws SocketException here.
        /// </summary>
        public void Start(int backlog, int port)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start(backlog);
            logger.InfoFormat("Listening for shutdown requests on port {0}.", port);
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            try
            {
                while (true)
                {
                    using (await m_Listener.AcceptTcpClientAsync())
                    {
                        logger.Info("Shutdown request received.");
                        m_MessageBus.OnShutdown.Publish(new EmptyMessage());
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Shutdown listener stopped.", ex);
            }
        }
    }
}
