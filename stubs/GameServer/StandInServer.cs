// Stand-in for the game server. It is not the game's server: it listens on this machine's loopback
// address, takes each remote call, hands it to the connection that registered a servlet of the
// same service type (as a server relays to a client), and answers the caller with what that
// servlet wrote. A oneway call gets no answer; a call to a service with no servlet gets none.
//
// Frames: an int32 length, then a kind byte.
//   1 register: byte serviceType
//   2 call:     int32 callId, byte serviceType, uint16 methodId, bool oneway, then the arguments
//   3 reply:    int32 callId, then the reply
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    public sealed class StandInServer : IDisposable
    {
        public const byte Register = 1, Call = 2, Reply = 3;

        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Dictionary<byte, Connection> servlets = new Dictionary<byte, Connection>();
        readonly Dictionary<int, KeyValuePair<Connection, int>> waiting = new Dictionary<int, KeyValuePair<Connection, int>>();
        int nextCallId;

        /// <summary>host:port of this server, on loopback.</summary>
        public string Address { get; private set; }

        public StandInServer()
        {
            listener.Start();
            Address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    var connection = new Connection(listener.AcceptTcpClient());
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        void Serve(Connection connection)
        {
            try
            {
                while (true)
                {
                    var reader = new BinaryReader(new MemoryStream(connection.Read()));
                    lock (servlets)
                        Handle(connection, reader);
                }
            }
            catch (Exception)
            {
                connection.Close();
            }
        }

        void Handle(Connection from, BinaryReader reader)
        {
            byte kind = reader.ReadByte();
            if (kind == Register)
            {
                servlets[reader.ReadByte()] = from;
            }
            else if (kind == Call)
            {
                int callId = reader.ReadInt32();
                byte serviceType = reader.ReadByte();
                ushort methodId = reader.ReadUInt16();
                bool oneway = reader.ReadBoolean();
                byte[] args = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
                Connection servlet;
                if (!servlets.TryGetValue(serviceType, out servlet))
                    return;
                int relayed = ++nextCallId;
                if (!oneway)
                    waiting[relayed] = new KeyValuePair<Connection, int>(from, callId);
                servlet.Send(w => { w.Write(Call); w.Write(relayed); w.Write(serviceType); w.Write(methodId); w.Write(oneway); w.Write(args); });
            }
            else if (kind == Reply)
            {
                int relayed = reader.ReadInt32();
                byte[] reply = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
                KeyValuePair<Connection, int> caller;
                if (waiting.TryGetValue(relayed, out caller))
                {
                    waiting.Remove(relayed);
                    caller.Key.Send(w => { w.Write(Reply); w.Write(caller.Value); w.Write(reply); });
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        sealed class Connection
        {
            readonly TcpClient client;
            readonly BinaryReader reader;
            readonly BinaryWriter writer;

            public Connection(TcpClient client)
            {
                this.client = client;
                reader = new BinaryReader(client.GetStream());
                writer = new BinaryWriter(client.GetStream());
            }

            public byte[] Read()
            {
                return reader.ReadBytes(reader.ReadInt32());
            }

            public void Send(Action<BinaryWriter> write)
            {
                var body = new MemoryStream();
                write(new BinaryWriter(body));
                lock (writer)
                {
                    writer.Write((int)body.Length);
                    writer.Write(body.ToArray());
                    writer.Flush();
                }
            }

            public void Close()
            {
                client.Close();
            }
        }
    }
}
