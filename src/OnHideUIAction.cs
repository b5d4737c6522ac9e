/*
 * When run, runs each action in notify, in array order.
 */
using UnityEngine;

public class OnHideUIAction : ScriptAction
{
    public ScriptAction[] notify;

    protected override void RunImp()
    {
        foreach (ScriptAction action in notify)
        {
            action.Run();
        }

    }
}
