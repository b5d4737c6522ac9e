/*
 * The application root. It persists across scenes, keeps only the first instance, sets runtime
 * options and initialises StreamingAssetsManager and MainLogic. StartApp runs MainLogic's startup
 * and then an optional OnAppStarted hook, which must invoke the callback it is given to reach
 * post-start work, manager start and OnPostStarted. Unity's per-frame callbacks forward to
 * MainLogic, StreamingAssetsManager, TimerManager and the static hooks. A static table keyed by
 * type holds the managers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using hcore;
using FrameWork.Event;


public class MainApplication : MonoBehaviour {
	private static MainApplication instance;
	public static MainApplication Instance{
		get { return instance; }
	}
	public static string AppName {
		get;
		set;
	}

	public GameObject delayStartRoot;
	public delegate void OnAppStartedMethod(Action doneCallback);
	public delegate void OnPostStartedMethod();
	public delegate void OnAppStoppedMethod();
    public delegate void OnUpdateMethod();
    public delegate void OnLateUpdateMethod();
	public static OnAppStartedMethod OnAppStarted;
	public static OnPostStartedMethod OnPostStarted;
	public static OnAppStoppedMethod OnAppStopped;
    public static OnUpdateMethod OnUpdate;
    public static OnLateUpdateMethod OnLateUpdate;

	protected void Awake()
	{		
		// Runs before the duplicate check, so a second instance is marked persistent just before
		// it is destroyed.
		GameObject.DontDestroyOnLoad(this);
		InitApp();
	}
	
	protected void InitApp()
	{
		if (instance != null) {
			GameObject.DestroyObject(gameObject);
			return;
		}
		instance = this;

		// MainLogic is constructed here before its Instance is used below. AppName is read in this
		// method, so it must be assigned before Awake to take effect.
		new MainLogic();
		
		Application.runInBackground = true;
		QualitySettings.SetQualityLevel(1);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Time.timeScale = 1;

		StreamingAssetsManager.instance.Init(AppName);
		MainLogic.Instance.InitApp();
	}

	public void StartApp()
	{
	    // If OnAppStarted is set, it owns postStart and must call it; otherwise delayStartRoot,
	    // manager start and OnPostStarted never happen.
	    MainLogic.Instance.StartApp(() =>
	    {
	        Action postStart = () =>
	        {
	            if (delayStartRoot != null)
	            {
	                delayStartRoot.SetActive(true);
	            }

	            MainLogic.Instance.PostStartApp();
	            InitAllManagers();
	            VariableSystem.Init();
	            if (OnPostStarted != null)
	            {
	                OnPostStarted();
	            }
	        };

	        if (OnAppStarted != null)
	        {
	            OnAppStarted(postStart);
	        }
	        else
	        {
	            postStart();
	        }
	    });
	}
	
	protected void Update()
	{
		StreamingAssetsManager.instance.Update();
		MainLogic.Instance.Update();
		if (OnUpdate != null) {
			OnUpdate ();
		}
	}
	protected void LateUpdate()
	{
		MainLogic.Instance.LateUpdate();
        if (OnLateUpdate != null)
        {
            OnLateUpdate();
        }
	}
	
	protected void FixedUpdate()
	{
		TimerManager.instance.FixedUpdate();
	}
	
	protected void OnApplicationQuit()
	{
		MainLogic.Instance.StopApp();
		if (OnAppStopped != null) {
			OnAppStopped();
		}
		Application.Quit();
	}

	public void LogOut()
	{
		RemoveAllManagers();
		MainLogic.Instance.LogOut();
	}

	public static void DispatchEvent(ModuleEvent __mEvent)
	{
		EventManager.DispatchEvent(__mEvent);
	}
	
	private static Dictionary<Type, IBaseManager> allManagers	= new Dictionary<Type, IBaseManager>();
	/// <summary>
	/// The key is the static type T used at AddManager, so a manager registered as one type is only
	/// found under that same type.
	/// </summary>
	public static T GetManager<T>() where T : IBaseManager
	{
		Type t = typeof(T);
		if (allManagers.ContainsKey (t)) {
			return  allManagers [t] as T;
		}
		return default(T);
	}
	
	public static void AddManager<T>(T mgr) where T:IBaseManager
	{
		Type t = typeof(T);
		if (allManagers.ContainsKey (t)) {
			LogSystem<FrameworkLog>.Error("AddManager duplicate mgr: "+t);
			return;
		}
		allManagers.Add(t, mgr);
	}
	
	/// <summary>
	/// Managers start in Dictionary enumeration order, which is not guaranteed to match insertion
	/// order.
	/// </summary>
	public static void InitAllManagers()
	{
		foreach (IBaseManager mgr in allManagers.Values) {
			mgr.Start ();
		}
	}
	
	/// <summary>
	/// Clearing after release lets AddManager register the same types again.
	/// </summary>
	public static void RemoveAllManagers ()
	{
		foreach (IBaseManager mgr in allManagers.Values) {
			mgr.ReleaseManager ();
		}
		allManagers.Clear ();
	}
}
