/*
 * Carries remote calls in both directions over one TCP connection. Each frame is a 32-bit length
 * followed by a body whose first byte says Register, Call or Reply. A background thread only reads
 * frames into a queue, and Update decodes them on the thread that calls it. Outgoing calls go from
 * an ObjectProxy to System.OutGoing, which keeps two-way calls by call id until Update passes
 * their reply to AsyncCall.OnReply or their deadline passes. Incoming calls go to the
 * ObjectServlet that CreateStub registered for their service type, and its output returns as a
 * Reply frame with the same call id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace hcore
{
    public delegate void Callback();

    /// <summary>
    /// The core system: started by MainLogic.InitApp, updated every frame, stopped with the app. It
    /// holds the connection to the game server at serverAddress (host:port, a setting; none set
    /// means no connection) and the calls awaiting a reply.
    /// </summary>
    public class System
    {
        /// <summary>
        /// These are the first body byte of a frame. A Call body then holds the call id, the
        /// service type byte, the ushort method id, the oneway flag and the argument bytes. A Reply
        /// body holds the call id and the reply bytes, and a Register body holds only the service
        /// type.
        /// </summary>
        private const byte Register = 1, Call = 2, Reply = 3;

        private static System _instance = new System();
        public static System Instance { get { return _instance; } }

        /// <summary>
        /// Only Init reads this. A null or empty value leaves the system with no connection.
        /// Otherwise the text before the first colon is the host and the next part is parsed as the
        /// port.
        /// </summary>
        public static string serverAddress;

        private TcpClient _client;
        private BinaryWriter _writer;
        /// <summary>
        /// This queue is the only state the reader thread touches: it enqueues whole frame bodies
        /// and Update dequeues them.
        /// </summary>
        private ConcurrentQueue<byte[]> _received = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Holds two-way calls awaiting a reply, by call id. An entry leaves on its reply, on its
        /// timeout or on Stop.
        /// </summary>
        private Dictionary<int, AsyncCall> _waiting = new Dictionary<int, AsyncCall>();
        private Dictionary<byte, ObjectServlet> _servlets = new Dictionary<byte, ObjectServlet>();
        /// <summary>
        /// It is pre-incremented in OutGoing, so the first call id is 1.
        /// </summary>
        private int _nextCallId;

        public bool Connected
        {
            get { return _client != null && _client.Connected; }
        }

        public void Init(string name)
        {
            // Calling Init again while connected keeps the existing connection.
            if (string.IsNullOrEmpty(serverAddress) || Connected)
            {
                return;
            }
            string[] parts = serverAddress.Split(':');
            try
            {
                // The TcpClient constructor connects synchronously, so Init blocks until the
                // server answers or the attempt fails.
                _client = new TcpClient(parts[0], int.Parse(parts[1]));
            }
            catch (SocketException e)
            {
                LogSystem<FrameworkLog>.Error("{0} cannot reach the game server {1}: {2}", name, serverAddress, e.Message);
                _client = null;
                // After a failed connect, Connected stays false, so OutGoing reports each call
                // through its error callback instead of sending it.
                return;
            }
            _writer = new BinaryWriter(_client.GetStream());
            var reader = new BinaryReader(_client.GetStream());
            // The reader loop ends at its first exception, for example end of stream or the socket
            // closed by Stop. As a background thread it does not keep the process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Each frame is read as an Int32 length and then that many body bytes, so
                        // Update only ever sees whole frames.
                        _received.Enqueue(reader.ReadBytes(reader.ReadInt32()));
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs the calls that came in on their servlets, delivers replies and times calls out.
        /// </summary>
        public void Update()
        {
            byte[] frame;
            while (_received.TryDequeue(out frame))
            {
                var reader = new BinaryReader(new MemoryStream(frame));
                byte kind = reader.ReadByte();
                int callId = reader.ReadInt32();
                if (kind == Call)
                {
                    Serve(callId, reader);
                    continue;
                }
                AsyncCall call;
                // A reply whose id is no longer waiting, because it timed out or Stop cleared it,
                // is dropped.
                if (kind == Reply && _waiting.TryGetValue(callId, out call))
                {
                    _waiting.Remove(callId);
                    call.OnReply(Rest(reader));
                }
            }
            long now = TimeUtility.currentTimeMillis;
            // The entries are copied first because removing from a Dictionary while enumerating it
            // throws. A deadline of 0 means no timeout. With now at 13000 and a deadline of 13000,
            // the call times out.
            foreach (var pair in new List<KeyValuePair<int, AsyncCall>>(_waiting))
            {
                if (pair.Value.deadline > 0 && now >= pair.Value.deadline)
                {
                    _waiting.Remove(pair.Key);
                    pair.Value.OnTimeout();
                }
            }
        }

        private void Serve(int callId, BinaryReader reader)
        {
            byte serviceType = reader.ReadByte();
            ushort methodId = reader.ReadUInt16();
            bool oneway = reader.ReadBoolean();
            ObjectServlet servlet;
            // Calls for an unregistered service type, or for a servlet with no process, are
            // dropped with no Reply, so the caller waits until its own timeout.
            if (!_servlets.TryGetValue(serviceType, out servlet) || servlet.process == null)
            {
                return;
            }
            byte[] args = Rest(reader);
            // The arguments are copied into a NetBuffer whose length equals their size, so
            // NetInStream stops at their end. The reply buffer starts at 16 bytes and NetOutStream
            // doubles it as needed.
            var ins = new NetBuffer(args.Length);
            Array.Copy(args, ins.buffer, args.Length);
            ins.length = args.Length;
            var reply = new NetBuffer(16);
            servlet.process(new NetInStream(ins), new NetOutStream(reply), methodId, serviceType);
            // OutGoing never keeps oneway calls in _waiting, so no Reply is sent for them.
            if (!oneway)
            {
                Send(w => { w.Write(Reply); w.Write(callId); w.Write(reply.buffer, 0, reply.length); });
            }
        }

        private static byte[] Rest(BinaryReader reader)
        {
            // Returns everything after the current position in the frame, which is the argument or
            // reply payload.
            return reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }

        public void Stop()
        {
            // Waiting calls are dropped without their error callbacks running.
            _waiting.Clear();
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        private void Send(Action<BinaryWriter> write)
        {
            // The body is built separately first so that its length can be written ahead of it.
            var body = new MemoryStream();
            write(new BinaryWriter(body));
            _writer.Write((int)body.Length);
            _writer.Write(body.ToArray());
            _writer.Flush();
        }

        /// <summary>
        /// A proxy of a service type, bound to the connection.
        /// </summary>
        public ObjectProxy CreateProxy(int serviceType, string interfaceName)
        {
            // Only the low byte of serviceType is kept, so 256 and 0 name the same service.
            return new ObjectProxy((byte)serviceType, interfaceName);
        }

        /// <summary>
        /// A servlet of a service type, registered with the game server over the connection.
        /// </summary>
        public ObjectServlet CreateStub(int serviceType, string interfaceName)
        {
            var servlet = new ObjectServlet((byte)serviceType, interfaceName);
            // This replaces any servlet already registered for the same type byte. It then tells
            // the server with a Register frame, which needs a connection because Send writes to
            // the socket.
            _servlets[(byte)serviceType] = servlet;
            Send(w => { w.Write(Register); w.Write((byte)serviceType); });
            return servlet;
        }

        internal void OutGoing(byte serviceType, Method method, AsyncCall call)
        {
            if (!Connected)
            {
                // When not connected, the error callback runs at once and the call is neither sent
                // nor kept.
                call.OnError(new InternerErrorException("not connected to the game server"));
                return;
            }
            int callId = ++_nextCallId;
            if (!method.oneway)
            {
                // Oneway calls still take an id but are never kept, so they can neither get a
                // reply nor time out.
                _waiting[callId] = call;
            }
            var args = new NetBuffer(32);
            // The arguments are serialized before Send so their byte length is known. method.id
            // goes out as two bytes, which Serve reads back with ReadUInt16.
            call.WriteArgs(new NetOutStream(args));
            Send(w =>
            {
                w.Write(Call);
                w.Write(callId);
                w.Write(serviceType);
                w.Write(method.id);
                w.Write(method.oneway);
                w.Write(args.buffer, 0, args.length);
            });
        }
    }

    public class Method
    {
        public string name;
        public ushort id;
        public bool oneway;
        public int timeout;

        public Method(string name, ushort id, bool oneway, int timeout)
        {
            this.name = name;
            this.id = id;
            this.oneway = oneway;
            this.timeout = timeout;
        }
    }

    /// <summary>
    /// One remote call: its arguments by index, and the reply's fields once it has arrived.
    /// </summary>
    public class AsyncCall
    {
        private ushort _methodId;
        private bool _oneway;
        private Action<Exception> _onError;
        /// <summary>
        /// Arguments are sorted by field index, so WriteArgs writes them in ascending index order
        /// whatever order Set was called in.
        /// </summary>
        private SortedDictionary<int, object> _args = new SortedDictionary<int, object>();
        private Dictionary<int, object> _results = new Dictionary<int, object>();
        /// <summary>
        /// Stays null until OnReply, and Get reads only from here.
        /// </summary>
        private NetBuffer _reply;
        /// <summary>
        /// Measured in milliseconds of TimeUtility.currentTimeMillis. The initial 0 means Update
        /// never times the call out.
        /// </summary>
        internal long deadline;

        public void Init(ushort methodId, bool oneway, Action<Exception> onError)
        {
            _methodId = methodId;
            _oneway = oneway;
            _onError = onError;
        }

        /// <summary>
        /// Starts the argument list; count is the number of parameters, out ones included.
        /// </summary>
        public void SetCount(int count)
        {
            // Drops arguments left from an earlier use of this object.
            _args.Clear();
        }

        /// <summary>
        /// index is the argument's field index.
        /// </summary>
        public void Set(int index, object value)
        {
            _args[index] = value;
        }

        /// <summary>
        /// Reply field index read as type; the type's default when the reply has no such field.
        /// </summary>
        public object Get(int index, Type type)
        {
            // Each Get scans the reply from its start, decoding every header and skipping fields
            // with other indices, so reading several fields costs one pass each.
            if (_reply != null)
            {
                var ins = new NetInStream(_reply);
                for (int i = ins.ReadCount(); i > 0; i--)
                {
                    ushort check = (ushort)ins.ReadCount();
                    if (Serializer.ParseFieldIndex(check) == index)
                    {
                        object value = null;
                        Serializer.Load(ins, Serializer.ParseDataType(check), type, ref value);
                        return value;
                    }
                    Serializer.SkipBuffer(Serializer.ParseDataType(check), ins);
                }
            }
            // A missing field gives a default: 0 for typeof(int), false for typeof(bool), and null
            // for reference types or a null type.
            return type != null && type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// The error callback runs when no reply came within timeout milliseconds.
        /// </summary>
        public void WaitTimeout(int timeout)
        {
            if (!_oneway && timeout > 0)
            {
                // With now at 10000 ms and a timeout of 3000, deadline becomes 13000, and the
                // first Update at or after 13000 reports a TimeoutException. Oneway calls, and
                // timeouts of 0 or less, leave the deadline unchanged.
                deadline = TimeUtility.currentTimeMillis + timeout;
            }
        }

        public virtual void NotifyReady()
        {
        }

        /// <summary>
        /// The arguments that were set, as a count and then each field with its header.
        /// </summary>
        internal void WriteArgs(NetOutStream os)
        {
            os.WriteCount(_args.Count);
            foreach (KeyValuePair<int, object> arg in _args)
            {
                // A null argument is written as a Null header with no value after it.
                Serializer.Save(os, arg.Key, arg.Value == null ? typeof(object) : arg.Value.GetType(), arg.Value);
            }
        }

        internal void OnReply(byte[] reply)
        {
            _reply = new NetBuffer(reply.Length);
            Array.Copy(reply, _reply.buffer, reply.Length);
            _reply.length = reply.Length;
            // An empty reply is turned into a zero field count, so Get finds no fields instead of
            // reading past the end and throwing.
            if (reply.Length == 0)
            {
                new NetOutStream(_reply).WriteCount(0);
            }
            // Runs on the thread that called Update.
            NotifyReady();
        }

        internal void OnTimeout()
        {
            OnError(new TimeoutException("no reply to method " + _methodId));
        }

        internal void OnError(Exception e)
        {
            if (_onError != null)
            {
                // With no error callback set, timeouts and connection errors pass silently.
                _onError(e);
            }
        }
    }

    /// <summary>
    /// The caller's side of a remote service.
    /// </summary>
    public class ObjectProxy
    {
        /// <summary>
        /// A proxy sends through the System singleton, so every proxy shares its single connection.
        /// </summary>
        public byte serviceType;
        public string interfaceName;

        public ObjectProxy(byte serviceType, string interfaceName)
        {
            this.serviceType = serviceType;
            this.interfaceName = interfaceName;
        }

        public void OutGoing(Method method, AsyncCall call)
        {
            System.Instance.OutGoing(serviceType, method, call);
        }
    }

    /// <summary>
    /// The callee's side of a remote service: process reads the arguments and writes the reply.
    /// </summary>
    public class ObjectServlet
    {
        public delegate void ProcessMethod(NetInStream ins, NetOutStream os, int methodId, byte serviceType);
        /// <summary>
        /// While this is null, Serve drops incoming calls for this service type.
        /// </summary>
        public ProcessMethod process;
        public byte serviceType;
        public string interfaceName;

        public ObjectServlet(byte serviceType, string interfaceName)
        {
            this.serviceType = serviceType;
            this.interfaceName = interfaceName;
        }
    }
}
