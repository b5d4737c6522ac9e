/*
 * Loads a CSV table from Data/ plus tableName into ScriptTable rows keyed by one or two columns,
 * with optional grouping by up to two index columns. Awake creates the loader and registers the
 * instance in the static AllTables under tableName. Rows are read lazily, on the first getById
 * while DataMap is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class CsvTableVariable : ScriptVariable
{
    [ReadOnly]
    public string tableName;

    [ReadOnly]
    public int key1Index;

    /// <summary>
    /// Column positions; -1 turns off the second key or the matching index map.
    /// </summary>
    [ReadOnly]
    public int key2Index = -1;

    [ReadOnly]
    public int index1Index = -1;
    
    [ReadOnly]
    public int index2Index = -1;

    public Dictionary<string, ScriptTable> DataMap = new Dictionary<string, ScriptTable>();
    public Dictionary<string, List<ScriptTable>> Index1Map = new Dictionary<string, List<ScriptTable>>();
    public Dictionary<string, List<ScriptTable>> Index2Map = new Dictionary<string, List<ScriptTable>>();

    public static Dictionary<string, CsvTableVariable> AllTables = new Dictionary<string, CsvTableVariable>();

    private class CsvTable : BaseCsvConfig<ScriptTable>
    {
        private CsvTableVariable _csvTable;
        public CsvTable(CsvTableVariable csvTable, string filename) : base(filename)
        {
            _csvTable = csvTable;
        }

        /// <summary>
        /// Forwards each parsed row's columns to Load.
        /// </summary>
        protected override void LoadData(List<string> records)
        {
            _csvTable.Load(records);
        }
    }

    private CsvTable _config;

    protected void Awake()
    {
        _config = new CsvTable(this, "Data/" + tableName);
        // A second instance with the same tableName makes Add throw.
        AllTables.Add(tableName, this);
    }

    public void Load(List<string> columns)
    {
        var scriptTable = new ScriptTable();
        scriptTable.Load(columns);

        // Example: key columns '7' and '3' give the key '7:3'; with key2Index at -1 the key is
        // just '7'.
        string key = columns[key1Index];
        if (key2Index != -1)
            key += ":" + columns[key2Index];

        // A duplicate key makes Add throw.
        DataMap.Add(key, scriptTable);

        if (index1Index != -1)
        {
            if (!Index1Map.TryGetValue(columns[index1Index], out var list))
            {
                list = new List<ScriptTable>();
                Index1Map.Add(columns[index1Index], list);
            }

            list.Add(scriptTable);
        }

        if (index2Index != -1)
        {
            if (!Index2Map.TryGetValue(columns[index2Index], out var list2))
            {
                list2 = new List<ScriptTable>();
                Index2Map.Add(columns[index2Index], list2);
            }

            list2.Add(scriptTable);
        }
    }

    public ScriptTable getById(string key1, string key2)
    {
        string key = key1;
        if (!string.IsNullOrEmpty(key2))
            key = key1 + ":" + key2;

        // Loading happens here, so lookups work without an explicit load; if loading yields no
        // rows, it is attempted again on the next call.
        if (DataMap.Count == 0)
            _config.LoadSync();

        if (DataMap.TryGetValue(key, out var ret))
            return ret;
        return null;
    }
}
