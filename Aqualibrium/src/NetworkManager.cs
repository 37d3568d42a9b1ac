/*
 * Keeps the game in an online session and relays high-score data through it. Update is a per-frame
 * state machine: it waits for a signed-in gamer allowed online sessions, searches for a
 * PlayerMatch session, joins the first one found or creates one, and then each in-session frame
 * sends up to four queued packets, reads all waiting data and hands each packet to
 * game.highscoreManager. Outgoing data enters through the Send methods, which fill a packet object
 * and append it to the queue. PacketSerializer turns each packet class into fields written after
 * an Int32 type tag. When the session ends it is disposed and the machine pauses 300 Updates
 * before starting over.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Aqualibrium
{
    public class NetworkManager
    {
        GameMain game;

        /// <summary>
        /// Cap on queued packets sent per Update; the rest wait for later frames, still in order.
        /// </summary>
        const int PacketsPerFrame = 4;

        /// <summary>
        /// Holds the pending asynchronous find, join or create; only the matching Waiting state
        /// polls it, and it is cleared once a session is available.
        /// </summary>
        IAsyncResult result;

        NetworkSession session;
        PacketReader packetReader;
        PacketWriter packetWriter;
        PacketSerializer packetChecksumSerializer;
        PacketSerializer packetRequestSerializer;
        PacketSerializer packetRecordSerializer;
        NetworkSessionType sessionType;
        /// <summary>
        /// Passed to BeginCreate as the session's maximum gamer count.
        /// </summary>
        const int MaxNumPlayers = 31;

        /// <summary>
        /// FIFO queue filled by SendPacket and drained in the InSession state; anything queued
        /// before a session exists waits until one does.
        /// </summary>
        List<NetworkPacket> packets;

        /// <summary>
        /// Written as an Int32 ahead of each packet; the receiver casts the first Int32 back to
        /// this enum to choose a serializer, so both ends need the same member order.
        /// </summary>
        enum NetworkPacketType
        {
            Checksum,
            Request,
            Record
        }

        class NetworkPacket
        {
            /// <summary>
            /// Left out of the wire data; it only names the recipient, with null meaning everyone
            /// in the session.
            /// </summary>
            [PacketIgnore]
            public NetworkGamer gamer;
        }

        class NetworkPacketChecksum : NetworkPacket
        {
            public string developer;
            public string name;
            public int difficulty;
            public int level;
            public int scoreChecksum;
            public int timeChecksum;
        }

        class NetworkPacketRequest : NetworkPacket
        {
            public string developer;
            public string name;
            public int difficulty;
            public int level;
            public int type;
        }

        class NetworkPacketRecord : NetworkPacket
        {
            public string developer;
            public string name;
            public int difficulty;
            public int level;
            public string playerName;
            public int score;
            public Int64 dateTime;
            public double time;
        }

        public enum RequestType
        {
            Scores,
            Times
        }

        public NetworkManager(GameMain game)
        {
            this.game = game;
            
            oldNetworkState = NetworkState.None;
            networkState = NetworkState.None;
            result = null;

            packetReader = new PacketReader();
            packetWriter = new PacketWriter();

            packetChecksumSerializer = new PacketSerializer(typeof (NetworkPacketChecksum));
            packetRequestSerializer = new PacketSerializer(typeof(NetworkPacketRequest));
            packetRecordSerializer = new PacketSerializer(typeof(NetworkPacketRecord));

            packets = new List<NetworkPacket>();

            ticksToReset = 0;

            sessionType = NetworkSessionType.PlayerMatch;
        }

        /// <summary>
        /// Returns at most one gamer: the first signed-in gamer whose privileges allow online
        /// sessions, because of the break. Its Count serves both as the readiness test and as the
        /// local gamer count for find and create.
        /// </summary>
        List<SignedInGamer> GetLocalGamersList()
        {
            List<SignedInGamer> localGamers = new List<SignedInGamer>();

            foreach (SignedInGamer local in SignedInGamer.SignedInGamers)
            {
                if (local.Privileges.AllowOnlineSessions)
                {
                    localGamers.Add(local);
                    break;
                }
            }

            return localGamers;
        }

        enum NetworkState
        {
            None,
            WaitingForOnlinePlayer,
            FindSession,
            WaitingForFindSession,
            WaitingForJoinSession,
            CreateSession,
            WaitingForCreateSession,
            SessionAvailable,
            InSession,
            Reset
        }

        NetworkState oldNetworkState;
        NetworkState networkState;

        int ticksToReset;
        
        public void Update()
        {
            // Logs each state transition once, on the first Update in the new state.
            if (networkState != oldNetworkState)
            {
                Console.WriteLine("NetworkManager: " + networkState);
                oldNetworkState = networkState;
            }

            switch (networkState)
            {
                case NetworkState.None:
                    networkState = NetworkState.WaitingForOnlinePlayer;
                    break;

                case NetworkState.WaitingForOnlinePlayer:
                    if (GetLocalGamersList().Count > 0)
                        networkState = NetworkState.FindSession;
                    break;

                case NetworkState.FindSession:
                    result = NetworkSession.BeginFind(sessionType, GetLocalGamersList().Count, null, null, null);
                    networkState = NetworkState.WaitingForFindSession;
                    break;

                case NetworkState.WaitingForFindSession:
                    if (result.IsCompleted)
                    {
                        // Only the first session found is joined; an empty result leads to
                        // creating a new session instead.
                        AvailableNetworkSessionCollection sessions = NetworkSession.EndFind(result);
                        if (sessions.Count > 0)
                        {
                            result = NetworkSession.BeginJoin(sessions[0], null, null);
                            networkState = NetworkState.WaitingForJoinSession;
                        }
                        else
                        {
                            networkState = NetworkState.CreateSession;
                        }
                    }
                    break;

                case NetworkState.WaitingForJoinSession:
                    if (result.IsCompleted)
                    {
                        session = NetworkSession.EndJoin(result);
                        networkState = NetworkState.SessionAvailable;
                    }
                    break;

                case NetworkState.CreateSession:
                    result = NetworkSession.BeginCreate(sessionType, GetLocalGamersList().Count, MaxNumPlayers, null, null);
                    networkState = NetworkState.WaitingForCreateSession;
                    break;

                case NetworkState.WaitingForCreateSession:
                    if (result.IsCompleted)
                    {
                        session = NetworkSession.EndCreate(result);
                        networkState = NetworkState.SessionAvailable;
                    }
                    break;

                // Handlers are attached once per session obtained: GamerJoined sends the local
                // checksums to each newcomer and SessionEnded starts the reset.
                case NetworkState.SessionAvailable:
                    result = null;
                    session.GamerJoined += session_GamerJoined;
                    session.SessionEnded += session_SessionEnded;
                    networkState = NetworkState.InSession;
                    break;

                case NetworkState.InSession:
                    // Taking from the front keeps packets in queued order while sending no more
                    // than PacketsPerFrame of them.
                    for (int i = 0; i < PacketsPerFrame && packets.Count > 0; i++)
                    {
                        SendNetworkPacket(packets[0]);
                        packets.RemoveAt(0);
                    }

                    foreach (LocalNetworkGamer localGamer in session.LocalGamers)
                    {
                        // Drains every pending packet for each local gamer before the session is
                        // pumped.
                        while (localGamer.IsDataAvailable)
                        {
                            NetworkGamer sender;
                            localGamer.ReceiveData(packetReader, out sender);
                            // Each packet is an Int32 tag followed by that type's serialized
                            // members; a tag outside the three known values matches no case and is
                            // not handled.
                            switch ((NetworkPacketType)packetReader.ReadInt32())
                            {
                                case NetworkPacketType.Checksum:
                                    ReceivePacket((NetworkPacketChecksum)packetChecksumSerializer.Deserialize(packetReader), sender);
                                    break;
                                case NetworkPacketType.Request:
                                    ReceivePacket((NetworkPacketRequest)packetRequestSerializer.Deserialize(packetReader), sender);
                                    break;
                                case NetworkPacketType.Record:
                                    ReceivePacket((NetworkPacketRecord)packetRecordSerializer.Deserialize(packetReader), sender);
                                    break;
                            }
                        }
                    }

                    // Pumps the session after this frame's sends and receives.
                    session.Update();
                    break;

                case NetworkState.Reset:
                    // ResetNetwork sets the counter to 300, so about 300 Updates pass before None
                    // starts the search again.
                    if (--ticksToReset <= 0)
                        networkState = NetworkState.None;
                    break;
            }
        }

        /// <summary>
        /// Empty strings from the wire become null again, undoing the null-to-empty conversion done
        /// in the Send methods.
        /// </summary>
        void ReceivePacket(NetworkPacketChecksum checksum, NetworkGamer gamer)
        {
            game.highscoreManager.NetworkReceiveChecksum(
                gamer,
                checksum.developer != "" ? checksum.developer : null,
                checksum.name != "" ? checksum.name : null,
                (GameMain.Difficulty)checksum.difficulty,
                checksum.level,
                checksum.scoreChecksum,
                checksum.timeChecksum
            );
        }

        void ReceivePacket(NetworkPacketRequest request, NetworkGamer gamer)
        {
            game.highscoreManager.NetworkReceiveRequest(
                gamer,
                request.developer != "" ? request.developer : null, 
                request.name != "" ? request.name : null, 
                (GameMain.Difficulty)request.difficulty, 
                request.level,
                (RequestType)request.type
            );
        }

        /// <summary>
        /// The date travels as DateTime.Ticks and is rebuilt here from that count, so its Kind is
        /// not carried; the null fourth argument is passed as given.
        /// </summary>
        void ReceivePacket(NetworkPacketRecord record, NetworkGamer gamer)
        {
            game.highscoreManager.NetworkAddScore(
                record.developer != "" ? record.developer : null, 
                record.name != "" ? record.name : null, 
                (GameMain.Difficulty)record.difficulty, 
                null,
                record.playerName,
                record.level,
                record.score,
                new System.DateTime(record.dateTime),
                record.time
            );
        }

        /// <summary>
        /// The tag is written before the members, matching the read order in Update; an object of
        /// any other type writes nothing before the send loop.
        /// </summary>
        void SendNetworkPacket(NetworkPacket packet)
        {
            if (packet.GetType() == typeof(NetworkPacketChecksum))
            {
                packetWriter.Write((int)NetworkPacketType.Checksum);
                packetChecksumSerializer.Serialize(packetWriter, packet);

            }
            else if (packet.GetType() == typeof(NetworkPacketRequest))
            {
                packetWriter.Write((int)NetworkPacketType.Request);
                packetRequestSerializer.Serialize(packetWriter, packet);
            }
            else if (packet.GetType() == typeof(NetworkPacketRecord))
            {
                packetWriter.Write((int)NetworkPacketType.Record);
                packetRecordSerializer.Serialize(packetWriter, packet);
            }

            foreach (var localGamer in session.LocalGamers)
            {
                // A packet with a target gamer goes only to that gamer, otherwise it is broadcast
                // to the session; both use Reliable delivery.
                if (packet.gamer != null)
                    localGamer.SendData(packetWriter, SendDataOptions.Reliable, packet.gamer);
                else
                    localGamer.SendData(packetWriter, SendDataOptions.Reliable);
            }
        }

        /// <summary>
        /// Only queues; the actual send happens in the InSession state of Update.
        /// </summary>
        void SendPacket(NetworkPacket packet, NetworkGamer gamer)
        {
            packet.gamer = gamer;
            packets.Add(packet);
        }

        public void SendChecksum(NetworkGamer gamer, string developer, string name, GameMain.Difficulty difficulty, int level, int scoreChecksum, int timeChecksum)
        {
            NetworkPacketChecksum packet = new NetworkPacketChecksum();
            // Null names become empty strings before queuing, and the receiver maps empty back to
            // null, so null and "" arrive the same.
            if (developer == null) developer = "";
            if (name == null) name = "";
            packet.developer = developer;
            packet.name = name;
            packet.difficulty = (int)difficulty;
            packet.level = level;
            packet.scoreChecksum = scoreChecksum;
            packet.timeChecksum = timeChecksum;

            SendPacket(packet, gamer);
        }

        public void SendRequest(NetworkGamer gamer, string developer, string name, GameMain.Difficulty difficulty, int level, RequestType type)
        {
            NetworkPacketRequest packet = new NetworkPacketRequest();
            if (developer == null) developer = "";
            if (name == null) name = "";
            packet.developer = developer;
            packet.name = name;
            packet.difficulty = (int)difficulty;
            packet.level = level;
            packet.type = (int)type;

            SendPacket(packet, gamer);
        }

        public void SendRecord(NetworkGamer gamer, string developer, string name, GameMain.Difficulty difficulty, int level, string playerName, int score, System.DateTime dateTime, double time)
        {
            NetworkPacketRecord packet = new NetworkPacketRecord();
            if (developer == null) developer = "";
            if (name == null) name = "";
            packet.developer = developer;
            packet.name = name;
            packet.difficulty = (int)difficulty;
            packet.level = level;
            packet.playerName = playerName;
            packet.score = score;
            // Sent as the Int64 tick count, which ReceivePacket turns back into a DateTime.
            packet.dateTime = dateTime.Ticks;
            packet.time = time;

            SendPacket(packet, gamer);
        }

        private void session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Gives each gamer who joins the checksums the high-score manager sends.
            game.highscoreManager.NetworkSendChecksums(e.Gamer);
        }

        private void session_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            ResetNetwork();
        }

        /// <summary>
        /// Disposes and drops the session, then enters Reset with a 300-Update countdown; Update's
        /// Reset state later returns to None to search again.
        /// </summary>
        private void ResetNetwork()
        {
            session.Dispose();
            session = null;

            networkState = NetworkState.Reset;
            ticksToReset = 300;
        }

    }

    /// <summary>
    /// Marks members that PacketSerializer leaves out of both Serialize and Deserialize.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PacketIgnoreAttribute : Attribute { }


    /// <summary>
    /// Reads and writes the instance fields and properties of one packet type through PacketWriter
    /// and PacketReader by reflection. Both directions walk the same cached arrays, fields first
    /// and then properties, so the wire layout matches as long as both ends use the same type.
    /// </summary>
    public class PacketSerializer
    {
        /// <summary>
        /// The only member types accepted; each needs a PacketWriter.Write overload and a
        /// PacketReader Read method found by name below.
        /// </summary>
        private static readonly List<Type> validTypes = new List<Type>()
        {
            typeof(Matrix),
            typeof(Quaternion),
            typeof(Vector2),
            typeof(Vector3),
            typeof(Vector4),
            typeof(Boolean),
            typeof(Byte),
            typeof(Char),
            typeof(Decimal),
            typeof(Double),
            typeof(Int16),
            typeof(Int32),
            typeof(Int64),
            typeof(SByte),
            typeof(Single),
            typeof(String),
            typeof(UInt16),
            typeof(UInt32),
            typeof(UInt64),
            typeof(DateTime)
        };

        private static readonly Dictionary<Type, System.Reflection.MethodInfo> writerMethods = new Dictionary<Type, System.Reflection.MethodInfo>();
        private static readonly Dictionary<Type, System.Reflection.MethodInfo> readerMethods = new Dictionary<Type, System.Reflection.MethodInfo>();

        static PacketSerializer()
        {
            foreach (Type type in validTypes)
            {
                System.Reflection.MethodInfo writeMethodInfo = typeof(PacketWriter).GetMethod("Write", new Type[] { type });
                writerMethods.Add(type, writeMethodInfo);

                // The Read method name comes from the short type name: System.Int32 gives "Int32",
                // so ReadInt32; Microsoft.Xna.Framework.Vector3 gives ReadVector3.
                string methodName = "Read" + type.ToString().Substring(type.ToString().LastIndexOf(".") + 1);
                System.Reflection.MethodInfo readMethodInfo = typeof(PacketReader).GetMethod(methodName);
                readerMethods.Add(type, readMethodInfo);
            }
        }

        private readonly System.Reflection.FieldInfo[] typeFields;
        private readonly System.Reflection.PropertyInfo[] typeProperties;
        private readonly Type type;

        public PacketSerializer(Type type)
        {
            this.type = type;

            // Public and non-public instance members are taken, which includes the inherited
            // public gamer field that PacketIgnore then removes.
            List<System.Reflection.FieldInfo> fields = new List<System.Reflection.FieldInfo>(type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public));
            List<System.Reflection.PropertyInfo> properties = new List<System.Reflection.PropertyInfo>(type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public));

            // Walking backwards lets RemoveAt drop an entry without shifting ones not yet visited;
            // any remaining member of an unlisted type throws here, at construction, not at send
            // time.
            for (int i = fields.Count - 1; i >= 0; i--)
            {
                System.Reflection.FieldInfo fieldInfo = fields[i];
                object[] attributes = fieldInfo.GetCustomAttributes(typeof(PacketIgnoreAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    fields.RemoveAt(i);
                }
                else if (!validTypes.Contains(fieldInfo.FieldType))
                    throw new Exception(String.Format("Cannot serialize type {0} because the field {1} is not supported.", type, fieldInfo));
            }

            for (int i = properties.Count - 1; i >= 0; i--)
            {
                System.Reflection.PropertyInfo propertyInfo = properties[i];
                object[] attributes = propertyInfo.GetCustomAttributes(typeof(PacketIgnoreAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    properties.RemoveAt(i);
                }
                else if (!validTypes.Contains(propertyInfo.PropertyType))
                    throw new Exception(String.Format("Cannot serialize type {0} because the property {1} is not supported.", type, propertyInfo));
            }

            typeFields = fields.ToArray();
            typeProperties = properties.ToArray();
        }

        public void Serialize(PacketWriter writer, object packet)
        {
            // Requires an exact type match, so an instance of a subclass is rejected.
            if (!packet.GetType().Equals(type))
                throw new Exception(String.Format("Cannot serialize packet of type {0} using a serializer for type {1}", packet.GetType(), type));

            foreach (System.Reflection.FieldInfo fieldInfo in typeFields)
            {
                writerMethods[fieldInfo.FieldType].Invoke(writer, new object[] { fieldInfo.GetValue(packet) });
            }

            foreach (System.Reflection.PropertyInfo propertyInfo in typeProperties)
            {
                writerMethods[propertyInfo.PropertyType].Invoke(writer, new object[] { propertyInfo.GetValue(packet, null) });
            }
        }

        public object Deserialize(PacketReader reader)
        {
            // Builds a fresh instance and fills it in the cached member order, so the reader must
            // hold exactly what Serialize wrote for this type.
            object packet = Activator.CreateInstance(type);

            foreach (System.Reflection.FieldInfo fieldInfo in typeFields)
            {
                fieldInfo.SetValue(packet, readerMethods[fieldInfo.FieldType].Invoke(reader, null));
            }

            foreach (System.Reflection.PropertyInfo propertyInfo in typeProperties)
            {
                propertyInfo.SetValue(packet, readerMethods[propertyInfo.PropertyType].Invoke(reader, null), null);
            }

            return packet;
        }
    }
}
