/*
 * Maps each function name to the ScriptFunction components registered under it, and dispatches
 * CallScriptFunc calls to them. ScriptFunction adds itself in OnEnable and removes itself in
 * OnDisable, so a disabled function receives no calls. For each call, non-out parameters are
 * passed by name into the handler's matching params before it runs, and out parameters are read
 * back from the handler afterwards. Names with no match on either side are skipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class ScriptFunctionManager : Singleton<ScriptFunctionManager>
{
    /// <summary>
    /// Each list keeps registration order; a handler registered twice under one name appears twice
    /// and runs twice per call.
    /// </summary>
    Dictionary<string, List<ScriptFunction>> _handlers = new Dictionary<string, List<ScriptFunction>>();
	public static System.Type ScriptFunctionTypes ;

    public void RegistryHandler(string eventName, ScriptFunction action)
    {
        List<ScriptFunction> handlers = null;
        if (!_handlers.TryGetValue(eventName, out handlers))
        {
            handlers = new List<ScriptFunction>();
            _handlers.Add(eventName, handlers);
        }

        handlers.Add(action);

    }

    public void UnRegistryHandler(string eventName, ScriptFunction action)
    {
        List<ScriptFunction> handlers = null;
        if (_handlers.TryGetValue(eventName, out handlers))
        {
            // Removes a single occurrence, and the emptied list stays in the dictionary.
            handlers.Remove(action);

        }
    }

    /// <summary>
    /// Each handler registered when the call begins runs in registration order: inputs are copied
    /// in, the handler runs, then outputs are copied back.
    /// </summary>
    public void Call(CallScriptFunc call)
    {
        List<ScriptFunction> handlers = null;
        if (_handlers.TryGetValue(call.eventName, out handlers))
        {
            // Looping over a copy lets handlers register or unregister during the call without
            // breaking the loop; such changes apply from the next call.
            foreach (ScriptFunction handler in handlers.ToArray())
            {
                foreach(ScriptFunctionParam callParam in call.eventParams)
                {
                    if(!callParam.isOut)
                    {
                        ScriptFunctionParam handlerParam = handler.getParamByName(callParam.paramName);
                        if(handlerParam != null)
                        {
                            handlerParam.variable.setValue(callParam.variable.getValue());
                        }
                    }
                }

                handler.Run();

                foreach(ScriptFunctionParam callParam in call.eventParams)
                {
                    if(callParam.isOut)
                    {
                        ScriptFunctionParam handlerParam = handler.getParamByName(callParam.paramName);
                        if(handlerParam != null)
                        {
                            callParam.variable.setValue(handlerParam.variable.getValue());
                        }
                    }
                }

            }
        }
    }
}
