/*
 * Script actions that each set one axis of a transform's local scale from a float variable,
 * keeping the other two axes unchanged.
 */
using UnityEngine;

public class SetLocalScaleXFunc : ScriptAction
{
    public Transform trans;
    public ScriptVariable value;
    protected override void RunImp()
    {
        if(trans == null)
        {
            return;
        }
        if(value == null)
        {
            return;
        }
        // Only a variable whose declared type is float is used; an int or double variable is
        // ignored, since the (float) cast unboxes and would throw for those.
        if(value.getType() != typeof(float))
        {
            return;
        }
        // With a scale of (1, 2, 3) and a value of 5, the result is (5, 2, 3).
        trans.localScale = new Vector3((float)value.getValue(), trans.localScale.y, trans.localScale.z);
    }
}
public class SetLocalScaleYFunc : ScriptAction
{
    public Transform trans;
    public ScriptVariable value;
    protected override void RunImp()
    {
        if (trans == null)
        {
            return;
        }
        if (value == null)
        {
            return;
        }
        if (value.getType() != typeof(float))
        {
            return;
        }
        trans.localScale = new Vector3(trans.localScale.x, (float)value.getValue(),trans.localScale.z);
    }
}
public class SetLocalScaleZFunc : ScriptAction
{
    public Transform trans;
    public ScriptVariable value;
    protected override void RunImp()
    {
        if (trans == null)
        {
            return;
        }
        if (value == null)
        {
            return;
        }
        if(value.getType() != typeof(float))
        {
            return;
        }
        trans.localScale = new Vector3(trans.localScale.x, trans.localScale.y, (float)value.getValue());
    }
}
