/*
 * Holds a Dictionary<object, object> as a script variable; setValue casts, so any other non-null
 * type throws, and getType resolves dataType by name.
 */
using System.Collections.Generic;

public class DictionaryVariable : ScriptVariable
{
    public override object getValue()
	{
		return datas;
	}
	
	public override void setValue(object value)
	{
		datas = (Dictionary<object, object>) value;
	}
	
    public override System.Type getType()
    {
        if (string.IsNullOrEmpty(dataType))
            return null;
        return ScriptableUtils.GetTypeByName(dataType);
    }

    public Dictionary<object, object> datas;
}
