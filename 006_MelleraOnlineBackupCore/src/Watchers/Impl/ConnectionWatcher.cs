using System;
using System.Net.NetworkInformation;
using log4net;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.Common.Utils;

namespace Mellera.OnlineBackup.Core.Watchers.Impl
{
    /// <summary>
    /// Watches from its creation on: every change of network availability is published as
    /// OnNetworkConnectionUp or OnNetworkConnectionDown.
    /// </summary>
    public class ConnectionWatcher : IConnectionWatcher, IDisposable
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IMessageBus m_MessageBus;

        public ConnectionState ConnectionState { get; private set; }

        public ConnectionWatcher(IMessageBus messageBus)
        {
            if (messageBus == null)
                throw new ArgumentNullException(nameof(messageBus));

            m_MessageBus = messageBus;
            // The state is read once here, so ConnectionState is valid before the first change
            // event. No message is published for this starting value.
            ConnectionState = NetworkInterface.GetIsNetworkAvailable() ? ConnectionState.Up : ConnectionState.Down;
            // NetworkChange is a static event, so it keeps this instance alive and calling it
            // until Dispose unsubscribes.
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // The state is set before publishing, so handlers that read ConnectionState already
            // see the new value.
            ConnectionState = e.IsAvailable ? ConnectionState.Up : ConnectionState.Down;
            logger.InfoFormat("Network connection is {0}.", ConnectionState);

            if (e.IsAvailable)
                m_MessageBus.OnNetworkConnectionUp.Publish(new EmptyMessage());
            else
                m_MessageBus.OnNetworkConnectionDown.Publish(new EmptyMessage());
        }

        public void Dispose()
        {
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
        }
    }
}
