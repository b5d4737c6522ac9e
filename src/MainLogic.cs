/*
 * Drives the client lifecycle: InitApp starts hcore, StartApp and PostStartApp call optional
 * static hooks, Update and LateUpdate tick shared systems each frame, and StopApp notifies hooks
 * and listeners before stopping hcore. It also owns a ServerClock and two shared MessageDispatcher
 * instances, and runs deferred actions queued with Post.
 */
using hcore;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainLogic
{
    public delegate void OnAppStartedMethod(Action doneCallback);
    public delegate void OnPostStartedMethod();
    public delegate void OnAppStoppedMethod();
    public delegate void OnUpdateMethod();
    public delegate void OnLateUpdateMethod();

    private static MainLogic instance;
    public static MainLogic Instance { get { return instance; } }

    public static OnAppStartedMethod OnAppStarted;
    public static OnPostStartedMethod OnPostStarted;
    public static OnAppStoppedMethod OnAppStopped;
    public static OnUpdateMethod OnUpdate;
    public static OnLateUpdateMethod OnLateUpdate;

    ServerClock clock = new ServerClock();
    public MainLogic()
    {
        instance = this;
    }
    public ServerClock GetClock()
    {
        return clock;
    }


	public static MessageDispatcher MessageDispatcher{
		get{
			return messageDispatcher;
		}
	}

	static MessageDispatcher messageDispatcher = new MessageDispatcher();

	public static MessageDispatcher GameMessageDispatcher{
		get{
			return gameMessageDispatcher;
		}
	}
	static MessageDispatcher gameMessageDispatcher = new MessageDispatcher();


    List<Action> _curFramePostFunctions = new List<Action>();
    List<Action> _nextFramePostFunctions = new List<Action>();

    public void InitApp()
    {
		hcore.System.Instance.Init("client");
    }

    public void StartApp(Action doneCallback)
    {
        if (OnAppStarted != null)
        {
            OnAppStarted(doneCallback);
        }
        else
        {
            // With no hook set, doneCallback runs at once, so the caller proceeds either way; when
            // a hook is set, calling it is left to the hook.
            doneCallback();
        }

    }

    public void PostStartApp()
    {
        if (OnPostStarted != null)
        {
            OnPostStarted();
        }
    }

    public void StopApp()
    {
        if (OnAppStopped != null)
        {
            OnAppStopped();
        }
		// Hooks run first, then E_AppStoped listeners, and hcore stops last.
		EventManager.DispatchEvent(new E_AppStoped());
		hcore.System.Instance.Stop();
    }

    public void Update()
    {
        hcore.System.Instance.Update();
		Singleton<TimerManager>.instance.Update();
        clock.Update();

        if (OnUpdate != null)
        {
            OnUpdate();
        }

        // The current list is taken and replaced by the next one before running, so actions added
        // during this loop land in a list that runs next Update, not this one.
        List<Action> tempFunctionList = _curFramePostFunctions;
        _curFramePostFunctions = _nextFramePostFunctions;
        _nextFramePostFunctions = new List<Action>();

        foreach (Action func in tempFunctionList)
        {
            try
            {
                func();
            }
            catch (Exception e)
            {
                // A throwing action is logged and the remaining ones still run.
                LogSystem<LogicLog>.Error("run post func failed! {0}",e);
            }
        }

    }

    public void Post(Action action)
    {
        // Two-step deferral: queued between frames, the wrapper runs in Update N and requeues
        // action, which then runs in Update N+1.
        _curFramePostFunctions.Add(()=>{_curFramePostFunctions.Add(action);});
    }


    public void LateUpdate()
    {
		Singleton<TimerManager>.instance.LateUpdate();
        if (OnLateUpdate != null)
        {
            OnLateUpdate();
        }
    }

    public void LogOut()
    {
    }
    
}
