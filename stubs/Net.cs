// Stands in for Microsoft.Xna.Framework.Net (System Link networking), which MonoGame does not have.
// Packets really write and read their values; a session is one on this machine alone, with no
// other machine on the link: a find finds no session, and a created session holds one local gamer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Writes a packet's values, in order, into a growing buffer.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        /// <summary>
        /// Takes the bytes written so far and empties the writer, as sending does.
        /// </summary>
        internal byte[] Take()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            Flush();
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    /// <summary>
    /// Reads the values of a received packet in the order they were written.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            return new Vector2(x, ReadSingle());
        }

        internal void Load(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = Reliable | InOrder
    }

    public class NetworkSessionProperties
    {
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        /// <summary>
        /// The time a packet takes there and back; zero for a gamer on this machine.
        /// </summary>
        public TimeSpan RoundtripTime { get; internal set; }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        struct Packet
        {
            public byte[] Data;
            public NetworkGamer Sender;
        }

        readonly Queue<Packet> inbox = new Queue<Packet>();

        internal LocalNetworkGamer(string gamertag)
            : base(gamertag)
        {
        }

        public bool IsDataAvailable
        {
            get { return inbox.Count > 0; }
        }

        /// <summary>
        /// Delivers the written packet to the recipient when it is a gamer on this machine; a
        /// packet to anyone else has nowhere to go on an empty link.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = data.Take();
            LocalNetworkGamer local = recipient as LocalNetworkGamer;
            if (local != null)
                local.inbox.Enqueue(new Packet { Data = bytes, Sender = this });
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Packet packet = inbox.Dequeue();
            data.Load(packet.Data);
            sender = packet.Sender;
            return packet.Data.Length;
        }

        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }
    }

    public class AvailableNetworkSession
    {
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
            : base(list)
        {
        }
    }

    public class NetworkSession
    {
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();

        NetworkSession()
        {
            SignedInGamer signedIn = Gamer.SignedInGamers[PlayerIndex.One];
            localGamers.Add(new LocalNetworkGamer(signedIn != null ? signedIn.Gamertag : "Player 1"));
            LocalGamers = new ReadOnlyCollection<LocalNetworkGamer>(localGamers);
            RemoteGamers = new ReadOnlyCollection<NetworkGamer>(remoteGamers);
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public ReadOnlyCollection<NetworkGamer> RemoteGamers { get; private set; }
        public TimeSpan SimulatedLatency { get; set; }
        public float SimulatedPacketLoss { get; set; }

        /// <summary>
        /// Searches the link; no other machine answers, so the result is always empty.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            CompletedResult result = new CompletedResult(asyncState);
            result.Data = new AvailableNetworkSessionCollection(new List<AvailableNetworkSession>());
            if (callback != null)
                callback(result);
            return result;
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((CompletedResult)result).Data;
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            if (availableSession == null)
                throw new ArgumentNullException("availableSession");
            return new NetworkSession();
        }

        /// <summary>
        /// Creates a session on this machine holding one local gamer.
        /// </summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            CompletedResult result = new CompletedResult(asyncState);
            result.Data = new NetworkSession();
            if (callback != null)
                callback(result);
            return result;
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)((CompletedResult)result).Data;
        }

        /// <summary>
        /// Nothing arrives from the link, so there is nothing to pump.
        /// </summary>
        public void Update()
        {
        }
    }
}
