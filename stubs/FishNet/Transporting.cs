// Stand-in for FishNet's transport layer (FishNet.Transporting): the address and port a client
// connects to and a server listens on, and the connection-state events' arguments.
namespace FishNet.Transporting
{
    public class Transport
    {
        internal string address = "localhost";
        internal ushort port = 7777;
        public void SetClientAddress(string address) => this.address = address;
        public void SetPort(ushort port) => this.port = port;
    }

    public enum LocalConnectionState { Stopped, Starting, Started, Stopping }
    public enum RemoteConnectionState { Stopped, Started }

    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
    }

    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
    }
}
