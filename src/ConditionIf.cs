/*
 * Runs every Yes action in order when Condition's value is true, and every No action otherwise;
 * with no Condition it does nothing, and a value that is not a bool makes the cast throw.
 */
using UnityEngine;

public class ConditionIf : ScriptAction
{

    public ScriptVariable Condition;
    public ScriptAction[] Yes;
    public ScriptAction[] No;
    protected override void RunImp()
    {
        if (Condition == null)
            return;

        if ((bool)Condition.getValue())
        {
            foreach (ScriptAction action in Yes)
            {
                action.Run();
            }
        }
        else
        {
            foreach (ScriptAction action in No)
            {
                action.Run();
            }
        }
    }


}
