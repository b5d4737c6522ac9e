/*
 * Runs the linked action when OnVisiable is invoked, if set.
 */
using UnityEngine;

public class OnVisiableFunc : ScriptAction
{
    public ScriptAction action;

    protected void OnVisiable()
    {
        if (action)
        {
            action.Run();
        }


    }
}
