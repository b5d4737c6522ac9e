/*
 * Exposes a named field of another variable's current value, reading and writing it by reflection.
 * Reads return null and writes do nothing while the source variable, field or the source's value
 * is null.
 */
using UnityEngine;
using System;

public class VariableFieldVariable : ScriptVariable
{
    [ReadOnly]
    public string field;
    public ScriptVariable variable;

    public override object getValue()
    {
        if (variable == null)
            return null;
        if (field == null)
            return null;
        if (variable.getValue() == null)
            return null;
        // The source value is fetched again here for the access itself.
        return ScriptableUtils.getObjFieldValue(variable.getValue(), field);
    }

    public override void setValue(object value)
    {
        if (variable == null)
            return;
        if (field == null)
            return;
        if (variable.getValue() == null)
            return;
        ScriptableUtils.setObjFieldValue(variable.getValue(), field, value);
    }

    public override System.Type getType()
    {
        if (variable == null || variable.getType() == null)
        {
            LogError("");
            return null;
        }
        // Uses the source's declared type, so the field type is known even when the source's value
        // is null.
        var fieldInfo = ScriptableUtils.getFieldType(variable.getType(), field);
        if (fieldInfo == null)
        {
            LogError("");
            return null;
        }
        return fieldInfo.FieldType ;
    }
}
