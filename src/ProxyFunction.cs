/*
 * Performs one remote call through the owning ProxyVariable's ObjectProxy. Run packs the input
 * params into an AsyncCall, sends it with OutGoing, then waits up to timeout. On success, the
 * ScriptCall copies each out param back into its variable and then runs the callback action.
 */
using UnityEngine;
using hcore;
using UnityEngine.Assertions;

public class ProxyFunction : MonoBehaviour
{
    public class ScriptCall : AsyncCall
    {
        public Callback onSuccess;
        public override void NotifyReady()
        {
            if (onSuccess != null)
                onSuccess();
        }
    }
    public ProxyVariable proxy;

    [ReadOnly]
    public string methodName;

    [ReadOnly]
    public int methodId;

    [ReadOnly]
    public bool oneway;

    [ReadOnly]
    public int timeout;

    public void Run(ProxyFunctionParam [] functionParams, ScriptAction callback)
    {
        var call = new ScriptCall();
        call.Init((ushort)methodId, oneway, (e) => {
        });
        call.onSuccess = () => {
            foreach (var p in functionParams)
            {
                if (p.isOut)
                {
                    Get(p);
                }
            }
            if (callback != null)
                callback.Run();
        };
        // The count covers all params, in and out, although only the inputs are set here.
        call.SetCount(functionParams.Length);
        foreach (var p in functionParams)
        {
            if (!p.isOut)
                Set(p);
        }

        var method = new Method(methodName, (ushort)methodId, oneway, timeout);
        proxy.proxy.OutGoing(method, call);
        call.WaitTimeout(timeout);

        // These local functions capture call, so they read and write only this invocation's call.
        void Set(ProxyFunctionParam p)
        {
            call.Set(p.index, p.variable.getValue());
        }

        void Get(ProxyFunctionParam p)
        {
            p.variable.setValue(call.Get(p.index, p.variable.getType()));
        }
    }
}
