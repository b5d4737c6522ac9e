using UnityEngine;

using CoreSpace;
using hcore;


public class ScriptAction : MonoBehaviour
{
    public string  name;
    public bool debug;

    /// <summary>
    /// The depth counter is static and shared by every action, so it counts nested Run calls across
    /// all scripts.
    /// </summary>
    private static int _calldepth;

    public void Run()
    {
        // The counter goes up before the check and down on both paths, which keeps it balanced
        // when a call is refused. An exception from RunImp takes it down too, then goes on to the
        // caller.
        _calldepth++;
        // Calls beyond depth 100 are logged and skipped, so runaway recursion through chained
        // actions stops.
        if (_calldepth > 100)
        {
            LogError("script call depth > 100!");
        }
        else
        {
            if (debug)
                LogSystem<FrameworkLog>.Info("[Run]name:" + name + " type:" + this.GetType().Name + " path:" + transform.GetFullPath());

            try
            {
                RunImp();
            }
            catch
            {
                _calldepth--;
                throw;
            }
        }
        _calldepth--;
    }


    protected virtual void RunImp()
    {

    }

    public void LogError(string err)
    {
        LogSystem<FrameworkLog>.Error("【Script Error】name:" + name + " type:" + this.GetType().Name + " path:" + transform.GetFullPath() + " error:" + err);
    }


}
