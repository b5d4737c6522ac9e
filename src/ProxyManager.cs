/*
 * Singleton registry mapping interface names to ProxyVariables; registering a name again
 * overwrites the earlier entry, and GetProxy returns null for unknown names.
 */
using System.Collections.Generic;

public class ProxyManager : Singleton<ProxyManager>
{
    public void RegistryProxy(string interfaceName, ProxyVariable variable)
    {
        _proxys[interfaceName] = variable;
    }

    public ProxyVariable GetProxy(string interfaceName)
    {
        ProxyVariable ret = null;
        _proxys.TryGetValue(interfaceName, out ret);
        return ret;
    }

    private Dictionary<string, ProxyVariable> _proxys = new Dictionary<string, ProxyVariable>();
}
