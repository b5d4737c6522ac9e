/*
 * Reads and writes a static field, named by field, on the type named by dataType, using
 * ScriptableUtils reflection with a null instance. Every member first checks dataType, the
 * resolved type and field. Any failure logs an empty error and yields null or leaves the field
 * unchanged.
 */
using System;

public class StaticFieldVariable : ScriptVariable
{
    public override object getValue()
    {
        if (string.IsNullOrEmpty(dataType))
        {
            LogError("");
            return null;
        }
        Type type = ScriptableUtils.GetType(dataType);
        if (type == null)
        {
            LogError("");
            return null;
        }

        if (string.IsNullOrEmpty(field))
        {
            LogError("");
            return null;
        }

        // Passing null as the instance selects the static field of type.
        return ScriptableUtils.getObjFieldValue(null, type, field);
    }

    public override void setValue(object value)
    {
        if (string.IsNullOrEmpty(dataType))
        {
            LogError("");
            return;
        }

        Type type = ScriptableUtils.GetType(dataType);
        if (type == null)
        {
            LogError("");
            return;
        }

        if (string.IsNullOrEmpty(field))
        {
            LogError("");
            return;
        }

        ScriptableUtils.setObjFieldValue(null, type, field, value);
    }

    public override Type getType()
    {
        if (string.IsNullOrEmpty(dataType))
        {
            LogError("");
            return null;
        }

        // Unlike getValue and setValue, this checks field before it resolves the type.
        if (string.IsNullOrEmpty(field))
        {
            LogError("");
            return null;
        }

        Type type = ScriptableUtils.GetType(dataType);
        if (type == null)
        {
            LogError("");
            return null;
        }

        // Checked here because getType goes on to read FieldType.
        System.Reflection.FieldInfo fieldInfo = ScriptableUtils.getFieldType(type, field);
        if (fieldInfo == null)
        {
            LogError("");
            return null;
        }

        return fieldInfo.FieldType;
    }

    /// <summary>
    /// Name of the static field, used by all three members.
    /// </summary>
    [ReadOnly]
    public string field;
}
