/*
 * Stores values keyed by integer field index and converts them to and from the net stream format.
 * Each index lives in one of two maps: Set puts a live object in _params, while Load keeps each
 * field's encoded bytes in _paramList and decodes them only when a Get asks for a type. Save
 * writes a count and then every field, re-encoding objects and copying raw bytes exactly as they
 * were read. The Dummy overloads call a delegate that returns the index, so callers can name a
 * field without a literal number.
 */
using System;
using System.Collections.Generic;
using hcore;

// 将一组数据存储成packet
public class Packet : ProtoBuffer
{
    /// <summary>
    /// Each buffer holds one field exactly as it was read, header included, so it can be written
    /// back without decoding.
    /// </summary>
    Dictionary<int, NetBuffer> _paramList = new Dictionary<int, NetBuffer>();
    Dictionary<int, Object> _params = new Dictionary<int, Object>();

    public Packet()
    {
    }

    // 检查一个数据是否有效
    public bool Find(int index)
    {
        if (_params.ContainsKey(index))
            return true;
        if (_paramList.ContainsKey(index))
            return true;
        return false;
    }

    public bool Find<T>(Dummy<T> dummy)
    {
        // The delegate is called with default(T) only to obtain the index.
        int index = dummy(default(T));
        return Find(index);
    }

    // 以index为键设置一个对象
    public void Set(int index, Object v)
    {
        object check;
        // A type change is only logged; the new value still replaces the old one.
        if (_params.TryGetValue(index, out check) && check.GetType() != v.GetType())
            LogSystem<FrameworkLog>.Error("Packet.set obj type error!");

        //要两头保留
        _paramList.Remove(index);
        // Removing the encoded copy keeps each index in just one map, so Save never writes a field
        // twice and Get never returns stale bytes.
        _params[index] = v;
    }

    public void Set<T>(int index, T v)
    {
        //检查类型是否一致
        object check;
        // This compares against typeof(T), so a value passed through a base-class T is reported as
        // a mismatch even when its runtime type matches the stored one.
        if (_params.TryGetValue(index, out check) && check.GetType() != typeof(T))
            LogSystem<FrameworkLog>.Error("Packet.set obj type error!");

        //要两头保留
        _paramList.Remove(index);
        _params[index] = v;
    }

    public void Set<T>(Dummy<T> dummy, T v)
    {
        int index = dummy(v);
        Set(index, v);
    }

    // 返回以index为键的对象，该对象的类型为type类型
    public Object Get(int index, Type type)
    {
        object data;
        // On a type mismatch the object is not returned and the code falls through; because Load
        // drops the object when it stores bytes, this ends in null.
        if (_params.TryGetValue(index, out data))
        {
            //检查类型是否一致
            if (data.GetType() != type)
                LogSystem<FrameworkLog>.Error("Packet.set obj type error!");
            else
                return data;
        }
        NetBuffer buf;
        if (_paramList.TryGetValue(index, out buf))
        {
            // The stored bytes begin with the field header, so it is parsed again and its index is
            // checked against the requested one before the payload is loaded.
            NetInStream ins = new NetInStream(buf);
            ushort check = (ushort)ins.ReadCount();
            ushort idx = Serializer.ParseFieldIndex(check);
            Serializer.DataType t = Serializer.ParseDataType(check);

            if (idx == index)
            {
                object o = null;
                // The decoded value is not cached, so each Get decodes the bytes again.
                Serializer.Load(ins, t, type, ref o);
                return o;
            }
            else
                LogSystem<FrameworkLog>.Error("Packet.get unknown error!");
        }
        return null;
    }

    public bool Get<T>(int index, ref T v)
    {
        object data;
        if (_params.TryGetValue(index, out data))
        {
            //检查类型是否一致
            if (data.GetType() != typeof(T))
                LogSystem<FrameworkLog>.Error("Packet.set obj type error!");
            else
            {
                v = (T)data;
                return true;
            }
        }

        NetBuffer buf;
        if (_paramList.TryGetValue(index, out buf))
        {
            NetInStream ins = new NetInStream(buf);
            ushort check = (ushort)ins.ReadCount();
            ushort idx = Serializer.ParseFieldIndex(check);
            Serializer.DataType t = Serializer.ParseDataType(check);

            if (idx == index)
            {
                object o = null;
                Serializer.Load(ins, t, typeof(T), ref o);
                // This throws InvalidCastException if the loaded object is not a T.
                v = (T)o;
                return true;
            }
            else
                LogSystem<FrameworkLog>.Error("Packet.get unknown error!");
        }
        return false;
    }

