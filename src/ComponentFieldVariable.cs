/*
 * Exposes one named field of a MonoBehaviour as a script variable, reading and writing it by
 * reflection through ScriptableUtils. Reads return null and writes are ignored while component or
 * field is null.
 */
using System;
using UnityEngine;

public class ComponentFieldVariable : ScriptVariable
{
    [ReadOnly]
    public string field;
    public MonoBehaviour component;

    public override object getValue()
    {
        if (component == null)
            return null;
        if (field == null)
            return null;
        return ScriptableUtils.getObjFieldValue(component, field);
    }

    public override void setValue(object value)
    {
        if (component == null)
            return;
        if (field == null)
            return;
        ScriptableUtils.setObjFieldValue(component, field, value);
    }

    public override Type getType()
    {
        return ScriptableUtils.getFieldType(component.GetType(), field).FieldType;
    }
}
