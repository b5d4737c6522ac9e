/*
 * Shared coroutine service reached through a static instance; by default coroutines run on the
 * main application, tags are ignored and KillCoroutines returns 0.
 */
using System.Collections.Generic;

[SingltonClass]
public abstract class BaseCoroutineManager
{
    public static BaseCoroutineManager instance;
    public virtual void RunCoroutine(IEnumerator<float> coroutine, string tag)
    {
        MainApplication.Instance.StartCoroutine(coroutine);
    }

    public virtual int KillCoroutines(string tag)
    {
        return 0;
    }
}
