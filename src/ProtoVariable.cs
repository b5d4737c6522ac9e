/*
 * Holds any object; its reported type is the runtime type of the current value, or null when
 * empty.
 */
using System;

public class ProtoVariable : ScriptVariable
{
    public object data;

    public override object getValue()
    {
        return data;
    }

    public override void setValue(object data)
    {
        this.data = data;
    }

    public override Type getType()
    {
        return data == null ? null : data.GetType();
    }
}
