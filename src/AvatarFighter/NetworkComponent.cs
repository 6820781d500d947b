/*
 * Runs a two-machine system-link match in lockstep, where the host simulates and the client
 * replays. The host steps the game with its local input and the latest client input. It then sends
 * a frame packet carrying the frame number, both inputs, both avatar positions and the previous
 * inputs. The client sends its input every update, queues incoming frame packets and plays back
 * one per update. During playback it checks inputs against the host's and snaps avatar positions
 * to the host's during a fight. Update advances a state machine from finding or creating a session
 * to the connected loop, and client acks make the host skip updates when the client falls behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Menus;
using MyFightEngine;
using MyInput;
namespace AvatarFighter
{
    public class NetworkComponent
    {


        /// <summary>
        /// Written as the first byte of every packet; ProcessPackets reads it back before the type
        /// byte.
        /// </summary>
        const byte Version = 1;
        PacketReader reader = new PacketReader();
        PacketWriter writer = new PacketWriter();
        public static NetworkComponent Instance;
        public IAsyncResult async_;
        public NetworkSession session_;

        /// <summary>
        /// Host frames waiting for playback on the client, oldest first; ProcessPackets appends and
        /// ProcessFramePacket removes index 0.
        /// </summary>
        private List<FramePacket> framePackets = new List<FramePacket>();
        /// <summary>
        /// Applied to each session as SimulatedLatency in milliseconds, with packetLoss as
        /// SimulatedPacketLoss, so 100 and 0.01 mean 100 ms and 1% of packets.
        /// </summary>
        int latency = 100;
        float packetLoss = 0.01f;
        /// <summary>
        /// Number of client updates each host frame covers: every FrameInputs packet is queued this
        /// many times on the client, and the host sets Game1.extraUpdate to it. With 2, one packet
        /// would be replayed on two consecutive client updates.
        /// </summary>
        int updateInterval = 1;

        //control settings
        public bool isFinding_;
        public bool isJoin_;
        public bool isCreate_;

        //other stuff
        private bool timeToDisconnect_;
        private double timeSinceActivity_;  
        /// <summary>
        /// Set by WaitForAck and cleared by an Ack; while true, the host still reads packets but
        /// takes no game steps.
        /// </summary>
        private bool waitForAck;
        GameState gameState;

        /// <summary>
        /// On the client, the number of packets read this update minus one; on the host, the count
        /// from the last Ack, which is how many updates to skip.
        /// </summary>
        int cl_backLog;
        int cl_sinceUpdate;
        /// <summary>
        /// Host updates skipped so far for the current backlog; reset to zero after each game step.
        /// </summary>
        int sv_numSkip;
        
        /// <summary>
        /// gameState is set to Joining before the region runs, so the Joining branch builds the
        /// inputs: the local and client inputs get PlayerIndex.One, and the host input uses the
        /// parameterless constructor.
        /// </summary>
        public NetworkComponent(Game g)
        {
            Instance = this;
            gameState = GameState.Joining;

            #region Setting input
            if (gameState == GameState.BeginHost)
            {
                svInput = new Input(PlayerIndex.Two);
                clInput = new Input();
                localInput = new Input(PlayerIndex.Two);
            }
            else if(gameState == GameState.Joining)
            {
                svInput = new Input();
                clInput = new Input(PlayerIndex.One);
                localInput = new Input(PlayerIndex.One);
            }
            #endregion
        }

        Input svInput;
        Input clInput;
        Input localInput;

        NetworkGamer remoteGamer_;        // Remote gamer over the network
        LocalNetworkGamer localGamer_;    // Local over the network
        
        /// <summary>
        /// Client playback of the oldest queued host frame; the caller checks that the queue is not
        /// empty.
        /// </summary>
        void ProcessFramePacket(GameTime gameTime)
        {
            FramePacket atThen = framePackets[0];
            framePackets.Remove(atThen);

            // Only button states are taken from the packet into the persistent inputs, which
            // GameUpdate then feeds to both players.
            svInput.buttons = atThen.svInput.buttons;
            clInput.buttons = atThen.clInput.buttons;
            
            Input prev_sv = atThen.p_svInput;
            Input prev_cl = atThen.p_clInput;

            Game1.Instance.GameUpdate(gameTime, svInput, clInput);
            // Checks run only when the local frame counter matches the packet's, e.g. host frame
            // 120 against the client's 120th GameUpdate. A mismatch in current or previous inputs
            // throws, and the catch in Update logs it.
            if (atThen.frame == Game1.frame)
            {
                if (Game1.Player.Input.toInt != svInput.toInt ||
                   (Game1.Player2.Input.toInt != clInput.toInt))
                {
                    throw new Exception();
                }
                if (Game1.Player.PrevInput.toInt != prev_sv.toInt ||
                    Game1.Player2.PrevInput.toInt != prev_cl.toInt)
                {
                    throw new Exception();
                }

                // During a fight the host's positions win: any difference overwrites both local
                // avatar positions.
                if (atThen.fighting == true)
                {
                    Vector2 svPos = Game1.Player.myAvatar.Position,
                            clPos = Game1.Player2.myAvatar.Position;
                    if (svPos != atThen.svPos ||
                        clPos != atThen.clPos)
                    {
                        Game1.Player.myAvatar.Position = atThen.svPos;
                        Game1.Player2.myAvatar.Position = atThen.clPos;
                        Game1.Log("position Correction Made");
                    }
                }
            }
        }
        /// <summary>
        /// Dispatches one received packet on its type byte, after reading the version byte.
        /// </summary>
        void ProcessPackets(GameTime gameTime,NetworkGamer sender, LocalNetworkGamer lng, PacketReader reader)
        {
            byte version = reader.ReadByte();
            PacketType type = (PacketType)reader.ReadByte();

            switch (type)
            {
                // The client's count becomes the host's skip count and releases the wait for an
                // ack.
                case PacketType.Ack:
                    {
                        cl_backLog = reader.ReadInt32();
                        waitForAck = false;
                        break;
                    }
                // Replies at once with the current cl_backLog.
                case PacketType.RequestAck:
                    {
                        SendPackets(PacketType.Ack);
                        break;
                    }
                // Overwrites the host's copy of the client input; only the last one read in an
                // update reaches the next step.
                case PacketType.ClientInput:
                    {
                        clInput.Read(reader);
                        
                        break;
                    }
                // Read order must match the FrameInputs case of SendPackets: frame, host input,
                // client input, fight flag, two positions, two previous inputs.
                case PacketType.FrameInputs:
                    {
                        // Logs, once, the seconds from the client's first ClientInput send to its
                        // first frame packet.
                        if (gotFirstPacket == false)
                        {
                            Game1.Log("to rec first packet: " + timeToFirstPacket);
                        }
                        gotFirstPacket = true;
                        int frame = reader.ReadInt32();
                        Input svInput = new Input();

                        Input clInput = new Input();
                        svInput.Read(reader);
                        clInput.Read(reader);
                        bool fighting = reader.ReadBoolean();
                        Vector2 svPos = reader.ReadVector2();
                        Vector2 clPos = reader.ReadVector2();
                        Input prev_svInput = new Input();
                        Input prev_clInput = new Input();
                        prev_svInput.Read(reader);
                        prev_clInput.Read(reader);


                        for (int i = 0; i < updateInterval; i++)
                        {
                            framePackets.Add(new FramePacket()
                            {
                                frame = frame,
                                svInput = svInput,
                                clInput = clInput,
                                fighting = fighting,
                                svPos = svPos,
                                clPos = clPos,
                                p_svInput = prev_svInput,
                                p_clInput = prev_clInput
                            });
                            
                        }
                        break;
                    }                
                
            }
        }

        /// <summary>
        /// One host frame as carried by a FrameInputs packet.
        /// </summary>
        public struct FramePacket
        {
            public int frame;
            public Input svInput;
            public Input clInput;
            public bool fighting;
            public Vector2 svPos;
            public Vector2 clPos;

            public Input p_svInput;
            public Input p_clInput;
        }

        enum GameState
        {
            BeginHost,
            Hosting,
            Joining,
            ConnectedHost,
            ConnectedClient
        }
        enum PacketType
        {
            Ack,
            RequestAck,
            ClientInput,
            FrameInputs
        }
        /// <summary>
        /// Printed entry by entry when Update catches an exception.
        /// </summary>
        public List<FramePacket> log = new List<FramePacket>();
        /// <summary>
        /// Writes version, type and payload, then sends reliably and in order from the first local
        /// gamer to the first remote gamer, so the session must hold at least one of each.
        /// </summary>
        void SendPackets(PacketType type)
        {
           
            LocalNetworkGamer sender = null;
            NetworkGamer receiver = null;

            sender = session_.LocalGamers[0];
            receiver = session_.RemoteGamers[0];

            writer.Write(Version);
            writer.Write((byte)type);

            switch (type)
            {
                case PacketType.Ack:
                    // An Ack carries the client's backlog count.
                    writer.Write(cl_backLog);
                    break;
                case PacketType.FrameInputs:
                    //set svInput here!
                    svInput = localInput;

                    // Sent after the host's GameUpdate, so the frame number already includes this
                    // step.
                    writer.Write(Game1.frame);
                    svInput.Write(writer);
                    clInput.Write(writer);
                    // The fight flag records whether a FightEngine instance exists; outside a
                    // fight the positions are written as zero and the client does not use them.
                    if (FightEngine.Instance != null)
                    {
                        writer.Write(true);
                        writer.Write(Game1.Player.myAvatar.Position);
                        writer.Write(Game1.Player2.myAvatar.Position);
                    }
                    else
                    {
                        writer.Write(false);
                        writer.Write(Vector2.Zero);
                        writer.Write(Vector2.Zero);
                    }
                    // The previous inputs let the client check its own input rotation as well as
                    // the current buttons.
                    Game1.Player.PrevInput.Write(writer);
                    Game1.Player2.PrevInput.Write(writer);

                    break;
                case PacketType.ClientInput:
                    // The first send starts the first-packet timer; Update then adds elapsed
                    // seconds on each call.
                    if (timeToFirstPacket == -1f)
                    {
                        timeToFirstPacket = 0f;
                    }
                    localInput.Write(writer);

                    break;
            }

            sender.SendData(writer, SendDataOptions.Reliable | SendDataOptions.InOrder, receiver);
        }
        /// <summary>
        /// Host only: asks the client for an ack and halts game steps until it arrives; in any
        /// other state it does nothing.
        /// </summary>
        public void WaitForAck()
        {
            if (gameState != GameState.ConnectedHost)
                return;
            SendPackets(PacketType.RequestAck);
            waitForAck = true;
        }
        float timeToFirstPacket = -1f;
        bool gotFirstPacket = false;
        public void Update(GameTime gameTime)
        {
            //game net stuff
            {
                if (timeToFirstPacket > -1f)
                {
                    timeToFirstPacket += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
                try
                {
                #region Update
                switch (gameState)
                {
                    case GameState.ConnectedClient:
                        {
                            // Starts at -1, so reading n packets leaves n-1, and an Ack goes out
                            // only when two or more arrive in one update. For example, 3 packets
                            // give 2, and the host then skips its next 2 updates.
                            cl_backLog = -1;
                            session_.Update();
                            localInput.Update();

                            // Client input is sent every update, before incoming data is read.
                            SendPackets(PacketType.ClientInput);

                            /* Read in data */
                            while (session_.LocalGamers[0].IsDataAvailable)
                            {
                                NetworkGamer sender = null;
                                if (reader.BaseStream != null)
                                {
                                    session_.LocalGamers[0].ReceiveData(reader, out sender);
                                }
                                ProcessPackets(gameTime, sender, session_.LocalGamers[0], reader);
                                cl_backLog += 1;
                            }
                            if (cl_backLog > 0)
                            {
                                SendPackets(PacketType.Ack);
                            }

                            // At most one queued frame is replayed per update, so a backlog drains
                            // one frame at a time.
                            if (framePackets.Count > 0)
                            {
                                ProcessFramePacket(gameTime);
                                cl_sinceUpdate = 0;
                            }
                            break;
                        }
                    case GameState.ConnectedHost:
                        {
                            session_.Update();

                            // With cl_backLog 2, the first two updates only raise sv_numSkip to 1
                            // and then 2. On the third, 2 < 2 fails, cl_backLog resets and the
                            // host steps again. session_.Update still runs on skipped updates.
                            if (sv_numSkip < cl_backLog)
                            {
                                sv_numSkip++;
                                break;
                            }
                            else
                            {
                                cl_backLog = 0;
                            }

                           
                           
                            localInput.Update();

                                /* Read in data */
                            while (session_.LocalGamers[0].IsDataAvailable)
                            {
                                NetworkGamer sender = null;
                                if (reader.BaseStream != null)
                                {
                                    session_.LocalGamers[0].ReceiveData(reader, out sender);
                                }
                                ProcessPackets(gameTime, sender, session_.LocalGamers[0], reader);
                            }

                            // Each step runs the game with the current svInput and clInput and
                            // then sends the resulting frame.
                            if (!waitForAck)
                            {
                                sv_numSkip = 0;
                                Game1.extraUpdate = updateInterval;
                                Game1.Instance.GameUpdate(gameTime, svInput, clInput);

                                SendPackets(PacketType.FrameInputs);
                            }

                            break;
                        }
                    case GameState.Joining:
                        {
                            // A pending search is finished once it completes; with none pending, a
                            // new one may start.
                            if (async_ != null)
                            {
                                if (async_.IsCompleted)
                                {
                                    AvailableNetworkSessionCollection availableSessions = NetworkSession.EndFind(async_);
                                    async_ = null;

                                    // Joins the first session found; after an empty result the
                                    // next update searches again.
                                    if (availableSessions.Count == 0)
                                        break;
                                    // Joins the first session found, gives it the simulated
                                    // latency and loss, switches to client play and turns off
                                    // voice to the remote gamer.
                                    session_ = NetworkSession.Join(availableSessions[0]);
                                        session_.SimulatedLatency = TimeSpan.FromMilliseconds(latency);
                                        session_.SimulatedPacketLoss = packetLoss;

                                    gameState = GameState.ConnectedClient;

                                        session_.LocalGamers[0].EnableSendVoice(session_.RemoteGamers[0], false);
                                }
                            }
                            else
                            {
                                if (session_ == null)
                                {
                                    // A search starts only once a gamer is signed in at
                                    // PlayerIndex.One; until then this state idles.
                                    if (Gamer.SignedInGamers[PlayerIndex.One] != null)
                                    {

                                            SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];

                                        async_ = NetworkSession.BeginFind
                                            (NetworkSessionType.SystemLink, new SignedInGamer[] { gamer }
                                            , null
                                            , null, null
                                        );
                                    }
                                }
                            }
                            break;
                        }
                    case GameState.Hosting:
                        {
                            // Waits for a remote gamer to join, then logs the round trip time and
                            // switches to host play with voice off.
                            if (session_.RemoteGamers.Count > 0)
                            {
                               
                                    Game1.Log("roundTrip " + session_.RemoteGamers[0].RoundtripTime);
                                gameState = GameState.ConnectedHost;
                                    session_.LocalGamers[0].EnableSendVoice(session_.RemoteGamers[0], false);
                            }                       
                            session_.Update();                      
                            break;
                        }
                    case GameState.BeginHost:
                        {

                            if (async_ != null)
                            {
                                if (async_.IsCompleted)
                                {
                                    // The created session gets the same simulated latency and loss
                                    // as a joined one.
                                    session_ = NetworkSession.EndCreate(async_);
                                        session_.SimulatedLatency = TimeSpan.FromMilliseconds(latency);
                                        session_.SimulatedPacketLoss = packetLoss;
                                        gameState = GameState.Hosting;
                                    async_ = null;        
                                }
                            }
                            else
                            {
                                if (session_ == null)
                                {
                                    if (Gamer.SignedInGamers[PlayerIndex.One] != null)
                                    {
                                        // A system link session with at most 1 local gamer, 2
                                        // gamers in total and no private slots.
                                        async_ = NetworkSession.BeginCreate
                                        (NetworkSessionType.SystemLink, 1, 2,
                                        0, null, null, null
                                        );
                                    }
                                }
                            }
                            break;
                        }
                }


                #endregion
                }
                catch (Exception e)
                {
                    // Every error in the network update is logged and swallowed here, so a desync
                    // only shows up in the log.
                    Game1.Log(e.ToString());
                    for (int i = 0; i < log.Count; i++)
                        Game1.Log(i + " :" + log[i]);
                }
            }
        }
    }
}
