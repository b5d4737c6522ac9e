/*
 * Reads column index of the referenced TableVariable's row, converted by ScriptTable.Get to the
 * type named by dataType; an out-of-range index gives null.
 */
using System;

public class TableFieldVariable : ScriptVariable
{
    public TableVariable table;

    [ReadOnly]
    public int index;

    public override object getValue()
    {
        return table.table.Get(index, getType());
    }

    public override Type getType()
    {
        if (string.IsNullOrEmpty(dataType))
            return null;
        return ScriptableUtils.GetTypeByName(dataType);
    }
}
