/*
 * Holds string table rows keyed by integer Id. Each row's Load parses its columns and registers
 * the row in a static map. getById and getIdMap run the registered load callback on the first
 * lookup, unless SetLoaded has already marked the data as present.
 */
using System;
using System.Collections.Generic;
using hcore;

public class Table_StrDictionary : Table
{
    [TableMember(0, true)]
    public int Id;
    [TableMember(1, false)]
    public string Value;

    private static Dictionary<int, Table_StrDictionary> ms_IdMap = new Dictionary<int, Table_StrDictionary>();
    private static LoadFileCallback _loadFileCallback;
    private static bool _loaded = false;

    public void Load(List<string> columns)
    {
        try
        {
            // An empty Id cell leaves Id at 0. A repeated Id makes Add throw; the exception is
            // logged and the row is left out of the map.
            if (columns[0] != "") { Id = Int32.Parse(columns[0]); }
        Value = columns[1];
        ms_IdMap.Add(Id, this);
        }
        catch (Exception)
        {
            LogSystem<LogicLog>.Error("load ./ClientTables/StrDictionary.txt :" + Id + "failed!");
        }
    }

    public static void SetLoaded()
    {
        _loaded = true;
    }

    public static void Clear()
    {
        ms_IdMap.Clear();
    }

    public static Table_StrDictionary getById(int key)
    {
        if (!_loaded && _loadFileCallback != null)
        {
            // The flag is set before the callback runs, so lookups made while it runs do not start
            // the load again.
            _loaded = true;
            _loadFileCallback();
        }
        Table_StrDictionary result;
        if (ms_IdMap.TryGetValue(key, out result))
        {
            return result;
        }
        return null;
    }

    public static Dictionary<int, Table_StrDictionary> getIdMap()
    {
        if (!_loaded && _loadFileCallback != null)
        {
            _loaded = true;
            _loadFileCallback();
        }
        return ms_IdMap;
    }

    public static void SetLoadFileCallback(LoadFileCallback callback)
    {
        // += chains callbacks, so each registration adds another load that runs on first use.
        _loadFileCallback += callback;
    }
}
