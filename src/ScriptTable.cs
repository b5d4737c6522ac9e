using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using hcore;

/// <summary>
/// One table row kept as raw string columns. Each cell is parsed from JSON when it is read.
/// </summary>
public class ScriptTable : Table
{
    private List<string> columns;

    public void Load(List<string> columns)
    {
        // A copy: the parser refills the same list for every line.
        this.columns = new List<string>(columns);
    }

    public object Get(int index, Type type)
    {
        // An out-of-range index returns null instead of throwing.
        if (index < 0 || index >= columns.Count)
            return null;
        object obj = null;
        Serializer.FromJson(columns[index], type, ref obj);
        return obj;
    }
}
