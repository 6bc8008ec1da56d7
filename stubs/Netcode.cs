// A plain stand-in for Unity's Netcode for GameObjects package (Unity.Netcode and its transport
// Unity.Netcode.Transports.UTP) so these scripts run here. One process is one peer: a ServerRpc is
// a plain call, as there is no second peer; BufferSerializer writes to and reads from a real byte
// buffer.
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Networking.Transport.Relay;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new();
        public NetworkSceneManager SceneManager { get; } = new();

        private void Awake()
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        // The host is a client of its own, with id 0.
        public bool StartHost()
        {
            IsHost = IsClient = true;
            ConnectedClients[0] = new NetworkClient();
            return true;
        }

        public bool StartClient()
        {
            if (IsClient)
            {
                Debug.Log("A client cannot start while this peer already runs");
                return false;
            }
            IsClient = true;
            return true;
        }
    }

    public class NetworkClient { }

    public class NetworkSceneManager
    {
        public void LoadScene(string sceneName, LoadSceneMode loadSceneMode) => UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
    }

    public class NetworkBehaviour : MonoBehaviour { }

    public class NetworkVariable<T>
    {
        public T Value;
        public NetworkVariable(T value = default) { Value = value; }
    }

    public class NetworkList<T> : List<T> { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
        void SerializeValue<V>(ref V value);
    }

    public struct BufferSerializer<T> where T : IReaderWriter
    {
        private readonly T implementation;
        public BufferSerializer(T implementation) { this.implementation = implementation; }
        public void SerializeValue<V>(ref V value) => implementation.SerializeValue(ref value);
    }

    /// <summary>
    /// A byte buffer: values are appended while writing, then read back in the same order once
    /// IsReader is set.
    /// </summary>
    public class ByteBuffer : IReaderWriter
    {
        private readonly MemoryStream stream = new();
        private bool reading;

        public bool IsReader
        {
            get => reading;
            set { reading = value; stream.Position = 0; }
        }

        public void SerializeValue<V>(ref V value)
        {
            if (!reading)
            {
                BinaryWriter writer = new(stream);
                if (value is int || value is Enum)
                {
                    writer.Write(Convert.ToInt32(value));
                }
                else
                {
                    writer.Write(value.ToString());
                }
            }
            else
            {
                BinaryReader reader = new(stream);
                value = typeof(V).IsEnum ? (V)Enum.ToObject(typeof(V), reader.ReadInt32())
                    : typeof(V) == typeof(int) ? (V)(object)reader.ReadInt32()
                    : (V)Activator.CreateInstance(typeof(V), reader.ReadString());
            }
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        private RelayServerData relayServerData;
        public void SetRelayServerData(RelayServerData serverData) => relayServerData = serverData;
    }
}
