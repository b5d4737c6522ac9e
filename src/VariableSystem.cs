/*
 * Caches constant table values as strings under a 64-bit key built from an id and an optional
 * param. Reads convert the value to the requested type and fall back from (id, param) to the id
 * alone.
 */
using System;
using System.Collections.Generic;

public class VariableSystem
{
    public static Dictionary<long, string> data = new Dictionary<long, string>();

    public static void Init()
    {
        foreach (var i in Table_Constant.getIdParamMap())
        {
            Add(i.Value.Id, i.Value.Value, i.Value.Param);
        }
    }

    public static void Add(int key, string value, int param = -1)
    {
        long keyLong = key;
        // The id goes into the high 32 bits and param is added; for example, id 5 with param 2
        // gives (5<<32) + 2. A param of -1 means none, so the key is just the id.
        if (param != -1)
            keyLong = (keyLong << 32) + param;
        data[keyLong] = value;
    }

    public static T Get<T>(int key, int param = -1)
    {
        long keyLong = key;
        if (param != -1)
            keyLong = (keyLong << 32) + param;
        string result;
        if (data.TryGetValue(keyLong, out result))
        {
            // Convert.ChangeType throws when the text cannot convert, such as "abc" read as int.
            return (T)Convert.ChangeType(result, typeof(T));
        }
        if (param != -1 && data.TryGetValue(key, out result))
        {
            return (T)Convert.ChangeType(result, typeof(T));
        }
        // When neither key is found, the caller gets default(T), for example 0 or null.
        return default(T);
    }
}
