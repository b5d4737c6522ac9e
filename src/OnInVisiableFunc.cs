/*
 * Runs the linked action when OnInVisiable is invoked, if set.
 */
using UnityEngine;

public class OnInVisiableFunc : ScriptAction
{
    public ScriptAction action;

    protected void OnInVisiable()
    {

        if (action)
        {
            action.Run();
        }


    }
}
