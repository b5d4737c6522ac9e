/*
 * Keeps a static registry of table configs and starts an asynchronous load of all of them. The
 * completion callback runs when the number of finished loads reaches the number of configs.
 * reloadAll clears and reloads every config type whose config asks for a reload.
 */
using hcore;
using System.Collections.Generic;
using System;
using System.Reflection;

public class TableManager
{
    public static List<Type> TableTypes
    {
        get
        {
            var result = new List<Type>();
            foreach (var c in configs)
            {
                // Only configs whose exact type is a constructed BaseCsvConfig<T> count, and the
                // row type T is what gets reported. Subclasses of it do not match.
                if (c.GetType().IsGenericType && c.GetType().GetGenericTypeDefinition() == typeof(BaseCsvConfig<>))
                {
                    result.Add(c.GetType().GetGenericArguments()[0]);
                }
            }

            return result;
        }
    }

    public static List<IBaseCsvConfig> configs = new List<IBaseCsvConfig>();

    public static void AddTable(IBaseCsvConfig config)
    {
        configs.Add(config);
    }

    private static int _loadCount = 0;

    public static void Init(Action doneCallback)
    {
        loadAll(doneCallback);
    }

    private static void loadAll(Action doneCallback)
    {
        Action<bool> loadAsyncCallback = (ret) =>
        {
            // The success flag is not checked, so a failed load also counts toward completion. The
            // counter is never reset between Init calls.
            _loadCount++;
            if (_loadCount >= configs.Count)
            {
                try
                {
                    // An exception from the completion callback is logged and does not reach the
                    // loader that invoked this callback.
                    doneCallback();
                }
                catch (Exception ex)
                {
                    LogSystem<LogicLog>.Error("{0}", ex);
                }
            }
        };

        foreach (var c in configs)
        {
            c.LoadAsync(loadAsyncCallback);
        }
    }

    public static void reloadAll()
    {
        var handled = new List<Type>();
        foreach (var toReload in configs)
        {
            // The handled list makes sure each config type is cleared and reloaded only once, even
            // when several configs share that type. Reloads pass a null callback, so they leave
            // _loadCount alone.
            if (!handled.Contains(toReload.GetType()) && toReload.IsToReload())
            {
                toReload.Clear();
                handled.Add(toReload.GetType());

                foreach (var c in configs)
                {
                    if (c.GetType() == toReload.GetType())
                    {
                        c.LoadAsync(null);
                    }
                }
            }
        }
    }
}
