using System.Collections.Generic;

public class GetTableFunc : ScriptAction
{
    [ReadOnly]
    public string tableName;
    public ScriptVariable key1;
    public ScriptVariable key2;
    public TableVariable table;
    protected override void RunImp()
    {
        CsvTableVariable tableVariable;
        if (CsvTableVariable.AllTables.TryGetValue(tableName, out tableVariable))
        {
            // key1 must be set; key2 is optional and defaults to an empty string.
            string k1 = key1.getValue().ToString();
            string k2 = "";
            if (key2 != null)
            {
                k2 =key2.getValue().ToString();
            }
            table.setValue(tableVariable.getById(k1, k2));
        }
    }
}
public class GetTableDataMapFunc : ScriptAction
{
    [ReadOnly]
    public string tableName;
    public DictionaryVariable dictionary;
    protected override void RunImp()
    {
        CsvTableVariable tableVariable;
        if (CsvTableVariable.AllTables.TryGetValue(tableName, out tableVariable))
        {
            // getById loads the table if no lookup has loaded it yet.
            tableVariable.getById("", "");
            // The whole data map is written to the dictionary field, as the untyped map it holds.
            var map = new Dictionary<object, object>();
            foreach (var pair in tableVariable.DataMap)
                map.Add(pair.Key, pair.Value);
            dictionary.setValue(map);
        }
    }
}
