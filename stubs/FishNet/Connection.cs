// Stand-in for FishNet's NetworkConnection: one per client, shared by the server and that client.
using System.Collections.Generic;
using System.Linq;
using FishNet.Managing;
using FishNet.Object;

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        /// <summary>The owner of an object that no client owns.</summary>
        internal static readonly NetworkConnection Empty = new NetworkConnection();
        public int ClientId = -1;
        public bool IsActive { get; internal set; }
        internal ClientManager client;
        internal ServerManager server;
        internal List<NetworkObject> Objects = new List<NetworkObject>();

        /// <summary>The first object spawned for this connection.</summary>
        public NetworkObject FirstObject => Objects.FirstOrDefault();
        /// <summary>This process's own client.</summary>
        public bool IsLocalClient => IsActive && client == InstanceFinder.ClientManager;
    }
}