    public bool Get<T>(Dummy<T> dummy, ref T v)
    {
        int index = dummy(v);
        return Get(index, ref v);
    }

    public T Get<T>(int index)
    {
        T v = default(T);
        if (Get<T>(index, ref v))
            return v;
        // Unlike the ref overload, a missing or mistyped field raises an exception here instead of
        // returning false.
        throw new InternerErrorException("packet data not found!" + index);
    }

    public T Get<T>(Dummy<T> dummy)
    {
        T v = default(T);
        int index = dummy(v);
        if (Get(index, ref v))
            return v;
        throw new InternerErrorException("packet data not found!" + index);
    }

    public T Get<T>(Dummy<T> dummy, T defaultValue)
    {
        T v = default(T);
        int index = dummy(v);
        if (Get(index, ref v))
            return v;
        // The fallback is returned both when the index is absent and when the stored value has
        // another type.
        return defaultValue;
    }

    // param (count | param1 | param2 | param3 ... )
    public void Save(NetOutStream os)
    {
        // The two maps never share an index, so the count equals the number of fields; for
        // example, one Set value plus two loaded fields writes 3.
        os.WriteCount(_params.Count + _paramList.Count);
        foreach (KeyValuePair<int, object> pr in _params)
        {
            // Live objects are encoded with their key as the field index, which gives the same
            // header layout that Load reads later.
            Serializer.Save(os, pr.Key, pr.Value.GetType(), pr.Value);
        }
        foreach (KeyValuePair<int, NetBuffer> pr in _paramList)
        {
            os.Write(pr.Value.buffer);
        }
    }

    public void Save(int index, NetOutStream os)
    {
        object data;
        if (_params.TryGetValue(index, out data))
        {
            Serializer.Save(os, index, data.GetType(), data);
            return;
        }
        NetBuffer buf;
        if (_paramList.TryGetValue(index, out buf))
        {
            // Encoded fields are copied byte for byte, so loaded values that were never read or
            // replaced keep their original encoding.
            os.Write(buf.buffer);
        }
    }

    public void Save<T>(Dummy<T> dummy, NetOutStream os)
    {
        int index = dummy(default(T));
        Save(index, os);
    }

    public NetBuffer GetOutBuffer()
    {
        NetBuffer buff = new NetBuffer(48);
        NetOutStream os = new NetOutStream(buff);
        this.Save(os);
        return buff;
    }

    // param (count | param1 | param2 | param3 ... )
    public void Load(NetInStream ins)
    {
        int count = ins.ReadCount();
        for (int i = 0; i < count; ++i)
        {
            // The start offset is taken before the header so the stored bytes cover both header
            // and payload; SkipBuffer moves past the payload without decoding it.
            int startIndex = ins.GetReadOffset();
            ushort check = (ushort)ins.ReadCount();
            ushort index = Serializer.ParseFieldIndex(check);
            Serializer.SkipBuffer(Serializer.ParseDataType(check), ins);
            int endIndex = ins.GetReadOffset();
            // A loaded field replaces any live object with the same index.
            _params.Remove(index);
            NetBuffer buf;
            if (_paramList.TryGetValue(index, out buf))
            {
                // An existing buffer of the same size is overwritten in place instead of being
                // reallocated; for example, a 6-byte field that arrives again with 6 bytes reuses
                // its buffer.
                if (buf.length == endIndex - startIndex)
                {
                    Array.Copy(ins.GetBuffer().buffer, startIndex, buf.buffer, 0, endIndex - startIndex);
                    continue;
                }
                else
                {
                    _paramList.Remove(index);
                }
            }
            buf = new NetBuffer(32);
            buf.Resize(endIndex - startIndex);
            Array.Copy(ins.GetBuffer().buffer, startIndex, buf.buffer, 0, endIndex - startIndex);
            buf.length = (endIndex - startIndex);
            _paramList.Add(index, buf);
        }
    }

    public void Load(NetBuffer buff)
    {
        // An empty buffer leaves the packet unchanged instead of trying to read a count from it.
        if (buff.length == 0)
            return;
        NetInStream ins = new NetInStream(buff);
        Load(ins);
    }

    // 装载一个packet
    public static Packet LoadPacket(NetBuffer buff)
    {
        // Fields stay encoded until a Get requests them.
        Packet packet = new Packet();
        packet.Load(buff);
        return packet;
    }

}
