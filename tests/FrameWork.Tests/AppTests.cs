/*
 * Drives the application lifecycle through one shared scene: MainApplication's singleton and start
 * hooks, the per-frame update hooks, the quit path, the manager registry, actions posted to
 * MainLogic, event dispatch and TimerManager updates. Every test calls Scene.Ensure first, and the
 * hooks and handlers are static, so the tests remove the delegates and handlers they subscribed
 * before they end.
 */
using System;
using System.Collections.Generic;
using FrameWork.Event;
using hcore;
using UnityEngine;
using Xunit;

public class AppTests
{
	[Fact]
	public void StartRunsHooksInOrderAndTheFrameLoopCallsTheUpdateHooks()
	{
		Scene.Ensure();
		var app = MainApplication.Instance;
		// The instance is the component on Scene.Main; a second MainApplication destroys its own
		// GameObject, which Unity's overloaded == then reports as null, and Instance stays the
		// first.
		Assert.Same(Scene.Main.GetComponent<MainApplication>(), app);
		var second = new GameObject("Second");
		second.AddComponent<MainApplication>();
		Assert.True(second == null);
		Assert.Same(app, MainApplication.Instance);

		var delayed = new GameObject("Delayed");
		delayed.SetActive(false);
		// An inactive delayStartRoot shows when the delayed objects are switched on: not during
		// StartApp, only once the start continuation runs.
		app.delayStartRoot = delayed;
		Action done = null;
		var order = new List<string>();
		// OnAppStarted is assigned, not added: it receives a continuation, and start-up halts
		// until that continuation is called.
		MainApplication.OnAppStartedMethod hook = d => done = d;
		MainLogic.OnPostStartedMethod logicPosted = () => order.Add("logic");
		MainApplication.OnPostStartedMethod appPosted = () => order.Add("app:" + delayed.activeSelf);
		MainApplication.OnAppStarted = hook;
		MainLogic.OnPostStarted += logicPosted;
		MainApplication.OnPostStarted += appPosted;
		try
		{
			app.StartApp();
			Assert.NotNull(done);
			Assert.False(delayed.activeSelf);
			Assert.Empty(order);
			done();
			// The continuation runs MainLogic's post-start hooks before MainApplication's, and the
			// delayed root is already active when the latter run, hence "app:True".
			Assert.Equal(new[] { "logic", "app:True" }, order);
		}
		finally
		{
			// Reset in finally so a failed assertion cannot leave these static hooks set for later
			// tests.
			MainApplication.OnAppStarted = null;
			MainLogic.OnPostStarted -= logicPosted;
			MainApplication.OnPostStarted -= appPosted;
			app.delayStartRoot = null;
		}

		int updates = 0, lateUpdates = 0;
		MainApplication.OnUpdateMethod onUpdate = () => updates++;
		MainApplication.OnLateUpdateMethod onLateUpdate = () => lateUpdates++;
		MainApplication.OnUpdate += onUpdate;
		MainApplication.OnLateUpdate += onLateUpdate;
		// Each of the three frames calls every OnUpdate and OnLateUpdate subscriber once, giving 3
		// and 3.
		Scene.Frames(3);
		MainApplication.OnUpdate -= onUpdate;
		MainApplication.OnLateUpdate -= onLateUpdate;
		Assert.Equal(3, updates);
		Assert.Equal(3, lateUpdates);
	}

	[Fact]
	public void QuitRunsTheStopHooksAndDispatchesAppStopped()
	{
		Scene.Ensure();
		var stops = new List<string>();
		MainApplication.OnAppStoppedMethod appStopped = () => stops.Add("app");
		EventDelegate<E_AppStoped> onStopped = e => stops.Add("event");
		MainApplication.OnAppStopped += appStopped;
		EventManager.RegisterEventHandler(onStopped);
		StandInEngine.Quit();
		MainApplication.OnAppStopped -= appStopped;
		EventManager.RemoveEventHandler(onStopped);
		FileLog.Init();
		Scene.Restart();
		// The AppStopped event reached its handler before the OnAppStopped hook ran.
		Assert.Equal(new[] { "event", "app" }, stops);
	}

	class CountingManager : BaseManager<CountingManager>
	{
		public int started, released;
		public override void Start() { started++; }
		public override void ReleaseManager() { released++; }
	}

