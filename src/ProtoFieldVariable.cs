/*
 * Reads and writes the field at position index of the object held by a ProtoVariable, using
 * index-based reflection from ScriptableUtils. When that object is null, every member returns null
 * or does nothing, and logs an error unless enableNullValue is set. getType reports the field's
 * declared type, not the runtime type of its value.
 */
using System;

public class ProtoFieldVariable : ScriptVariable
{
    public bool enableNullValue;
    public ProtoVariable data;

    [ReadOnly]
    public int index;

    public override object getValue()
    {
        if (data.data == null)
        {
            if (!enableNullValue)
                LogError("null ProtoVariable value");
            return null;
        }

        return ScriptableUtils.getObjIndexValue(data.data, index);
    }

    public override void setValue(object obj)
    {
        if (data.data == null)
        {
            if (!enableNullValue)
                LogError("null ProtoVariable value");
            return;
        }

        ScriptableUtils.setObjIndexValue(data.data, index, obj);
    }

    public override Type getType()
    {
        if (data.data == null)
        {
            if (!enableNullValue)
                LogError("null ProtoVariable value");
            return null;
        }

        return ScriptableUtils.getFieldType(data.data.GetType(), index).FieldType;
    }
}
