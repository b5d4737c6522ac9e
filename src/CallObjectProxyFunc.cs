/*
 * Looks up the proxy registered under interfaceName and runs its function with the matching
 * methodId, passing funcParams and callback. It does nothing if either lookup finds nothing.
 */
using UnityEngine;

public class CallObjectProxyFunc : ScriptAction
{
    [ReadOnly]
    public string interfaceName;

    [ReadOnly]
    public int methodId;

    [ReadOnly]
    public ProxyFunctionParam[] funcParams;

    public ScriptAction callback;

    protected override void RunImp()
    {
        ProxyVariable proxy = ProxyManager.instance.GetProxy(interfaceName);
        if (proxy != null)
        {
            ProxyFunction proxyFunc = proxy.getFunctionByIndex(methodId);
            if (proxyFunc != null)
                proxyFunc.Run(funcParams, callback);
        }
    }
}
