/*
 * Calls every script function registered under eventName, through the function manager.
 */
using UnityEngine;

public class CallScriptFunc : ScriptFunction
{
	[ReadOnly]
	public string eventName;

	[ReadOnly]
	public ScriptFunctionParam[] eventParams;

    protected override void RunImp()
    {

		ScriptFunctionManager.instance.Call(this);      
    }
}
