// Stand-in for FishNet's managers in one process, as FishNet's host mode: the first NetworkManager
// is this process's server and local client; a further NetworkManager's client is a remote
// player's machine. Messages (RPCs, connection and scene events) are delivered on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using FishNet.Connection;
using FishNet.Managing.Scened;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static Managing.NetworkManager NetworkManager => Managing.NetworkManager.all.FirstOrDefault(m => m);
        public static Managing.ClientManager ClientManager => NetworkManager?.ClientManager;
    }
}

namespace FishNet.Managing
{
    public class NetworkManager : MonoBehaviour
    {
        internal static List<NetworkManager> all = new List<NetworkManager>();
        internal static List<Action> messages = new List<Action>();
        public TransportManager TransportManager { get; } = new TransportManager();
        public ServerManager ServerManager { get; }
        public ClientManager ClientManager { get; }
        public SceneManager SceneManager { get; } = new SceneManager();

        public NetworkManager()
        {
            ServerManager = new ServerManager(this);
            ClientManager = new ClientManager(this);
        }

        private void Awake() => all.Add(this);

        internal static void Send(Action message) => messages.Add(message);

        /// <summary>Delivers the messages sent before this frame; those sent while delivering wait for the next.</summary>
        internal static void Deliver()
        {
            List<Action> due = messages.ToList();
            messages.Clear();
            foreach (Action message in due)
            {
                try { message(); } catch (Exception e) { Debug.LogError(e); }
            }
        }
    }

    public class TransportManager
    {
        public Transport Transport { get; } = new Transport();
    }

    public class ServerManager
    {
        readonly NetworkManager manager;
        internal bool listening;
        internal ushort port;
        int nextClientId;
        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;

        internal ServerManager(NetworkManager manager) => this.manager = manager;

        /// <summary>Listens on the transport's port and spawns the network objects already in the scenes.</summary>
        public bool StartConnection()
        {
            // Listening starts at once, and no server state event is raised. In FishNet the
            // transport starts the server and OnServerConnectionState reports it.
            listening = true;
            port = manager.TransportManager.Transport.port;
            foreach (NetworkObject nob in Engine.Find<NetworkObject>().Where(n => !n.IsSpawned).ToList())
                Spawn(nob, null);
            return true;
        }

        internal NetworkConnection Accept(ClientManager client)
        {
            var conn = new NetworkConnection { ClientId = nextClientId++, IsActive = true, client = client, server = this };
            OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs { ConnectionState = RemoteConnectionState.Started });
            return conn;
        }

        internal void Drop(NetworkConnection conn)
        {
            OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs { ConnectionState = RemoteConnectionState.Stopped });
            foreach (NetworkObject nob in conn.Objects.ToList())
                nob.Despawn();
        }

        /// <summary>
        /// This stub spawns without checking that the server is started, and it calls only
        /// OnStartServer. FishNet refuses to spawn while the server is not active, and it also runs
        /// OnStartNetwork and, on clients, OnStartClient.
        /// </summary>
        public void Spawn(NetworkObject nob, NetworkConnection owner = null)
        {
            nob.Owner = owner ?? NetworkConnection.Empty;
            nob.IsSpawned = true;
            owner?.Objects.Add(nob);
            foreach (NetworkBehaviour behaviour in nob.gameObject.components.OfType<NetworkBehaviour>().ToList())
                behaviour.OnStartServer();
        }
    }

    public class ClientManager
    {
        readonly NetworkManager manager;
        public NetworkConnection Connection { get; private set; } = new NetworkConnection();
        public event Action<ClientConnectionStateArgs> OnClientConnectionState;

        internal ClientManager(NetworkManager manager) => this.manager = manager;

        /// <summary>Starting now; on a later frame Started when a server of this process listens on that port of this machine, else Stopped.</summary>
        public bool StartConnection()
        {
            Transport transport = manager.TransportManager.Transport;
            (string address, ushort port) = (transport.address, transport.port);
            Raise(LocalConnectionState.Starting);
            NetworkManager.Send(() =>
            {
                ServerManager server = NetworkManager.all.Select(m => m.ServerManager).FirstOrDefault(s => s.listening && s.port == port);
                bool local = address == "localhost" || IPAddress.TryParse(address, out IPAddress ip) && IPAddress.IsLoopback(ip);
                if (server != null && local)
                {
                    Connection = server.Accept(this);
                    Raise(LocalConnectionState.Started);
                }
                else
                    Raise(LocalConnectionState.Stopped);
            });
            return true;
        }

        /// <summary>Disconnects: Stopped here, and on the server on a later frame.</summary>
        public bool StopConnection()
        {
            NetworkConnection conn = Connection;
            if (!conn.IsActive)
                return false;
            conn.IsActive = false;
            NetworkManager.Send(() => conn.server.Drop(conn));
            Raise(LocalConnectionState.Stopped);
            return true;
        }

        void Raise(LocalConnectionState state) =>
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs { ConnectionState = state });
    }
}
