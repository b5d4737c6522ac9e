/// <summary>
/// Holds an object array as a script variable; getType resolves the declared dataType by name, or
/// returns null when dataType is unset.
/// </summary>
public class ArrayVariable : ScriptVariable
{
    public override object getValue()
	{
		return datas;
	}
	
	public override void setValue(object value)
	{
		datas = (object[]) value;
	}

    public override System.Type getType()
    {
        if (string.IsNullOrEmpty(dataType))
            return null;
        return ScriptableUtils.GetTypeByName(dataType);
    }

    public object[] datas;
}
