/*
 * A named script function that CallScriptFunc calls can reach: while enabled and with a non-empty
 * funcName, it stays registered with ScriptFunctionManager under that name. Running it runs func.
 * Its functionParams are the slots the manager writes inputs into and reads outputs from, by name.
 */
using UnityEngine;


public class ScriptFunction : ScriptAction
{
    public ScriptAction func;

	[ReadOnly]
    public string funcName;

	[ReadOnly]
	public ScriptFunctionParam[] functionParams;


    protected void OnEnable()
    {
        if (!string.IsNullOrEmpty(funcName))
            ScriptFunctionManager.instance.RegistryHandler(funcName, this);
    }

    protected void OnDisable()
    {
        if (!string.IsNullOrEmpty(funcName))
            ScriptFunctionManager.instance.UnRegistryHandler(funcName, this);
    }

    protected override void RunImp()
    {
        if (func != null)
            func.Run();
    }

	/// <summary>
	/// Linear search in which the first parameter with a matching name wins; returns null when none
	/// matches.
	/// </summary>
	public ScriptFunctionParam getParamByName(string paramName)
	{
		foreach(ScriptFunctionParam param in functionParams)
		{
			if(param.paramName == paramName)
			{
				return param;
			}
		}
		return null;
	}
}
