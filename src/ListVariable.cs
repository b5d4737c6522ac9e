/*
 * Holds a List<object> as a script variable; setValue casts, so any other non-null type throws,
 * and getType resolves dataType by name.
 */
using System.Collections.Generic;

public class ListVariable : ScriptVariable
{
    public override object getValue()
    {
        return datas;
    }

    public override void setValue(object value)
    {
        datas = (List<object>) value;
    }

    public override System.Type getType()
    {
        if (string.IsNullOrEmpty(dataType))
            return null;
        return ScriptableUtils.GetTypeByName(dataType);
    }

    public List<object> datas;
}
