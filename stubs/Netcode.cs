// Stand-in for Netcode for GameObjects (Unity.Netcode, its UTP transport) and Unity.Collections: one session inside
// this process, no network between processes. An RPC's body runs where it is called, as on a host; the host program
// connects and disconnects the other players.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public enum SendTo { Server, ClientsAndHost }
    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Server }

    public class RpcAttribute : Attribute
    {
        public SendTo target;
        public RpcAttribute(SendTo target) { this.target = target; }
    }

    public class NetworkVariable<T>
    {
        /// <summary>
        /// A plain field with no change events; the permission arguments are ignored, so any side
        /// may write it, where Netcode lets only the server write a variable with Server write
        /// permission.
        /// </summary>
        public T Value;

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            Value = value;
        }
    }

    public class NetworkClient
    {
        public NetworkObject PlayerObject;
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton;
        public GameObject PlayerPrefab;
        public event Action<ulong> OnClientConnectedCallback;
        public NetworkSpawnManager SpawnManager = new NetworkSpawnManager();
        Dictionary<ulong, NetworkClient> clients = new Dictionary<ulong, NetworkClient>();
        public NetworkClient LocalClient => clients[LocalClientId];

        // Server-only: on a client, only a server RPC's body (run here as on the server) may read it.
        public Dictionary<ulong, NetworkClient> ConnectedClients => IsServer || new System.Diagnostics.StackTrace().GetFrames()
            .Select(f => f.GetMethod()?.GetCustomAttributes(typeof(RpcAttribute), false).FirstOrDefault() as RpcAttribute)
            .FirstOrDefault(a => a != null)?.target == SendTo.Server ? clients : throw new InvalidOperationException("ConnectedClients should only be accessed on server.");
        public ulong LocalClientId { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }

        void Awake()
        {
            Singleton = this;
        }

        // The host is client 0.
        public bool StartHost()
        {
            IsHost = IsServer = true;
            return Begin(0);
        }

        // Joins as client 1 of a session kept in this process.
        public bool StartClient()
        {
            Debug.Log("Connecting to " + GetComponent<Transports.UTP.UnityTransport>().ConnectionData.Address);
            return Begin(1);
        }

        bool Begin(ulong clientId)
        {
            IsClient = true;
            LocalClientId = clientId;
            foreach (NetworkObject o in Engine.Active().SelectMany(g => g.components.OfType<NetworkObject>()).Where(o => !o.IsSpawned).ToList())
            {
                o.inScene = true;
                o.Spawn();
            }
            Connect(clientId);
            foreach (NetworkBehaviour b in SpawnManager.SpawnedObjectsList.ToList().SelectMany(o => o.gameObject.components.OfType<NetworkBehaviour>()))
                Engine.Call(b, "OnNetworkSessionSynchronized");
            return true;
        }

        // Another player connects to the host: the lowest free client id.
        public ulong ConnectClient()
        {
            ulong clientId = 0;
            while (clients.ContainsKey(clientId)) clientId++;
            Connect(clientId);
            return clientId;
        }

        void Connect(ulong clientId)
        {
            var client = new NetworkClient();
            clients[clientId] = client;
            client.PlayerObject = Instantiate(PlayerPrefab).GetComponent<NetworkObject>();
            client.PlayerObject.IsPlayerObject = true;
            client.PlayerObject.SpawnWithOwnership(clientId);
            OnClientConnectedCallback?.Invoke(clientId);
        }

        public void DisconnectClient(ulong clientId)
        {
            clients[clientId].PlayerObject.Despawn();
            clients.Remove(clientId);
        }

        // Despawns all; what was spawned from prefabs is destroyed.
        public void Shutdown()
        {
            foreach (NetworkObject o in SpawnManager.SpawnedObjectsList.ToList()) o.Despawn(!o.inScene);
            clients.Clear();
            IsHost = IsServer = IsClient = false;
            LocalClientId = 0;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        static ulong lastId;
        public ulong NetworkObjectId, OwnerClientId;
        public bool IsSpawned, IsPlayerObject;
        internal bool inScene;

        public void Spawn() => SpawnWithOwnership(0);

        public void SpawnWithOwnership(ulong clientId)
        {
            NetworkObjectId = ++lastId;
            OwnerClientId = clientId;
            IsSpawned = true;
            NetworkManager.Singleton.SpawnManager.SpawnedObjectsList.Add(this);
            foreach (NetworkBehaviour b in gameObject.components.OfType<NetworkBehaviour>()) Engine.Call(b, "OnNetworkSpawn");
        }

        public void Despawn(bool destroy = true)
        {
            IsSpawned = false;
            NetworkManager.Singleton.SpawnManager.SpawnedObjectsList.Remove(this);
            foreach (NetworkBehaviour b in gameObject.components.OfType<NetworkBehaviour>()) Engine.Call(b, "OnNetworkDespawn");
            if (destroy) Destroy(gameObject);
        }

        /// <summary>
        /// Always reparents and returns true, whereas Netcode's TrySetParent returns false when the
        /// change is not allowed, such as when it is called on a client.
        /// </summary>
        public bool TrySetParent(Transform parent, bool worldPositionStays = true)
        {
            transform.SetParent(parent, worldPositionStays);
            return true;
        }
    }

    public class NetworkSpawnManager
    {
        public List<NetworkObject> SpawnedObjectsList = new List<NetworkObject>();

        public NetworkObject GetPlayerNetworkObject(ulong clientId) => SpawnedObjectsList.FirstOrDefault(o => o.IsPlayerObject && o.OwnerClientId == clientId);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner => GetComponent<NetworkObject>().OwnerClientId == NetworkManager.Singleton.LocalClientId;
        public bool IsHost => NetworkManager.Singleton.IsHost;
        public bool IsServer => NetworkManager.Singleton.IsServer;
        public bool IsClient => NetworkManager.Singleton.IsClient;
        public ulong NetworkObjectId => GetComponent<NetworkObject>().NetworkObjectId;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        protected internal virtual void OnNetworkSessionSynchronized() { }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : Component
    {
        public ConnectionAddressData ConnectionData;

        public struct ConnectionAddressData
        {
            public string Address;
        }
    }
}

namespace Unity.Collections
{
    public struct FixedString32Bytes
    {
        string value;

        public static implicit operator FixedString32Bytes(string value) => new FixedString32Bytes { value = value };
        public override string ToString() => value ?? "";
    }
}
