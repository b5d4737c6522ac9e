/*
 * Binds one proxy call argument slot to a variable; isOut marks values read back.
 */
using UnityEngine;

public class ProxyFunctionParam : MonoBehaviour
{
    [ReadOnly]
    public string dataType;

    [ReadOnly]
    public int index;

    [ReadOnly]
    public bool isOut;

    [ReadOnly]
    public string paramName;

    public ScriptVariable variable;
}
