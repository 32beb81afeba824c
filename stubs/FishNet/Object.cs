// Stand-in for FishNet's networked objects (FishNet.Object): spawning, despawning, ownership and
// RPCs. The RPC weaver (stubs/Weaver) makes each RPC method call QueueRpc first, which queues the
// call for a later frame: ServerRpc and ObserversRpc then run once; a TargetRpc runs only when its
// target is this process's own client.
using System;
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using UnityEngine;

namespace FishNet.Object
{
    public class NetworkObject : MonoBehaviour
    {
        public NetworkConnection Owner { get; internal set; } = NetworkConnection.Empty;
        public bool IsSpawned { get; internal set; }

        /// <summary>Its behaviours get OnStopServer and OnStopNetwork; the object is deactivated, ready for a pool.</summary>
        public void Despawn()
        {
            if (!IsSpawned)
                return;
            IsSpawned = false;
            Owner.Objects.Remove(this);
            foreach (NetworkBehaviour behaviour in gameObject.components.OfType<NetworkBehaviour>().ToList())
            {
                behaviour.OnStopServer();
                behaviour.OnStopNetwork();
            }
            gameObject.SetActive(false);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        static (NetworkBehaviour target, MethodBase method) delivering;

        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public NetworkConnection Owner => NetworkObject ? NetworkObject.Owner : NetworkConnection.Empty;
        public bool IsOwner => Owner.IsLocalClient;
        public bool IsServerInitialized => NetworkObject && NetworkObject.IsSpawned;
        public NetworkManager NetworkManager => InstanceFinder.NetworkManager;
        public ServerManager ServerManager => NetworkManager.ServerManager;
        public Managing.Scened.SceneManager SceneManager => NetworkManager.SceneManager;

        public virtual void Awake() { }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopNetwork() { }

        /// <summary>A valid scene takes the object; else it stays in the scene it is in.</summary>
        public void Spawn(GameObject go, NetworkConnection ownerConnection = null, UnityEngine.SceneManagement.Scene scene = default)
        {
            if (scene.IsValid())
                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(go, scene);
            ServerManager.Spawn(go.GetComponent<NetworkObject>(), ownerConnection);
        }

        /// <summary>Called by each RPC method first (woven in): true queues the call and skips the body; false runs it, being its delivery.</summary>
        public bool QueueRpc(RuntimeMethodHandle handle, object[] args)
        {
            MethodBase method = MethodBase.GetMethodFromHandle(handle);
            if (delivering == (this, method))
            {
                delivering = default;
                return false;
            }
            NetworkManager.Send(() =>
            {
                if (!this || method.IsDefined(typeof(TargetRpcAttribute)) && !((NetworkConnection)args[0]).IsLocalClient)
                    return;
                delivering = (this, method);
                try { method.Invoke(this, args); }
                catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
                finally { delivering = default; }
            });
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }
    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)]
    public class ObserversRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }
}
