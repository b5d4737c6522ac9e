/*
 * Binds one wire field index of a servlet call to its receiving variable.
 */
using UnityEngine;

public class ServletFunctionParam : MonoBehaviour
{
    [ReadOnly]
    public string dataType;

    [ReadOnly]
    public int index;

    public ScriptVariable variable;
}
