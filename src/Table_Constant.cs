/*
 * Holds constant table rows keyed by the pair (Id, Param), plus a grouping by the SyncClient flag.
 * Each row's Load parses its columns and registers the row in both static maps. Lookups run the
 * registered file-load callback on first use, unless SetLoaded has already marked the data as
 * present.
 */
using System;
using System.Collections.Generic;
using hcore;

public class Table_Constant : Table
{
    [TableMember(0, true)]
    public int Id;
    [TableMember(1, true)]
    public int Param;
    [TableMember(2, false)]
    public string Value;
    [TableMember(3, false, true)]
    public bool SyncClient;

    private static Dictionary<KeyValuePair<int, int>, Table_Constant> ms_IdParamMap = new Dictionary<KeyValuePair<int, int>, Table_Constant>();
    private static Dictionary<bool, List<Table_Constant>> ms_SyncClientMap = new Dictionary<bool, List<Table_Constant>>();
    private static LoadFileCallback _loadFileCallback;
    private static bool _loaded = false;

    public void Load(List<string> columns)
    {
        try
        {
            // An empty cell leaves its field at the default, and SyncClient is true only for the
            // cell text 1.
            if (columns[0] != "") { Id = Int32.Parse(columns[0]); }
            if (columns[1] != "") { Param = Int32.Parse(columns[1]); }
            Value = columns[2];
            if (columns[3] != "") { SyncClient = Int32.Parse(columns[3]) == 1; }
            // Add throws on a repeated (Id, Param) pair. The catch logs it, and the row never
            // reaches the SyncClient map because that step comes later.
            ms_IdParamMap.Add(new KeyValuePair<int, int>(Id, Param), this);
            if (!ms_SyncClientMap.ContainsKey(SyncClient)) { ms_SyncClientMap.Add(SyncClient, new List<Table_Constant>()); }
            ms_SyncClientMap[SyncClient].Add(this);
        }
        catch (Exception)
        {
            LogSystem<LogicLog>.Error("load ./PublicTables/Constant.txt :" + Id + "failed!");
        }
    }

    public static void SetLoaded()
    {
        _loaded = true;
    }

    /// <summary>
    /// This empties the maps but leaves _loaded as it was, so later lookups do not load again by
    /// themselves.
    /// </summary>
    public static void Clear()
    {
        ms_IdParamMap.Clear();
        ms_SyncClientMap.Clear();
    }

    public static Table_Constant getByKey(int Id, int Param)
    {
        if (!_loaded && _loadFileCallback != null)
        {
            // The flag is set before the callback runs, so a lookup made during loading does not
            // start the load again.
            _loaded = true;
            _loadFileCallback();
        }
        Table_Constant result;
        if (ms_IdParamMap.TryGetValue(new KeyValuePair<int, int>(Id, Param), out result))
        {
            return result;
        }
        return null;
    }

    public static Dictionary<KeyValuePair<int, int>, Table_Constant> getIdParamMap()
    {
        if (!_loaded && _loadFileCallback != null)
        {
            _loaded = true;
            _loadFileCallback();
        }
        return ms_IdParamMap;
    }

    public static List<Table_Constant> getListBySyncClient(bool key)
    {
        if (!_loaded && _loadFileCallback != null)
        {
            _loaded = true;
            _loadFileCallback();
        }
        List<Table_Constant> result;
        if (ms_SyncClientMap.TryGetValue(key, out result))
        {
            return result;
        }
        // A missing key returns a fresh empty list, not a shared one.
        return new List<Table_Constant>();
    }

    public static Dictionary<bool, List<Table_Constant>> SyncClientMap
    {
        get
        {
            // Unlike the other accessors, this tests for an empty map instead of _loaded. It
            // therefore calls the callback every time the map is empty, and it never sets _loaded.
            if (ms_SyncClientMap.Count == 0 && _loadFileCallback != null)
            {
                _loadFileCallback();
            }
            return ms_SyncClientMap;
        }
    }

    public static void SetLoadFileCallback(LoadFileCallback callback)
    {
        // += chains callbacks, so every registration adds another load that runs on first use.
        _loadFileCallback += callback;
    }
}
