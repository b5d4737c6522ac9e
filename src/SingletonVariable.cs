/*
 * Resolves a singleton through a static instance or Instance property of the type named by
 * dataType, caching the first non-null result.
 */
using System;

public class SingletonVariable : ScriptVariable
{
    private object obj;

    public override object getValue()
    {
        if (obj != null)
            return obj;

        // Type.GetType needs an assembly-qualified name for types outside the calling assembly and
        // mscorlib.
        Type type = Type.GetType(dataType);
        if (type != null)
        {
            obj = ScriptableUtils.getStaticPropertyValue(type, "instance");
            if (obj == null)
                obj = ScriptableUtils.getStaticPropertyValue(type, "Instance");
        }
        return obj;
    }

    public override Type getType()
    {
        if (string.IsNullOrEmpty(dataType))
            return null;
        return Type.GetType(dataType);
    }
}
