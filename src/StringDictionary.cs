/*
 * Looks up strings by numeric id in the Table_StrDictionary table, fills in format arguments, and
 * turns the marker #r into a newline. ParseStr takes text of the form #id#arg#arg, sends it
 * through GetStr, and returns any other text unchanged. StringDataCollection is a separate
 * string-keyed store of values of any type, where the first write to a key wins.
 */
using System.Collections.Generic;


using System;

using hcore;

public static class StrDictionary
{
    public static bool FindStr(int id)
    {
        var row = Table_StrDictionary.getById(id);
        return row != null;
    }

    public static string GetStr(int id, params object[] args)
    {
        // A negative id or a missing row yields visible error text instead of an exception or
        // null.
        if (id < 0)
        {
            return "【StrDictionary ERROR】 invalid string id：" + id;
        }
        var row = Table_StrDictionary.getById(id);
        if (row == null)
        {
            return "【StrDictionary ERROR】 string id not found：" + id;
        }

        // If formatting fails, for example a {2} placeholder with only two args, the raw table
        // text is returned without the #r replacement.
        try
        {
            return string.Format(row.Value, args).Replace("#r", "\n");
        }
        catch (Exception)
        {
            LogSystem<LogicLog>.Error("str dictionary format error! " + id);
            return row.Value;
        }
    }

    public static string Format(string format, params object[] args)
    {
        try
        {
            return string.Format(format, args).Replace("#r", "\n");
        }
        catch (Exception)
        {
            LogSystem<LogicLog>.Error("str dictionary format error! " + format);
            return format;
        }
    }

    public static string ParseStr(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        string result = text;
        // For example, "#105#Tom#3" splits into "", "105", "Tom" and "3", so id 105 is formatted
        // with the args Tom and 3. Text whose second part is not an integer is returned as it was.
        if (text[0] == '#')
        {
            var txt = text.Split('#');
            if (txt.Length > 1)
            {
                int strId = 0;
                if (int.TryParse(txt[1], out strId))
                {
                    // The split gives at least two parts here, so args may be empty, as with
                    // "#105".
                    var args = new string[txt.Length - 2];
                    for (int i = 2; i < txt.Length; ++i)
                    {
                        args[i - 2] = txt[i];
                    }
                    result = StrDictionary.GetStr(strId, args);
                }
            }
        }

        return result;
    }
}

public class StringDataCollection
{
    public void Clear()
    {
        params_.Clear();
    }

    public void Set<T>(string param, T v)
    {
        // A duplicate key is logged and ignored, so the first value stays.
        if (params_.ContainsKey(param))
        {
            LogSystem<FrameworkLog>.Error("dumplicate data " + param);
            return;
        }

        params_.Add(param, v);
    }

    public T Get<T>(string param)
    {
        object value;
        if (params_.TryGetValue(param, out value))
        {
            // The unboxing cast throws if the stored type differs, for example an int that is read
            // as long.
            return (T)value;
        }

        throw new InternerErrorException("data not found!" + param);
    }

    public bool Get<T>(string param, ref T v)
    {
        object value;
        if (params_.TryGetValue(param, out value))
        {
            v = (T)value;
            return true;
        }

        // When the key is missing, v keeps the value the caller passed in.
        return false;
    }

    private Dictionary<string, object> params_ = new Dictionary<string, object>();
}
