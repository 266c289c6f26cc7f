using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Rpc.Transport
{
    /// <summary>
    /// Keeps the clients that a listener accepts until they disconnect
    /// </summary>
    class ConnectionListener
    {
        private readonly object clientsLock = new object();
        private readonly List<ConnectedClient> clients = new List<ConnectedClient>();

        public ConnectionListener(BaseConnectionListener listener)
        {
            Listener = listener;
            Listener.OnConnection += Listener_OnConnection;
        }

        public delegate void ConnectedClientEventHandler(ConnectedClient client);
        public event ConnectedClientEventHandler OnConnection;
        public event ConnectedClientEventHandler OnDisconnection;

        public BaseConnection[] Connections
        {
            get
            {
                lock (clientsLock)
                {
                    return clients.Select(c => c.Connection).ToArray();
                }
            }
        }

        public BaseConnectionListener Listener { get; }

        public void Start() => Listener.Start();

        public void Stop() => Listener.Stop();

        private void Listener_OnConnection(object sender, BaseConnection connection)
        {
            ConnectedClient client = new ConnectedClient(connection);

            lock (clientsLock)
            {
                clients.Add(client);
            }

            connection.OnDisconnection += c =>
            {
                bool removed;

                lock (clientsLock)
                {
                    removed = clients.Remove(client);
                }

                if (removed)
                {
                    OnDisconnection?.Invoke(client);
                }
            };

            OnConnection?.Invoke(client);
        }
    }
}
