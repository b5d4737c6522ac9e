/*
 * Script action tied to a module event id. When the event arrives it copies named fields of the
 * event into script variables, then runs every handler action in order; run directly, it only runs
 * the handlers. It registers in Awake and unregisters in OnDestroy, both keyed by eventType, so
 * changing eventType after Awake leaves the old registration in place.
 */
using FrameWork.Event;
using UnityEngine;

public class EventHandle : ScriptAction
{
    [System.Serializable]
    public struct Param
    {
        public string dataType;
        public string name;
        public ScriptVariable variable;
    }
    public ScriptAction[] handles;
    [ReadOnly]
    public string eventName;
    [ReadOnly]
    public uint eventType;
    [ReadOnly]
    public Param[] funcParams;
    protected void Awake()
    {
        EventManager.RegisterModuleEventHandler(eventType, OnEventHandle);
    }
    protected void OnDestroy()
    {
        EventManager.RemoveModuleEventHandler(eventType, OnEventHandle);
    }
    void OnEventHandle(ModuleEvent t)
    {
        foreach (var i in funcParams)
        {
            if (i.variable == null)
            {
                continue;
            }
            if(string.IsNullOrEmpty(i.name))
            {
                continue;
            }
            // A null field value skips the param, so its variable keeps its previous value.
            object o = ScriptableUtils.getObjFieldValue(t, i.name);
            if(o == null)
            {
                continue;
            }
            i.variable.setValue(o);
        }
        foreach (var h in handles)
        {
            h.Run();
        }
    }
    protected override void RunImp()
    {
        foreach(var h in handles)
        {
            h.Run();
        }
    }
}
