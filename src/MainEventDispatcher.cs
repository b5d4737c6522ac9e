/*
 * Declares several small event classes, each built with a null sender, and EventManager, the
 * singleton that routes events. EventManager holds two registries: typed handlers keyed by the
 * event class's hash code, and module handlers keyed by hcore.Hash.hash of the class's short name
 * or by a caller-chosen uint. Dispatch runs the typed handlers first and the module handlers
 * second, so one event can reach both. The static methods only forward to the singleton instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FrameWork.Event;
using UnityEngine;
using hcore;

// 内部用的事件，不应该暴露
public class E_ShowLoadingUI : ModuleEvent
{
    public bool show;
    public float progress;
    public float maxProgress;
    public string text;

    /// <summary>
    /// A plain data holder: the flag, progress, maximum and text are stored as given, with no check
    /// between progress and maximum.
    /// </summary>
    public E_ShowLoadingUI(bool show, float progress, float maxProgress, string text) : base(null)
    {
        this.show = show;
        this.progress = progress;
        this.maxProgress = maxProgress;
        this.text = text;
    }
}

public class E_AppStoped : ModuleEvent
{
    public E_AppStoped() : base(null)
    {

    }
}

public class E_CheckShowJoyStick : ModuleEvent
{
    /// <summary>
    /// show starts true and is a public field, so any handler receiving this event object can
    /// change it.
    /// </summary>
    public bool show = true;

    public E_CheckShowJoyStick() : base(null)
    {

    }
}

public class E_ShowJoyStick : ModuleEvent
{
    public E_ShowJoyStick() : base(null)
    {

    }
}

public class E_HideJoyStick : ModuleEvent
{
    public E_HideJoyStick() : base(null)
    {

    }
}

public class E_ObjectReady : ModuleEvent
{
    public E_ObjectReady() : base(null)
    {

    }
}

public class E_StopContinueHandleError : ModuleEvent
{
    public E_StopContinueHandleError() : base(null)
    {

    }
}

public class E_DisableUIOperation : ModuleEvent
{
	public int lifeTime;
    public E_DisableUIOperation(int lifeTime = 10) : base(null)
    {
				this.lifeTime = lifeTime;
    }
}

public class E_EnableUIOperation : ModuleEvent
{
    public E_EnableUIOperation() : base(null)
    {
		
    }
}



// 逻辑对象已经创建，可以开始后续工作了
public class E_OnLogicObjectCreated : ModuleEvent
{
    public LogicObject logicObject = null;
    public E_OnLogicObjectCreated(LogicObject logicObject) : base(null)
    {
        this.logicObject = logicObject;
    }
}

public class EventManager : Singleton<EventManager>
{
    public static void RegisterEventHandler<T>(EventDelegate<T> d) where T : ModuleEvent
    {
		Singleton<EventManager>.instance.RegisterHandler<T>(d);
    }

    public void RegisterHandler<T>(EventDelegate<T> d) where T : ModuleEvent
    {
        // Each event class gets one EventHandler<T> created with its first delegate; later
        // delegates are added to that same handler.
        int type = typeof(T).GetHashCode();
        if (eventHandlers.ContainsKey(type))
            (eventHandlers[type] as EventHandler<T>).AddHandler(d);
        else
            eventHandlers.Add(type, new EventHandler<T>(d));
    }

    public static void RemoveEventHandler<T>(EventDelegate<T> d) where T : ModuleEvent
    {
		Singleton<EventManager>.instance.RemoveHandler<T>(d);
    }

    public void RemoveHandler<T>(EventDelegate<T> d) where T : ModuleEvent
    {
        int type = typeof(T).GetHashCode();
        if (eventHandlers.ContainsKey(type))
            (eventHandlers[type] as EventHandler<T>).RemoveHandler(d);
    }

    public static void DispatchEvent(ModuleEvent msg)
    {
		Singleton<EventManager>.instance.Dispatch(msg);
    }

    public void Dispatch(ModuleEvent msg)
    {
        IEventHandler eventHandler = null;
        // Typed handlers run before module handlers; both look the message up by its exact runtime
        // type.
        if (eventHandlers.TryGetValue(msg.GetType().GetHashCode(), out eventHandler))
            eventHandler.Dispatch(msg);

        ModuleEventHandler moduleEventHandler=null;
        // The module key hashes only the short Name, so two event classes with the same name in
        // different namespaces share module handlers, and a handler registered under a raw uint is
        // reached only when it equals such a hash.
        if (moduleEventHandlers.TryGetValue(hcore.Hash.hash(msg.GetType().Name), out moduleEventHandler))
            moduleEventHandler.Dispatch(msg);
    }



    #region Module

    public static void RegisterModuleEventHandler<T>(ModuleEventDelegate d) where T : ModuleEvent
    {
		Singleton<EventManager>.instance.RegisterModuleHandler<T> (d);
    }

    public static void RegisterModuleEventHandler(uint eventType, ModuleEventDelegate d)
    {
		Singleton<EventManager>.instance.RegisterModuleHandler (eventType, d);
    }

    public void RegisterModuleHandler<T>(ModuleEventDelegate d) where T : ModuleEvent
    {
        // Uses the same Name hash as Dispatch, so this overload and the raw-uint one meet when
        // given matching values.
        RegisterModuleHandler(Hash.hash(typeof(T).Name), d);
    }

    public void RegisterModuleHandler(uint eventType, ModuleEventDelegate d)
    {
        if (moduleEventHandlers.ContainsKey(eventType))
            moduleEventHandlers[eventType].AddHandler(d);
        else
            moduleEventHandlers.Add(eventType, new ModuleEventHandler(d));
    }

    public static void RemoveModuleEventHandler<T>(ModuleEventDelegate d) where T : ModuleEvent
    {
		Singleton<EventManager>.instance.RemoveModuleHandler<T> (d);
    }

    public static void RemoveModuleEventHandler(uint eventType, ModuleEventDelegate d)
    {
		Singleton<EventManager>.instance.RemoveModuleHandler (eventType, d);
    }

    public void RemoveModuleHandler<T>(ModuleEventDelegate d) where T : ModuleEvent
    {
        RemoveModuleHandler(Hash.hash(typeof(T).Name), d);
    }

    public void RemoveModuleHandler(uint eventType, ModuleEventDelegate d)
    {
        // Removing under a key that was never registered does nothing.
        if (moduleEventHandlers.ContainsKey(eventType))
            moduleEventHandlers[eventType].RemoveHandler(d);
    }

    #endregion



    #region Private

    /// <summary>
    /// Typed registry: the key is the event Type's GetHashCode, the value an EventHandler&lt;T&gt;
    /// held through its non-generic interface.
    /// </summary>
    Dictionary<int, IEventHandler> eventHandlers = new Dictionary<int, IEventHandler>();
    /// <summary>
    /// Module registry: the key comes from hcore.Hash.hash or is supplied directly by the caller.
    /// </summary>
    Dictionary<uint, ModuleEventHandler> moduleEventHandlers = new Dictionary<uint, ModuleEventHandler>();

    #endregion

}
