/*
 * Holds one ScriptTable row and records its table type name in dataType as the ScriptTable full
 * name followed by the name wrapped in '#' marks. The CsvTableVariable of the same table is found
 * from that name.
 */
using System;

public class TableVariable : ScriptVariable
{
    public ScriptTable table;

    private CsvTableVariable _csvTable;

    public CsvTableVariable csvTable
    {
        get
        {
            // Only a found table is cached; while the lookup fails, it is retried on each access.
            if (_csvTable == null && !string.IsNullOrEmpty(GetTableName()))
                CsvTableVariable.AllTables.TryGetValue(GetTableName(), out _csvTable);
            return _csvTable;
        }
    }

    public string GetTableTypeName()
    {
        if (dataType.Length == 0)
            return "";
        return dataType.Substring(typeof(ScriptTable).FullName.Length + 1, dataType.Length - typeof(ScriptTable).FullName.Length - 2);
    }

    public string GetTableName()
    {
        string str = GetTableTypeName();
        if (str.Length == 0)
            return "";
        // Drops the first six characters of the type name, so ABCDEFItem gives Item; a name
        // shorter than six characters throws.
        return str.Substring(6, str.Length - 6);
    }

    static public string GetTableVariableTypeName(Type tableType)
    {
        return typeof(ScriptTable).FullName + "#" + tableType.Name + "#";
    }

    public void SetTableName(Type tableType)
    {
        dataType = typeof(ScriptTable).FullName + "#" + tableType.Name + "#";
    }

    public override object getValue()
    {
        return table;
    }

    public override void setValue(object data)
    {
        this.table = (ScriptTable) data;
    }

    public override Type getType()
    {
        return typeof(ScriptTable);
    }
}