	[Fact]
	public void ManagersAreAddedOnceStartedAndReleasedOnLogOut()
	{
		Scene.Ensure();
		var manager = new CountingManager();
		MainApplication.AddManager(manager);
		// Adding a second manager of the same type logs exactly one error and keeps the first, as
		// the GetManager check shows.
		var errors = Scene.ErrorsDuring(() => MainApplication.AddManager(new CountingManager()));
		Assert.Single(errors);
		Assert.Same(manager, MainApplication.GetManager<CountingManager>());
		MainApplication.InitAllManagers();
		Assert.Equal(1, manager.started);
		// LogOut releases the manager once and unregisters it, so the lookup afterwards finds
		// nothing.
		MainApplication.Instance.LogOut();
		Assert.Equal(1, manager.released);
		Assert.Null(MainApplication.GetManager<CountingManager>());
	}

	[Fact]
	public void PostedActionsRunOnALaterUpdateAndAFailingOneIsLogged()
	{
		Scene.Ensure();
		var ran = new List<int>();
		MainLogic.Instance.Post(() => ran.Add(1));
		MainLogic.Instance.Post(() => { throw new InvalidOperationException("boom"); });
		MainLogic.Instance.Post(() => ran.Add(3));
		// Post only queues; nothing runs until a later frame.
		Assert.Empty(ran);
		var errors = Scene.ErrorsDuring(() => Scene.Frames(4));
		Assert.Equal(new[] { 1, 3 }, ran);
		// The throwing action is logged with its message and does not stop the third action from
		// running after the first.
		Assert.Contains(errors, e => e.Contains("boom"));
	}

	class PingEvent : ModuleEvent
	{
		public int value;
		public PingEvent(int value) { this.value = value; }
	}

	class SubPingEvent : PingEvent
	{
		public SubPingEvent() : base(0) { }
	}

	[Fact]
	public void EventsReachTypedAndModuleHandlersOfTheExactType()
	{
		Scene.Ensure();
		var got = new List<string>();
		EventDelegate<PingEvent> typed = e => got.Add("typed" + e.value);
		ModuleEventDelegate byType = e => got.Add("module");
		ModuleEventDelegate byId = e => got.Add("id");
		EventManager.RegisterEventHandler(typed);
		EventManager.RegisterModuleEventHandler<PingEvent>(byType);
		EventManager.RegisterModuleEventHandler(Hash.hash("PingEvent"), byId);
		EventManager.DispatchEvent(new PingEvent(7));
		EventManager.DispatchEvent(new SubPingEvent());
		// Only the exact type is matched: the SubPingEvent dispatch reaches none of these
		// handlers, while for PingEvent the handler registered by type and the one registered by
		// Hash.hash of the class name both fire after the typed handler.
		Assert.Equal(new[] { "typed7", "module", "id" }, got);

		got.Clear();
		EventManager.RemoveEventHandler(typed);
		EventManager.RemoveModuleEventHandler<PingEvent>(byType);
		EventManager.RemoveModuleEventHandler(Hash.hash("PingEvent"), byId);
		EventManager.DispatchEvent(new PingEvent(1));
		Assert.Empty(got);

		var logicObject = new LogicObject(9001);
		logicObject.RegisterHandler<PingEvent>(e => got.Add("object" + e.value));
		logicObject.DispatchEvent(new PingEvent(2));
		logicObject.DispatchEvent(new SubPingEvent());
		// A LogicObject's own handlers follow the same exact-type rule.
		Assert.Equal(new[] { "object2" }, got);
		logicObject.Destroy();
	}

	[Fact]
	public void UpdatesCanRemoveThemselvesAndOthers()
	{
		Scene.Ensure();
		int a = 0, b = 0;
		Action second = () => b++;
		Action first = null;
		// first removes itself and second during the update pass; second never runs, even in that
		// first frame, so removals take effect at once and a stops at 1.
		first = () => { a++; TimerManager.instance.RemoveUpdate(first); TimerManager.instance.RemoveUpdate(second); };
		TimerManager.instance.AddUpdate(first);
		TimerManager.instance.AddUpdate(second);
		Scene.Frames(3);
		Assert.Equal(1, a);
		Assert.Equal(0, b);
	}
}
