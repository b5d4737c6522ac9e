using System;
using System.Collections.Generic;

namespace hcore
{
    /// <summary>
    /// Base of the serializable data classes.
    /// </summary>
    public class ProtoBuffer
    {
    }

    /// <summary>
    /// A network message; each class gives its own id.
    /// </summary>
    public abstract class Message : ProtoBuffer
    {
        public abstract ushort messageId();
    }

    public delegate void MessageDelegate<T>(T msg) where T : Message;

    /// <summary>
    /// Maps a value of T to its field index.
    /// </summary>
    public delegate int Dummy<T>(T value);

    /// <summary>
    /// Creates registered classes by the 64-bit hash of their class name.
    /// </summary>
    public class ProtobufFactory
    {
        private static ProtobufFactory _instance = new ProtobufFactory();
        public static ProtobufFactory Instance { get { return _instance; } }

        private Dictionary<ulong, Type> _types = new Dictionary<ulong, Type>();

        public void RegisterFactory(Type type)
        {
            _types[Hash.hash64(type.Name)] = type;
        }

        public object CreateProtobuf(ulong type)
        {
            Type t;
            if (!_types.TryGetValue(type, out t))
            {
                throw new InternerErrorException("unknown protobuf type " + type);
            }
            return Activator.CreateInstance(t, true);
        }
    }
}
