/*
 * The singleton bases keep the most recently awakened component of type T in a static field, and
 * other code reaches it through instance. Two empty marker components are also declared.
 */
using UnityEngine;
using hcore;

/// <summary>
/// 泛型化的静态单例MonoBehaviour
/// </summary>
/// <typeparam name="T"></typeparam>
public class SingletonMonoBehavior<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;
    public static T instance
    {
        get
        {
            return _instance;
        }
    }

    protected void Awake()
    {
        // Each Awake overwrites the field, so when there are several instances the last one to
        // awake wins. Before any Awake runs, instance is null.
        _instance = this as T;
    }
}

public class SingletonUIMonoBehavior<T> : UIMonoBehaviour where T : UIMonoBehaviour
{
    private static T _instance;
    public static T instance
    {
        get
        {
            return _instance;
        }
    }

    protected void Awake()
    {
        _instance = this as T;
    }
}

/// <summary>
/// 场景中的对象要提前加载资源started 的时候激活
/// </summary>
public class ActivateWhenLoad : MonoBehaviour
{

}

/// <summary>
/// 场景中的激活状态保持到退出游戏
/// </summary>
public class KeepActiveOnLoad : MonoBehaviour
{
}
