/*
 * Base for a named script value with a type label. getValue and getType return null and setValue
 * does nothing here; they are virtual so subclasses can supply them.
 */
using System;


using UnityEngine;
using CoreSpace;
using hcore;




public class ScriptVariable : MonoBehaviour
{
    public string name;
	[ReadOnly]
    public string dataType;

    public bool debug;

    public virtual object getValue()
    {

        return null;
    }

    public virtual void setValue(object obj)
    {

    }

    public virtual Type getType()
    {
        return null;
    }

    public void LogError(string err = "")
    {
        // For name hp on object C under root R, the key becomes hp/TypeName/C/R.
        string key = name + "/" + GetType().Name;
        for (Transform t = transform; t != null; t = t.parent)
        {
            key += "/";
            key += t.gameObject.name;
        }

        LogSystem<FrameworkLog>.Error("【" + key + "】" + err);
    }
}
