/*
 * Boolean script variables for comparisons: equality of two variables, and null and not-null tests
 * of one. A missing operand, or operands whose declared types differ, is logged and gives false,
 * except in EqualNullVariable, where a missing operand gives true.
 */
using System;
using UnityEngine;

public class EqualVariable:ScriptVariable
{
    public ScriptVariable lhs;
    public ScriptVariable rhs;
    public override object getValue()
    {
        if(lhs == null)
        {
            LogError("null data!");
            return false;
        }
        if(rhs == null)
        {
            LogError("null data!");
            return false;
        }

        if(lhs.getType() != rhs.getType())
        {
            LogError("invalid data type!");
            return false;
        }
        // Two null values compare equal and a single null is unequal. Otherwise Equals on the left
        // value decides, so two int variables holding 3 give true. Each operand's getValue may be
        // called twice.
        if(lhs.getValue() == null)
        {
            if(rhs.getValue() == null)
            {
                return true;
            }
            return false;
        }
        else
        {
            if (rhs.getValue() == null)
            {
                return false;
            }
            return lhs.getValue().Equals(rhs.getValue());
        }
    }

    public override Type getType()
    {
        return typeof(bool);
    }
}

/// <summary>
/// A missing data variable counts as null and gives true, after logging.
/// </summary>
public class EqualNullVariable : ScriptVariable
{
    public ScriptVariable data;
    public override object getValue()
    {
        if (data == null)
        {
            LogError("null data!");
            return true;
        }

        return data.getValue() == null;
    }

    public override Type getType()
    {
        return typeof(bool);
    }
}

/// <summary>
/// A missing data variable gives false, after logging.
/// </summary>
public class NotEqualNullVariable : ScriptVariable
{
    public ScriptVariable data;
    public override object getValue()
    {
        if (data == null)
        {
            LogError("null data!");
            return false;
        }

        return data.getValue() != null;
    }

    public override Type getType()
    {
        return typeof(bool);
    }
}
