/*
 * Script actions that set a GameObject's active state, doing nothing when no object is set, and
 * reparent a transform through Expand.SetParent.
 */
using UnityEngine;

public class SetActiveFunc : ScriptAction
{
    public GameObject obj;
    public bool active;
    protected override void RunImp()
    {
        if(obj != null)
        {
            obj.SetActive(active);
        }
    }
}
public class SetParentFunc : ScriptAction
{
    public Transform obj;
    public Transform parent;
    protected override void RunImp()
    {
        Expand.SetParent(obj, parent);
    }
}
