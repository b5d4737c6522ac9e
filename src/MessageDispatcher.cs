/*
 * Routes network messages by a 16-bit id. RegisterMessage fills a static table that maps each id
 * to a 64-bit hash of the message class name, and it registers the class with ProtobufFactory.
 * Each dispatcher instance keeps its own handlers per id. An incoming buffer starts with the id,
 * which selects the type hash; a message object is built from that hash, filled by Serializer, and
 * handed to the handlers. RegisterMessage for an id must come before buffers with that id can be
 * decoded.
 */
using System;
using System.Collections.Generic;

using hcore;

// message handler
abstract class IMessageHandler
{
    /// <summary>
    /// This non-generic base lets handlers for different message types share one dictionary.
    /// </summary>
    public abstract void Dispatch(Message p);
}

class MessageHandler<T> : IMessageHandler
    where T : Message, new()
{
    MessageDelegate<T> delegateThis;
    public MessageHandler(MessageDelegate<T> d)
    {
        delegateThis = d;
    }

    public void AddHandler(MessageDelegate<T> d)
    {
        delegateThis += d;
    }

    public void RemoveHandler(MessageDelegate<T> d)
    {
        delegateThis -= d;
    }

    public override void Dispatch(Message p)
    {
        // Every delegate added for this id runs in turn on the cast message; after all of them are
        // removed the entry remains, and dispatching to it does nothing.
        if (delegateThis != null)
            delegateThis((T)p);
    }
}

// message dispatcher
public class MessageDispatcher
{
    Dictionary<UInt16, IMessageHandler> messageHandlers = new Dictionary<UInt16, IMessageHandler>();

    public void RegisterMessageHandler<T>(UInt16 msgid, MessageDelegate<T> d) where T : Message, new()
    {
        // The cast assumes the same T for every registration on one id, so registering a second
        // type on that id throws InvalidCastException.
        if (messageHandlers.ContainsKey(msgid))
            ((MessageHandler<T>)messageHandlers[msgid]).AddHandler(d);
        else
            messageHandlers.Add(msgid, new MessageHandler<T>(d));
    }

    public void RemoveMessageHandler<T>(UInt16 msgid, MessageDelegate<T> d) where T : Message, new()
    {
        if (messageHandlers.ContainsKey(msgid))
            ((MessageHandler<T>)messageHandlers[msgid]).RemoveHandler(d);
    }

    public void Dispatch(NetBuffer msgBuffer)
    {
        NetInStream ins = new NetInStream(msgBuffer);
        UInt16 msgid = (UInt16)ins.ReadCount();
        UInt64 msgtype;
        // An unregistered id is logged and dropped before any handler lookup.
        if (!messageTypes.TryGetValue(msgid, out msgtype))
        {
            LogSystem<FrameworkLog>.Error("unknown msg type! msgid:" + msgid);
            return;
        }
        try
        {
            IMessageHandler handler = null;
            // With no handler for the id the body is never deserialized, and failures in decoding
            // or in handlers are caught and logged so one bad message does not stop the caller.
            if (messageHandlers.TryGetValue(msgid, out handler))
            {
                object net = ProtobufFactory.Instance.CreateProtobuf(msgtype);
                Serializer.Load(ins, Serializer.DataType.Root, net.GetType(), ref net);
                handler.Dispatch((Message)net);
            }
        }
        catch (Exception e)
        {
            LogSystem<FrameworkLog>.Error("handle message Failed, {0}", e);
        }
    }

    public void Dispatch(Message msg)
    {
        try
        {
            IMessageHandler handler = null;
            if (messageHandlers.TryGetValue(msg.messageId(), out handler))
            {
                handler.Dispatch(msg);
            }
        }
        catch (Exception e)
        {
            LogSystem<FrameworkLog>.Error("handle message Failed, {0}", e);
        }
    }

    public NetBuffer serialize(Message msg)
    {
        NetBuffer buffer = new NetBuffer(64);
        NetOutStream os = new NetOutStream(buffer);

        // The output is the id count followed by the message body saved with field index -1, which
        // is the layout Dispatch and unserialize read.
        os.WriteCount(msg.messageId());
        Serializer.Save(os, -1, msg.GetType(), msg);
        return buffer;
    }

    static Dictionary<UInt16, UInt64> messageTypes = new Dictionary<UInt16, UInt64>();

    /// <summary>
    /// Unlike Dispatch, this does not catch decoding errors, so they reach the caller; an unknown
    /// id returns null.
    /// </summary>
    public Message unserialize(NetBuffer msgBuffer)
    {
        NetInStream ins = new NetInStream(msgBuffer);
        UInt16 msgid = (UInt16)ins.ReadCount();
        UInt64 msgtype;
        if (!messageTypes.TryGetValue(msgid, out msgtype))
        {
            LogSystem<FrameworkLog>.Error("unknown msg type! msgid:" + msgid);
            return null;
        }
        object net = ProtobufFactory.Instance.CreateProtobuf(msgtype);
        Serializer.Load(ins, Serializer.DataType.Root, net.GetType(), ref net);
        return (Message)net;
    }

    public static void RegisterMessage<T>(UInt16 msgid) where T : Message, new()
    {
        UInt64 msgtype;
        // A duplicate id is logged and the first registration is kept.
        if (messageTypes.TryGetValue(msgid, out msgtype))
        {
            LogSystem<FrameworkLog>.Error("msg type registried! msgid:" + msgid);
            return;
        }

        // typeof(T).Name carries no namespace, so the hash is built from the short class name
        // only.
        messageTypes.Add(msgid, Hash.hash64(typeof(T).Name));
        ProtobufFactory.Instance.RegisterFactory(typeof(T));
    }
}
