/*
 * Turns objects into a compact tagged binary form and back, and also offers a JSON path through
 * Newtonsoft.Json. Save picks a wire type from the runtime value, writes a header packing field
 * index and wire type, and then writes the value. Objects become a field count followed by their
 * [ProtoMember] fields in index order, while list and map elements carry a bare type code instead
 * of a header. Load reads the wire type from the stream, converts it into the requested .NET type
 * and fills existing objects in place. SkipBuffer walks the same layout so unknown fields can be
 * passed over, and each type's field list is found by reflection once and cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace hcore
{
    /// <summary>
    /// Field index of a member that the serializer carries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ProtoMemberAttribute : Attribute
    {
        /// <summary>
        /// The index should be unique across a type and its bases, because a derived field wins
        /// when two share an index. Readers cast headers to ushort, so only indices 0 to 4095 come
        /// back intact.
        /// </summary>
        public int index;

        public ProtoMemberAttribute(int index)
        {
            this.index = index;
        }
    }

    /// <summary>
    /// Binary form: a field is a header count (field index and wire type) and then its value. An
    /// object is a count of fields and then each field; lists and maps hold typed values.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// The code sits in the low four bits of a header, so there is room for at most 16 codes.
        /// </summary>
        public enum DataType
        {
            Null = 0,
            Bool = 1,
            Int = 2,
            Float = 3,
            Double = 4,
            String = 5,
            Bytes = 6,
            List = 7,
            Map = 8,
            Root = 9,
        }

        public static ushort ParseFieldIndex(ushort check)
        {
            return (ushort)(check >> 4);
        }

        public static DataType ParseDataType(ushort check)
        {
            return (DataType)(check & 0xf);
        }

        /// <summary>
        /// Field 3 holding a string gives (3 &lt;&lt; 4) | 5 = 53, written as the single byte 0x35.
        /// ParseFieldIndex(53) is 3 and ParseDataType(53) is String.
        /// </summary>
        static int MakeHeader(int index, DataType type)
        {
            return (index << 4) | (int)type;
        }

        public static DataType GetDataType(object value)
        {
            // The order of these tests matters. Strings, byte arrays and dictionaries are all
            // IEnumerable, so they are tested before List. Enums and char are sent as Int, and any
            // other object is sent as Root.
            if (value == null)
                return DataType.Null;
            if (value is bool)
                return DataType.Bool;
            if (value is Enum || value is char || value is byte || value is sbyte || value is short || value is ushort
                || value is int || value is uint || value is long || value is ulong)
                return DataType.Int;
            if (value is float)
                return DataType.Float;
            if (value is double)
                return DataType.Double;
            if (value is string)
                return DataType.String;
            if (value is byte[])
                return DataType.Bytes;
            if (value is IDictionary)
                return DataType.Map;
            if (value is IEnumerable)
                return DataType.List;
            return DataType.Root;
        }

        /// <summary>
        /// Index -1 writes value as a root object with no header of its own.
        /// </summary>
        public static void Save(NetOutStream os, int index, Type type, object value)
        {
            // Output written with index -1 is read back by Load with DataType.Root, which starts
            // at the same field count.
            if (index < 0)
            {
                SaveObject(os, value);
                return;
            }
            DataType dataType = GetDataType(value);
            os.WriteCount(MakeHeader(index, dataType));
            SaveValue(os, dataType, value);
        }

        static void SaveTyped(NetOutStream os, object value)
        {
            // Inside lists and maps there is no field index, so the wire type is written as a
            // count on its own, and LoadTyped reads it back.
            DataType dataType = GetDataType(value);
            os.WriteCount((int)dataType);
            SaveValue(os, dataType, value);
        }

        static void SaveValue(NetOutStream os, DataType dataType, object value)
        {
            switch (dataType)
            {
                case DataType.Bool:
                    os.WriteByte((byte)((bool)value ? 1 : 0));
                    break;
                case DataType.Int:
                    // A ulong is cast bitwise rather than converted, so values above long.MaxValue
                    // keep their bits. Zigzag coding keeps small negative numbers short: 0 writes
                    // 0, -1 writes 1, 1 writes 2 and -2 writes 3, while 300 becomes 600, which
                    // takes two varint bytes.
                    long v = value is ulong u ? (long)u : Convert.ToInt64(value);
                    os.WriteULong((ulong)((v << 1) ^ (v >> 63)));
                    break;
                case DataType.Float:
                    // BitConverter uses the machine's byte order. Load reads the same 4 or 8 bytes
                    // back with BitConverter.
                    os.Write(BitConverter.GetBytes((float)value));
                    break;
                case DataType.Double:
                    os.Write(BitConverter.GetBytes((double)value));
                    break;
                case DataType.String:
                    // The count is the UTF-8 byte length, not the character count, so "é" writes a
                    // count of 2.
                    byte[] text = Encoding.UTF8.GetBytes((string)value);
                    os.WriteCount(text.Length);
                    os.Write(text);
                    break;
                case DataType.Bytes:
                    os.WriteCount(((byte[])value).Length);
                    os.Write((byte[])value);
                    break;
                case DataType.List:
                    // The items are collected first because IEnumerable gives no count, and the
                    // count must come before the elements.
                    var items = new List<object>();
                    foreach (object item in (IEnumerable)value)
                        items.Add(item);
                    os.WriteCount(items.Count);
                    foreach (object item in items)
                        SaveTyped(os, item);
                    break;
                case DataType.Map:
                    var map = (IDictionary)value;
                    os.WriteCount(map.Count);
                    foreach (DictionaryEntry entry in map)
                    {
                        // Each entry is a typed key followed by a typed value, which is why
                        // SkipBuffer reads twice the count.
                        SaveTyped(os, entry.Key);
                        SaveTyped(os, entry.Value);
                    }
                    break;
                case DataType.Root:
                    SaveObject(os, value);
                    break;
            }
        }

        static void SaveObject(NetOutStream os, object value)
        {
            // Every [ProtoMember] field is written in ascending index order, with null values
            // written as Null headers.
            var fields = GetProtoFields(value.GetType());
            os.WriteCount(fields.Count);
            foreach (var pair in fields)
                Save(os, pair.Key, pair.Value.FieldType, pair.Value.GetValue(value));
        }

        /// <summary>
        /// An entry is filled on the first use of a type and kept for the life of the process.
        /// </summary>
        static readonly Dictionary<Type, SortedDictionary<int, FieldInfo>> protoFields = new Dictionary<Type, SortedDictionary<int, FieldInfo>>();

        /// <summary>
        /// The [ProtoMember] fields of a type and its bases, public or not, by index.
        /// </summary>
        public static SortedDictionary<int, FieldInfo> GetProtoFields(Type type)
        {
            SortedDictionary<int, FieldInfo> fields;
            if (!protoFields.TryGetValue(type, out fields))
            {
                fields = new SortedDictionary<int, FieldInfo>();
                // The walk goes from the type up through its bases using DeclaredOnly, which also
                // picks up private fields of base classes. Derived classes are visited first, so
                // the ContainsKey check lets their field win an index clash.
                for (Type t = type; t != null; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = f.GetCustomAttribute<ProtoMemberAttribute>();
                        if (attribute != null && !fields.ContainsKey(attribute.index))
                            fields.Add(attribute.index, f);
                    }
                }
                protoFields[type] = fields;
            }
            return fields;
        }

        /// <summary>
        /// Reads one value of the wire type into the given type; Root fills obj, created when null.
        /// </summary>
        public static void Load(NetInStream ins, DataType dataType, Type type, ref object obj)
        {
            // With a null type, the value is read in its natural boxed form.
            if (type == null)
                type = typeof(object);
            switch (dataType)
            {
                case DataType.Null:
                    obj = null;
                    break;
                case DataType.Bool:
                    obj = ConvertTo(ins.ReadByte() != 0, type);
                    break;
                case DataType.Int:
                    ulong raw = ins.ReadULong();
                    // This undoes the zigzag coding: raw 3 gives 1 ^ -1 = -2, and raw 600 gives
                    // 300.
                    long v = (long)(raw >> 1) ^ -(long)(raw & 1);
                    // Enums are built straight from the number, and ulong is cast bitwise because
                    // Convert rejects a negative long. Other values that fit an int are boxed as
                    // int, so an object-typed field gets 5 as an int, while 5000000000 stays a
                    // long.
                    if (type.IsEnum)
                        obj = Enum.ToObject(type, v);
                    else if (type == typeof(ulong))
                        obj = (ulong)v;
                    else
                        obj = ConvertTo(v >= int.MinValue && v <= int.MaxValue ? (object)(int)v : v, type);
                    break;
                case DataType.Float:
                    obj = ConvertTo(BitConverter.ToSingle(ins.ReadBytes(4), 0), type);
                    break;
                case DataType.Double:
                    obj = ConvertTo(BitConverter.ToDouble(ins.ReadBytes(8), 0), type);
                    break;
                case DataType.String:
                    // Strings and byte arrays ignore the requested type.
                    obj = Encoding.UTF8.GetString(ins.ReadBytes(ins.ReadCount()));
                    break;
                case DataType.Bytes:
                    obj = ins.ReadBytes(ins.ReadCount());
                    break;
                case DataType.List:
                    obj = LoadList(ins, type);
                    break;
                case DataType.Map:
                    obj = LoadMap(ins, type);
                    break;
                case DataType.Root:
                    // An existing instance of the right type is filled in place, so fields missing
                    // from the stream keep their values. Otherwise a new instance is made, and
                    // non-public constructors are allowed.
                    if (obj == null || !type.IsInstanceOfType(obj))
                        obj = Activator.CreateInstance(type, true);
                    LoadObject(ins, obj);
                    break;
                default:
                    throw new InternerErrorException("unknown data type " + dataType);
            }
        }

        static object ConvertTo(object value, Type type)
        {
            // Returns the value as it is when it already fits. Otherwise it converts with
            // Convert.ChangeType, using int for a Nullable<int> target, and a boxed int is then
            // accepted by a Nullable<int> field.
            if (type == typeof(object) || type.IsInstanceOfType(value))
                return value;
            Type underlying = Nullable.GetUnderlyingType(type);
            return Convert.ChangeType(value, underlying != null ? underlying : type);
        }

        static object LoadTyped(NetInStream ins, Type type)
        {
            object value = null;
            Load(ins, (DataType)ins.ReadCount(), type, ref value);
            return value;
        }

        static object LoadList(NetInStream ins, Type type)
        {
            int count = ins.ReadCount();
            // List<int> and int[] both give int elements, and non-generic types give object.
            Type elementType = type.IsArray ? type.GetElementType()
                : type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
            // Arrays, interfaces such as IEnumerable<T>, and types that are not IList are filled
            // through a new List<T>. Concrete IList types are created directly, so they need a
            // parameterless constructor.
            IList list = type.IsArray || !typeof(IList).IsAssignableFrom(type) || type.IsInterface
                ? (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType))
                : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < count; i++)
                list.Add(LoadTyped(ins, elementType));
            if (!type.IsArray)
                return list;
            // The array is created at exactly the count that was read.
            Array array = Array.CreateInstance(elementType, count);
            list.CopyTo(array, 0);
            return array;
        }

        static object LoadMap(NetInStream ins, Type type)
        {
            int count = ins.ReadCount();
            // A non-generic target reads keys and values as object. For a generic target, the
            // first two type arguments give the key and value types.
            Type[] args = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(object), typeof(object) };
            IDictionary map = type.IsInterface || !typeof(IDictionary).IsAssignableFrom(type)
                ? (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args))
                : (IDictionary)Activator.CreateInstance(type);
            for (int i = 0; i < count; i++)
            {
                object key = LoadTyped(ins, args[0]);
                // Assigning by index rather than calling Add means a repeated key keeps its last
                // value.
                map[key] = LoadTyped(ins, args[1]);
            }
            return map;
        }

        static void LoadObject(NetInStream ins, object obj)
        {
            var fields = GetProtoFields(obj.GetType());
            // Fields whose index the type lacks are skipped by wire type, and fields the stream
            // lacks keep their current values. This lets the writer and reader differ in fields.
            int count = ins.ReadCount();
            for (int i = 0; i < count; i++)
            {
                ushort check = (ushort)ins.ReadCount();
                FieldInfo field;
                if (fields.TryGetValue(ParseFieldIndex(check), out field))
                {
                    // The current value is passed in so a nested Root object is filled in place
                    // rather than replaced.
                    object value = field.GetValue(obj);
                    Load(ins, ParseDataType(check), field.FieldType, ref value);
                    field.SetValue(obj, value);
                }
                else
                {
                    SkipBuffer(ParseDataType(check), ins);
                }
            }
        }

        /// <summary>
        /// Steps over one value of the wire type.
        /// </summary>
        public static void SkipBuffer(DataType dataType, NetInStream ins)
        {
            // This must follow exactly the layouts Load reads. An unknown code throws because its
            // length cannot be known.
            switch (dataType)
            {
                case DataType.Null:
                    break;
                case DataType.Bool:
                    ins.ReadByte();
                    break;
                case DataType.Int:
                    ins.ReadULong();
                    break;
                case DataType.Float:
                    ins.ReadBytes(4);
                    break;
                case DataType.Double:
                    ins.ReadBytes(8);
                    break;
                case DataType.String:
                case DataType.Bytes:
                    ins.ReadBytes(ins.ReadCount());
                    break;
                case DataType.List:
                    for (int i = ins.ReadCount(); i > 0; i--)
                        SkipBuffer((DataType)ins.ReadCount(), ins);
                    break;
                case DataType.Map:
                    // A map holds count pairs, each a typed key and a typed value, so twice the
                    // count of typed values are skipped.
                    for (int i = ins.ReadCount() * 2; i > 0; i--)
                        SkipBuffer((DataType)ins.ReadCount(), ins);
                    break;
                case DataType.Root:
                    for (int i = ins.ReadCount(); i > 0; i--)
                        SkipBuffer(ParseDataType((ushort)ins.ReadCount()), ins);
                    break;
                default:
                    throw new InternerErrorException("unknown data type " + dataType);
            }
        }

        public static string ToJson(Type type, object obj)
        {
            // Passes obj to Newtonsoft.Json with no extra settings, using type to guide its
            // serialization.
            return JsonConvert.SerializeObject(obj, type, null);
        }

        /// <summary>
        /// Text that is not JSON comes back as itself when a string is asked for.
        /// </summary>
        public static void FromJson(string text, Type type, ref object obj)
        {
            try
            {
                obj = JsonConvert.DeserializeObject(text, type);
            }
            catch (JsonException)
            {
                // Only JsonException is handled, and for any target other than string it is
                // rethrown unchanged.
                if (type != typeof(string))
                    throw;
                obj = text;
            }
        }
    }
}
