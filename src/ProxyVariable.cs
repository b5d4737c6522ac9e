/*
 * Wraps an ObjectProxy for one remote interface. Each enabled instance subscribes to the static
 * CreateProxysCallback. Invoking that callback with a factory builds every subscribed proxy and
 * registers it in ProxyManager under interfaceName, where CallObjectProxyFunc looks it up.
 */
using UnityEngine;
using hcore;

public class ProxyVariable : ScriptVariable
{
    public ObjectProxy proxy;

    [ReadOnly]
    public string interfaceName;

    [ReadOnly]
    public int serviceType;

    [ReadOnly]
    public ProxyFunction []functions;

    public delegate ObjectProxy CreateProxyMethod(int serviceType, string interfaceName);

    public delegate void CreateProxys(CreateProxyMethod method);
    static public CreateProxys CreateProxysCallback;

    protected void OnEnable()
    {
        CreateProxysCallback += CreateProxy;
    }

    protected void OnDisable()
    {
        CreateProxysCallback -= CreateProxy;
    }

    private void CreateProxy(CreateProxyMethod method)
    {
        proxy = method(serviceType, interfaceName);
        // A later registration for the same interfaceName replaces this one.
        ProxyManager.instance.RegistryProxy(interfaceName, this);
    }

    /// <summary>
    /// Linear search by methodId; returns the first match, or null if none matches.
    /// </summary>
    public ProxyFunction getFunctionByIndex(int index)
    {
        foreach (var func in functions)
        {
            if (func.methodId == index)
                return func;
        }
        return null;
    }

    public override object getValue()
    {
        return proxy;
    }
}
