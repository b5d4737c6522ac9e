using System;
using System.Collections.Generic;

namespace hcore
{
    public delegate void Callback();

    /// <summary>
    /// The core system: started by MainLogic.InitApp, updated every frame, stopped with the app.
    /// </summary>
    public class System
    {
        private static System _instance = new System();
        public static System Instance { get { return _instance; } }

        public void Init(string name)
        {
        }

        public void Update()
        {
        }

        public void Stop()
        {
        }
    }

    public class Method
    {
        public string name;
        public ushort id;
        public bool oneway;
        public int timeout;

        public Method(string name, ushort id, bool oneway, int timeout)
        {
            this.name = name;
            this.id = id;
            this.oneway = oneway;
            this.timeout = timeout;
        }
    }

    public class AsyncCall
    {
        public void Init(ushort methodId, bool oneway, Action<Exception> onError)
        {
            throw new NotImplementedException();
        }

        public void SetCount(int count)
        {
            throw new NotImplementedException();
        }

        public void Set(int index, object value)
        {
            throw new NotImplementedException();
        }

        public object Get(int index, Type type)
        {
            throw new NotImplementedException();
        }

        public void WaitTimeout(int timeout)
        {
            throw new NotImplementedException();
        }

        public virtual void NotifyReady()
        {
        }
    }

    public class ObjectProxy
    {
        public void OutGoing(Method method, AsyncCall call)
        {
            throw new NotImplementedException();
        }
    }

    public class ObjectServlet
    {
        public delegate void ProcessMethod(NetInStream ins, NetOutStream os, int methodId, byte serviceType);
        public ProcessMethod process;
    }
}
