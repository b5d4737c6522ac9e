/*
 * Script action that builds an event object of the type named by eventName, fills its fields from
 * matching script variables and dispatches it through EventManager. The type and its field list
 * come from ScriptableUtils. A field takes the value of each param with the same name and a
 * non-null variable, so with duplicate names the last one in funcParams wins.
 */
using FrameWork.Event;
using System;
using UnityEngine;

public class DispatchEventAction : ScriptAction
{
    [Serializable]
    public struct Param
    {
        public string dataType;
        public string name;
        public ScriptVariable variable;
    }
    [ReadOnly]
    public string eventName;
    [ReadOnly]
    public uint eventType;
    [ReadOnly]
    public Param[] funcParams;

    protected override void RunImp()
    {
        var type = ScriptableUtils.GetType(eventName);
        if(type == null)
        {
            LogError("");
            return;
            
        }
        var fields = ScriptableUtils.getFields(type);
        object[] para = new object[fields.Count];
        // An event type with a parameterless constructor is built with it; otherwise the argument
        // array is sized to the field count, for a constructor with that many object parameters.
        object arg = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : Activator.CreateInstance(type,para);
        if(arg == null)
        {
            LogError("");
            return;
        }
        // Fields that no param names, or whose param has no variable, keep the value the
        // constructor gave them.
        for(int i = 0; i < fields.Count; ++i)
        {
            for(int j = 0; j <funcParams.Length; ++j)
            {
                if(funcParams[j].name != fields[i].Name)
                {
                    continue;
                }
                if(funcParams[j].variable == null)
                {
                    continue;
                }
                ScriptableUtils.setObjFieldValue(arg, funcParams[j].name, funcParams[j].variable.getValue());
            }
        }
        // The cast throws InvalidCastException if the named type does not derive from ModuleEvent.
        EventManager.DispatchEvent((ModuleEvent)arg);
    }
}
