// Stand-in for the Mirror networking library, with no network: this process holds the server and
// its own client (host mode). A client that joins is a second connection of that server whose own
// process is not kept here. Commands and ClientRpcs run as plain calls; a [TargetRpc] runs only for
// this process's connection, through a Lib.Harmony prefix put on it when the server starts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientCallbackAttribute : Attribute
    {
    }

    /// <summary>
    /// A list that enumerates by index, so the server may remove items while it walks it.
    /// </summary>
    public class SyncList<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();

        public int Count => items.Count;

        public T this[int i]
        {
            get => items[i];
            set => items[i] = value;
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < items.Count; i++)
            {
                yield return items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NetworkConnection
    {
        public NetworkIdentity identity;
        public bool isAuthenticated;
        public int connectionId;
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
    }

    public static class NetworkClient
    {
        public static bool active;
        public static bool ready;
        public static NetworkConnection connection;
        public static NetworkIdentity localPlayer;

        internal static void Reset()
        {
            active = ready = false;
            connection = null;
            localPlayer = null;
        }
    }

    public static class NetworkServer
    {
        static Harmony harmony;
        static int nextConnectionId;
        internal static readonly List<NetworkIdentity> spawned = new List<NetworkIdentity>();
        internal static InterestManagement aoi;

        public static bool active { get; private set; }

        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

        internal static void Reset()
        {
            NetworkClient.Reset();
            Shutdown();
            aoi = null;
            NetworkManager.singleton = null;
        }

        internal static void Shutdown()
        {
            active = false;
            connections.Clear();
            spawned.Clear();
            nextConnectionId = 0;
        }

        internal static void Listen()
        {
            PatchTargetRpcs();
            active = true;
        }

        internal static NetworkConnectionToClient Accept()
        {
            NetworkConnectionToClient conn = new NetworkConnectionToClient { connectionId = nextConnectionId++, isAuthenticated = true };
            connections[conn.connectionId] = conn;
            return conn;
        }

        /// <summary>
        /// This stub does not check that the server is active, unlike Mirror, which logs an error
        /// and spawns nothing while the server is off.
        /// </summary>
        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.connectionToClient = (NetworkConnectionToClient)ownerConnection;
            identity.spawned = true;
            spawned.Add(identity);
            foreach (NetworkBehaviour behaviour in obj.components.OfType<NetworkBehaviour>())
            {
                behaviour.SeeSyncVars();
            }
            identity.observers.Clear();
            // This stub calls aoi without a guard, so spawning needs an awake InterestManagement
            // component; Mirror instead lets every ready connection observe when no interest
            // management is set.
            aoi.OnRebuildObservers(identity, identity.observers, true);
        }

        public static void Destroy(GameObject obj)
        {
            spawned.Remove(obj.GetComponent<NetworkIdentity>());
            UnityEngine.Object.Destroy(obj);
        }

        /// <summary>
        /// This stub always returns true and replaces any player the connection already has, unlike
        /// Mirror, which returns false when the connection already has a player.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            conn.identity = identity;
            if (conn == NetworkClient.connection)
            {
                NetworkClient.localPlayer = identity;
            }
            Spawn(player, conn);
            foreach (NetworkIdentity other in spawned.Where(other => aoi.OnCheckObserver(other, conn)))
            {
                other.observers.Add(conn);
            }
            return true;
        }

        // The weaver's part: a [TargetRpc] body runs only when its target is this process's connection.
        static void PatchTargetRpcs()
        {
            if (harmony != null)
            {
                return;
            }
            harmony = new Harmony("stubs.mirror.targetrpc");
            HarmonyMethod prefix = new HarmonyMethod(typeof(NetworkServer).GetMethod(nameof(TargetRpcPrefix), BindingFlags.Static | BindingFlags.NonPublic));
            string stubs = typeof(NetworkServer).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == stubs)))
            {
                foreach (MethodInfo method in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(NetworkBehaviour)))
                    .SelectMany(t => t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    .Where(m => m.IsDefined(typeof(TargetRpcAttribute))))
                {
                    harmony.Patch(method, prefix);
                }
            }
        }

        static bool TargetRpcPrefix(NetworkBehaviour __instance, object[] __args)
        {
            NetworkConnection target = __args.Length > 0 && __args[0] is NetworkConnection conn ? conn : __instance.connectionToClient;
            return target != null && target == NetworkClient.connection;
        }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        internal bool spawned;

        public readonly HashSet<NetworkConnection> observers = new HashSet<NetworkConnection>();

        public NetworkConnectionToClient connectionToClient { get; internal set; }

        public bool isServer => spawned && NetworkServer.active;

        public bool isClient => NetworkClient.active;

        public bool isClientOnly => isClient && !isServer;

        public bool isLocalPlayer => NetworkClient.localPlayer == this;

        public bool hasAuthority => connectionToClient != null && connectionToClient == NetworkClient.connection;

        public NetworkConnection connectionToServer => hasAuthority ? NetworkClient.connection : null;

        /// <summary>
        /// This stub always grants authority and returns true, unlike Mirror, which refuses and
        /// returns false when another connection already owns the object.
        /// </summary>
        public bool AssignClientAuthority(NetworkConnection conn)
        {
            connectionToClient = (NetworkConnectionToClient)conn;
            return true;
        }

        public void RemoveClientAuthority()
        {
            connectionToClient = null;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        readonly Dictionary<FieldInfo, object> syncVarsSeen = new Dictionary<FieldInfo, object>();

        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();

        public bool isServer => netIdentity.isServer;

        public bool isClient => netIdentity.isClient;

        public bool isClientOnly => netIdentity.isClientOnly;

        public bool isLocalPlayer => netIdentity.isLocalPlayer;

        public bool hasAuthority => netIdentity.hasAuthority;

        public NetworkConnectionToClient connectionToClient => netIdentity.connectionToClient;

        public NetworkConnection connectionToServer => netIdentity.connectionToServer;

        internal void SeeSyncVars()
        {
            foreach (FieldInfo f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.GetCustomAttribute<SyncVarAttribute>()?.hook != null))
            {
                syncVarsSeen[f] = f.GetValue(this);
            }
        }

        // A changed [SyncVar] field seen at spawn calls its hook with the old and the new value.
        internal void CallSyncVarHooks()
        {
            foreach (FieldInfo f in syncVarsSeen.Keys.ToArray())
            {
                object value = f.GetValue(this);
                if (!Equals(value, syncVarsSeen[f]))
                {
                    object old = syncVarsSeen[f];
                    syncVarsSeen[f] = value;
                    GetType().GetMethod(f.GetCustomAttribute<SyncVarAttribute>().hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Invoke(this, BindingFlags.DoNotWrapExceptions, null, new[] { old, value }, null);
                }
            }
        }
    }

    public class NetworkStartPosition : MonoBehaviour
    {
    }

    public abstract class InterestManagement : MonoBehaviour
    {
        protected virtual void Awake()
        {
            NetworkServer.aoi = this;
        }

        public abstract bool OnCheckObserver(NetworkIdentity identity, NetworkConnection newObserver);

        public abstract void OnRebuildObservers(NetworkIdentity identity, HashSet<NetworkConnection> newObservers, bool initialize);
    }

    public class NetworkManager : MonoBehaviour
    {
        int startPositionIndex;

        public static NetworkManager singleton;

        public GameObject playerPrefab;

        public int numPlayers => NetworkServer.connections.Values.Count(c => c.identity != null);

        public virtual void Awake()
        {
            singleton = this;
        }

        /// <summary>
        /// SyncVar hooks run here, once per frame after a change, rather than at the assignment
        /// itself as Mirror's setter does on a host.
        /// </summary>
        void LateUpdate()
        {
            foreach (NetworkIdentity identity in NetworkServer.spawned.ToArray())
            {
                foreach (NetworkBehaviour behaviour in identity.gameObject.components.OfType<NetworkBehaviour>())
                {
                    behaviour.CallSyncVarHooks();
                }
            }
        }

        public void StartHost()
        {
            NetworkServer.Listen();
            OnServerSceneChanged(Engine.sceneName);
            NetworkClient.active = true;
            NetworkClient.connection = NetworkServer.Accept();
            OnClientConnect(NetworkClient.connection);
        }

        // The Join Local button of a second copy of the game: with this process's server running,
        // the server accepts it and adds its player.
        public void StartClient()
        {
            if (NetworkServer.active)
            {
                OnServerAddPlayer(NetworkServer.Accept());
                return;
            }
            NetworkClient.active = true;
            NetworkClient.connection = new NetworkConnection();
            Debug.Log("Client: no server answered on this machine");
            OnClientDisconnect(NetworkClient.connection);
        }

        public void StopHost()
        {
            NetworkClient.Reset();
            foreach (NetworkIdentity identity in NetworkServer.spawned.ToArray())
            {
                NetworkServer.Destroy(identity.gameObject);
            }
            NetworkServer.Shutdown();
        }

        /// <summary>
        /// Start positions are always handed out in turn in this stub, whereas Mirror's default
        /// spawn method picks one at random.
        /// </summary>
        public Transform GetStartPosition()
        {
            NetworkStartPosition[] positions = Engine.Objects<NetworkStartPosition>().ToArray();
            return positions.Length == 0 ? null : positions[startPositionIndex++ % positions.Length].transform;
        }

        public virtual void OnServerSceneChanged(string sceneName)
        {
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            NetworkClient.ready = true;
            OnServerAddPlayer(conn);
        }

        // The client stops.
        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            NetworkClient.Reset();
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
            Transform start = GetStartPosition();
            GameObject player = start != null
                ? Instantiate(playerPrefab, start.position, start.rotation)
                : Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player);
        }
    }
}
