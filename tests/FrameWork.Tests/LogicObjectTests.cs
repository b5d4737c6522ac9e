/*
 * Tests LogicObject's component lifecycle, gfx components, ready state, flags, messages and
 * destruction, and LogicObjectManager's registry by id. Lifecycle overrides append to the shared
 * static log, cleared before use, so call order can be asserted; the ComponentType attribute gives
 * each component its slot, and logic and gfx components are numbered apart, so Health and SlowGfx
 * both take slot 0.
 */
using System.Collections.Generic;
using FrameWork.Event;
using hcore;
using UnityEngine;
using Xunit;

public class LogicObjectTests
{
	static readonly List<string> log = new List<string>();

	[ComponentType(0)]
	public class Health : ObjectComponent
	{
		public override void Awake() { log.Add("health.awake"); }
		public override void Start() { log.Add("health.start"); }
		public override void PostStart() { log.Add("health.post"); }
		public override void OnDestroy() { log.Add("health.destroy"); }
	}

	[ComponentType(1)]
	public class Mover : ObjectComponent
	{
		/// <summary>
		/// A Mover starts not ready, which holds back its LogicObject's ready state until the test
		/// sets it.
		/// </summary>
		public Mover() { ready = false; }
		public override void Start() { log.Add("mover.start"); }
		public override void PostStart() { log.Add("mover.post"); }
	}

	[ComponentType(0)]
	public class SlowGfx : ComponentGfx
	{
		/// <summary>
		/// Lower start orders run first: FastGfx (1) starts before SlowGfx (2).
		/// </summary>
		public override int GetStartOrder() { return 2; }
		public override void OnStart() { log.Add("gfx.slow"); }
	}

	[ComponentType(1)]
	public class FastGfx : ComponentGfx
	{
		public override int GetStartOrder() { return 1; }
		public override void OnStart() { log.Add("gfx.fast"); }
	}

	public class Hit : Message
	{
		public override ushort messageId() { return 601; }
	}

	[Fact]
	public void ALogicObjectStartsItsComponentsGetsAGfxAndBecomesReadyOnce()
	{
		Scene.Ensure();
		log.Clear();
		// Four slots of each kind, 0 to 3, per object.
		LogicObject.ComponentTypeNumber = 4;
		LogicObject.GfxComponentTypeNumber = 4;
		var obj = new LogicObject(100);
		var health = obj.AddComponent<Health>();
		var mover = new Mover();
		obj.AddComponent(mover);
		// A second component for a taken slot logs one error; the generic form returns null and
		// the first component stays, as the next checks show.
		Assert.Single(Scene.ErrorsDuring(() => Assert.Null(obj.AddComponent<Health>())));
		Assert.Single(Scene.ErrorsDuring(() => obj.AddComponent<Mover>(new Mover())));
		Assert.Same(health, obj.GetComponent<Health>());
		Assert.Same(mover, obj.GetComponent(1));
		Assert.Null(obj.GetComponent(2));

		var gfxHost = new GameObject("GfxHost");
		obj.AddGfxComponent(gfxHost.AddComponent<SlowGfx>());
		obj.AddGfxComponent(gfxHost.AddComponent<FastGfx>());
		LogicObject created = null;
		EventDelegate<E_OnLogicObjectCreated> onCreated = e => created = e.logicObject;
		EventManager.RegisterEventHandler(onCreated);
		int readyEvents = 0, readyCallbacks = 0;
		obj.RegisterHandler<E_ObjectReady>(e => readyEvents++);
		obj.Start(() => readyCallbacks++);
		EventManager.RemoveEventHandler(onCreated);

		// Start runs Awake, then Start in the order the components were added, then the gfx
		// components by start order, then every PostStart; Mover logs no awake as it has no Awake
		// override.
		Assert.Equal(new[] { "health.awake", "health.start", "mover.start", "gfx.fast", "gfx.slow", "health.post", "mover.post" }, log);
		Assert.Same(obj, created);
		// Start also raised E_OnLogicObjectCreated and built a GameObject whose LogicObjectGfx
		// points back to the object; moving it moves obj.transform.
		Assert.Same(obj, obj.gameObject.GetComponent<LogicObjectGfx>().logicObject);
		obj.gameObject.transform.position = new Vector3(1, 2, 3);
		Assert.Equal(new Vector3(1, 2, 3), obj.transform.position);

		Scene.Frames(2);
		Assert.False(obj.ready);
		mover.ready = true;
		Scene.Frames(3);
		Assert.True(obj.ready);
		Assert.Equal(1, readyEvents);
		// Ready waits for every component: false while mover is not ready, true within three
		// frames after, with the event and callback each raised once.
		Assert.Equal(1, readyCallbacks);

		// setFlag with no second argument sets the flag.
		obj.setFlag(3);
		Assert.True(obj.getFlag(3));
		obj.setFlag(3, false);
		Assert.False(obj.getFlag(3));

		int hits = 0;
		obj.RegisterMessageHandler<Hit>(601, m => hits++);
		obj.ProcessMsg(new Hit());
		Assert.Equal(1, hits);

		var variable = new GameObject("Finder").AddComponent<ObjectComponentVariable>();
		variable.objGame = obj.gameObject;
		variable.componentType = 0;
		// The variable finds the component in slot 0 of the LogicObject behind objGame.
		Assert.Same(health, variable.getValue());

		GameObject view = obj.gameObject;
		obj.Destroy();
		Assert.True(obj.destroyed);
		// Destroy destroys the view GameObject and runs the components' OnDestroy.
		Assert.True(view == null);
		Assert.Contains("health.destroy", log);
	}

	[Fact]
	public void TheManagerKeepsObjectsByIdAndDestroyKeepsTheMarkedOnes()
	{
		Scene.Ensure();
		var manager = LogicObjectManager.instance;
		var kept = new LogicObject(201) { dontDestroyOnLoad = true };
		var dropped = new LogicObject(202);
		manager.AddLogicObject(kept);
		manager.AddLogicObject(dropped);
		// A duplicate id logs one error and the first object keeps the id.
		Assert.Single(Scene.ErrorsDuring(() => manager.AddLogicObject(new LogicObject(201))));
		Assert.Same(kept, manager.GetLogicObject(201));
		// Destroy destroys and forgets only objects not marked dontDestroyOnLoad.
		manager.Destroy();
		Assert.True(dropped.destroyed);
		Assert.Same(kept, manager.GetLogicObject(201));
		Assert.Null(manager.GetLogicObject(202));
		manager.RemoveLogicObject(kept);
		Assert.Null(manager.GetLogicObject(201));
		manager.AddLogicObject(kept);
		manager.RemoveLogicObject(201);
		// Objects can be removed by reference or by id.
		Assert.Empty(manager.AllLogicObjects);

		LogicObjectManager.RegistryComponent<Mover>();
		// RegistryComponent files Mover under its ComponentType slot, 1; an unregistered slot
		// gives null.
		Assert.Equal(typeof(Mover), LogicObjectManager.GetComponentFactory(1));
		Assert.Null(LogicObjectManager.GetComponentFactory(3));
		var types = ComponentTypeManager.ProcessComponentTypes(typeof(Mover));
		Assert.Contains(typeof(Health), types);
		// Health and SlowGfx both carry ComponentType(0), yet only the logic component is in the
		// result.
		Assert.DoesNotContain(typeof(SlowGfx), types);
	}
}
