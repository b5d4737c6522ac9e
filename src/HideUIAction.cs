/*
 * Hides the UI named behaviorName through UIBehavior.HideUI.
 */
using UnityEngine;

public class HideUIAction : ScriptAction
{


	[ReadOnly]
    public string behaviorName;

    protected override void RunImp()
    {
        UIBehavior.HideUI(behaviorName, false);
    }
}
