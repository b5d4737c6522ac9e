/*
 * Reads and writes slot index of the referenced PacketVariable's packet, converting reads to the
 * type named by dataType; with no dataType, Get receives a null type.
 */
using System;

public class PacketFieldVariable : ScriptVariable
{
    public PacketVariable data;

    [ReadOnly]
    public int index;

    public override object getValue()
    {
        return data.data.Get(index, getType());
    }

    public override void setValue(object v)
    {
        data.data.Set(index, v);
    }

    public override Type getType()
    {
        if (string.IsNullOrEmpty(dataType))
            return null;
        return ScriptableUtils.GetTypeByName(dataType);
    }
}
