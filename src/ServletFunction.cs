/*
 * Script action that runs func when invoked and lists the parameters whose variables receive
 * decoded servlet arguments.
 */
using UnityEngine;

public class ServletFunction : ScriptAction
{
    public ScriptAction func;

    [ReadOnly]
    public int methodId;

    [ReadOnly]
    public ServletFunctionParam []functionParams;

    protected override void RunImp()
    {
        func.Run();
    }

    /// <summary>
    /// Linear search by index; returns the first match, or null if none matches.
    /// </summary>
    public ServletFunctionParam getParamByIndex(int index)
    {
        foreach (var p in functionParams)
        {
            if (p.index == index)
                return p;
        }
        return null;
    }
}
