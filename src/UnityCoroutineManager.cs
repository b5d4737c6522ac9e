/*
 * Installs a Unity-backed coroutine manager as the shared instance at load; it starts coroutines
 * on the main application and ignores tags.
 */
using System.Collections.Generic;

public class UnityCoroutineManager : BaseCoroutineManager
{
    [InitOnLoad]
    static void Init()
    {
        BaseCoroutineManager.instance = new UnityCoroutineManager();
    }

    public override void RunCoroutine(IEnumerator<float> coroutine, string tag)
    {
        MainApplication.Instance.StartCoroutine(coroutine);
    }
    
    public override int KillCoroutines(string tag)
    {
        return 0;
    }
}
