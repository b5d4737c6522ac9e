/*
 * Component holding one event parameter's type name, name and target variable.
 */
using UnityEngine;

public class EventHandleParam : MonoBehaviour
{
    [ReadOnly]
    public string dataType;
    [ReadOnly]
    public string name;
    public ScriptVariable variable;
}
