/// <summary>
/// A script variable holding one value of T.
/// </summary>
public class CommonVariable<T> : ScriptVariable
{
	public T value;

	public override object getValue()
	{
		return value;
	}

	public override void setValue(object obj)
	{
		value = (T)obj;
	}

	public override System.Type getType()
	{
		return typeof(T);
	}
}
