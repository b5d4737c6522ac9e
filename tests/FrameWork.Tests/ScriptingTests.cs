/*
 * Exercises the scripting components by adding them to GameObjects in the shared scene, wiring
 * their fields by hand, then running actions or reading variables and asserting the results. Host
 * makes sure the scene is built before any object is created, and Scene.Frames advances frames
 * when a component defers its work. Scene.ErrorsDuring collects what was logged during a call, so
 * the tests can check that bad input is reported as an error instead of thrown. CountingAction is
 * the probe: its runs counter shows how many times a flow component reached it. Each test destroys
 * the objects it created when it finishes.
 */
using System;
using System.Collections.Generic;
using FrameWork.Event;
using hcore;
using UnityEngine;
using Xunit;

/// <summary>
/// Does nothing but count calls to RunImp, so a test can read runs to see how often a parent action
/// forwarded to it.
/// </summary>
public class CountingAction : ScriptAction
{
	public int runs;
	protected override void RunImp() { runs++; }
}

public class ScriptingTests
{
	/// <summary>
	/// Adds this test assembly to ScriptDataTypes.Assemblies once, before any test here runs, so
	/// script types declared in this file, such as CountingAction, are in the list that
	/// ScriptDataTypes holds. The Contains check keeps the assembly from being added twice if it is
	/// already there.
	/// </summary>
	static ScriptingTests()
	{
		if (!ScriptDataTypes.Assemblies.Contains(typeof(ScriptingTests).Assembly))
			ScriptDataTypes.Assemblies.Add(typeof(ScriptingTests).Assembly);
	}

	/// <summary>
	/// Builds the shared scene first, then returns a new, active GameObject with the given name.
	/// </summary>
	static GameObject Host(string name = "Script")
	{
		Scene.Ensure();
		return new GameObject(name);
	}

	/// <summary>
	/// The type argument is inferred from value, so Var(go, 2) adds a CommonVariable&lt;int&gt; and
	/// Var(go, "7") adds a CommonVariable&lt;string&gt;. That lets the tests pair variables of
	/// different types on purpose.
	/// </summary>
	static CommonVariable<T> Var<T>(GameObject go, T value)
	{
		var v = go.AddComponent<CommonVariable<T>>();
		v.value = value;
		return v;
	}

	[Fact]
	public void ArithmeticAndComparisonsWorkOnIntsAndRefuseOtherTypes()
	{
		var go = Host("Calc");
		var two = Var(go, 2);
		var five = Var(go, 5);
		var dst = Var(go, 0);
		var add = go.AddComponent<AddFunc>();
		add.lhs = two; add.rhs = five; add.dst = dst;
		// 2 + 5 is stored in dst, giving 7.
		add.Run();
		Assert.Equal(7, dst.value);
		var sub = go.AddComponent<SubFunc>();
		sub.lhs = two; sub.rhs = five; sub.dst = dst;
		sub.Run();
		// 2 - 5 gives -3.
		Assert.Equal(-3, dst.value);
		var addEq = go.AddComponent<AddEqualFunc>();
		addEq.variable = dst; addEq.add = five;
		// Adds five to dst in place: -3 + 5 = 2.
		addEq.Run();
		Assert.Equal(2, dst.value);
		var subEq = go.AddComponent<SubEqualFunc>();
		subEq.variable = dst; subEq.sub = two;
		// 2 - 2 = 0.
		subEq.Run();
		Assert.Equal(0, dst.value);

		var text = Var(go, "7");
		add.rhs = text;
		add.name = "bad add";
		// A string right-hand side cannot be added to an int. The test expects exactly one logged
		// error, which carries the action's name and "path:Calc" built from the GameObject's name,
		// and expects dst to stay at 0 with no exception thrown.
		var errors = Scene.ErrorsDuring(() => add.Run());
		Assert.Equal(0, dst.value);
		Assert.Contains("bad add", Assert.Single(errors));
		Assert.Contains("path:Calc", errors[0]);

		var sum = go.AddComponent<AddVariable>();
		sum.lhs = two; sum.rhs = five;
		// The Variable forms compute when read and need no dst: getValue returns 2 + 5.
		Assert.Equal(7, sum.getValue());
		var diff = go.AddComponent<SubVariable>();
		diff.lhs = two; diff.rhs = text;
		// 2 - "7" logs one error and reads as 0.
		Assert.Single(Scene.ErrorsDuring(() => Assert.Equal(0, diff.getValue())));

		var equal = go.AddComponent<EqualVariable>();
		equal.lhs = two; equal.rhs = Var(go, 2);
		// Two separate int variables that both hold 2 compare equal, so the comparison is by
		// value.
		Assert.Equal(true, equal.getValue());
		equal.rhs = text;
		Assert.Single(Scene.ErrorsDuring(() => Assert.Equal(false, equal.getValue())));
		var isNull = go.AddComponent<EqualNullVariable>();
		isNull.data = Var<string>(go, null);
		Assert.Equal(true, isNull.getValue());
		var notNull = go.AddComponent<NotEqualNullVariable>();
		notNull.data = text;
		Assert.Equal(true, notNull.getValue());
		var empty = go.AddComponent<IsStringNullOrEmptyVariable>();
		empty.data = Var(go, "");
		Assert.Equal(true, empty.getValue());
		empty.data = two;
		// Given an int instead of a string, the check logs one error but still reads true.
		Assert.Single(Scene.ErrorsDuring(() => Assert.Equal(true, empty.getValue())));
		var valid = go.AddComponent<IsStringValidVariable>();
		valid.data = text;
		Assert.Equal(true, valid.getValue());
		var toInt = go.AddComponent<ToIntVariable>();
		toInt.value = text;
		// Parses the string "7" into the int 7.
		Assert.Equal(7, toInt.getValue());
		var toByte = go.AddComponent<ToByteVariable>();
		toByte.value = Var(go, 200);
		// 200 is within the byte range of 0 to 255, so it converts without loss.
		Assert.Equal((byte)200, toByte.getValue());

		var set = go.AddComponent<SetVariableValue>();
		set.dst = dst; set.src = five;
		set.Run();
		Assert.Equal(5, dst.value);
		set.src = text;
		// Copying a string into an int variable logs one error, and dst keeps 5.
		Assert.Single(Scene.ErrorsDuring(() => set.Run()));
		Assert.Equal(5, dst.value);
		UnityEngine.Object.Destroy(go);
	}

	[Fact]
	public void FlowActionsBranchSequenceDeferAndLimitDepth()
	{
		var go = Host("Flow");
		var yes = go.AddComponent<CountingAction>();
		var no = go.AddComponent<CountingAction>();
		var cond = Var(go, true);
		var branch = go.AddComponent<ConditionIf>();
		branch.Condition = cond;
		branch.Yes = new ScriptAction[] { yes };
		branch.No = new ScriptAction[] { no };
		// First run with the condition true goes to Yes; the second, with false, goes to No, so
		// each counter ends at 1.
		branch.Run();
		cond.value = false;
		branch.Run();
		Assert.Equal(1, yes.runs);
		Assert.Equal(1, no.runs);

		var all = go.AddComponent<ScriptActions>();
		all.actions = new ScriptAction[] { yes, no };
		// Runs both listed actions in order, which brings yes and no to 2 each.
		all.Run();
		Assert.Equal(2, yes.runs);
		var later = go.AddComponent<PostActions>();
		later.actions = new ScriptAction[] { yes };
		// PostActions does not run at once: yes stays 2 until frames pass, and it reaches 3 within
		// four frames.
		later.Run();
		Assert.Equal(2, yes.runs);
		Scene.Frames(4);
		Assert.Equal(3, yes.runs);

		var timed = new GameObject("Timed");
		// The timers' fields are filled in while their objects are inactive, then the objects are
		// activated.
		timed.SetActive(false);
		var timer = timed.AddComponent<TimerFunc>();
		timer.second = 0.1f;
		timer.actions = new ScriptAction[] { no };
		timed.SetActive(true);
		var doomed = new GameObject("Doomed");
		doomed.SetActive(false);
		var dead = doomed.AddComponent<TimerFunc>();
		dead.second = 0.1f;
		dead.actions = new ScriptAction[] { no };
		doomed.SetActive(true);
		// Doomed is destroyed before its 0.1 seconds elapse.
		UnityEngine.Object.Destroy(doomed);
		Scene.Frames(2);
		// After two frames neither timer has fired, so no is still at the 2 it reached from
		// ScriptActions.
		Assert.Equal(2, no.runs);
		Scene.Frames(6);
		// Only the surviving timer fires: no goes from 2 to 3, not 4, because the destroyed
		// object's timer never adds a run.
		Assert.Equal(3, no.runs);

		branch.Condition = Var(go, "not a bool");
		// A non-bool condition throws InvalidCastException instead of being logged.
		Assert.Throws<InvalidCastException>(() => branch.Run());
		var loop = go.AddComponent<ScriptActions>();
		// The loop lists itself first, so every run recurses before it reaches yes.
		loop.actions = new ScriptAction[] { loop, yes };
		var errors = Scene.ErrorsDuring(() => loop.Run());
		Assert.Contains(errors, e => e.Contains("script call depth > 100!"));
		// The test expects the depth limit to log "script call depth > 100!" and to allow 99
		// nested runs of yes on top of the 3 counted earlier.
		Assert.Equal(3 + 99, yes.runs);
		UnityEngine.Object.Destroy(go);
		UnityEngine.Object.Destroy(timed);
	}

	[Fact]
	public void IteratorsWalkArraysListsAndDictionaries()
	{
		var go = Host("Iterate");
		var seen = new List<object>();
		var item = Var<object>(go, null);
		var collect = go.AddComponent<CallFunc>();
		var sink = Var(go, seen);
		collect.obj = sink;

		var array = go.AddComponent<ArrayVariable>();
		array.dataType = "System.String[]";
		array.setValue(new[] { "a", "b" });
		var count = go.AddComponent<CountingAction>();
		var arrayIt = go.AddComponent<ArrayIterator>();
		arrayIt.arrayVariable = array; arrayIt.variable = item; arrayIt.func = new ScriptAction[] { count };
		// Runs func once for each element and leaves item holding the last element, "b".
		arrayIt.Run();
		Assert.Equal(2, count.runs);
		Assert.Equal("b", item.value);

		var list = go.AddComponent<ListVariable>();
		list.dataType = "System.Object";
		list.setValue(new List<object> { 1, 2, 3 });
		var listIt = go.AddComponent<ListIterator>();
		listIt.listVariable = list; listIt.variable = item; listIt.func = new ScriptAction[] { count };
		listIt.Run();
		// The three list elements bring count from 2 to 5, and item ends at 3.
		Assert.Equal(5, count.runs);
		Assert.Equal(3, item.value);

		var dict = go.AddComponent<DictionaryVariable>();
		dict.dataType = typeof(Dictionary<object, object>).FullName;
		dict.setValue(new Dictionary<object, object> { { "k", 9 } });
		var key = Var<object>(go, null);
		var dictIt = go.AddComponent<DictionaryIterator>();
		dictIt.dicVariable = dict; dictIt.key = key; dictIt.value = item; dictIt.func = new ScriptAction[] { count };
		// The single entry brings count to 6 and fills both key and item.
		dictIt.Run();
		Assert.Equal(6, count.runs);
		Assert.Equal("k", key.value);
		Assert.Equal(9, item.value);

		var isEmpty = go.AddComponent<IsCollectionEmptyVariable>();
		isEmpty.data = list;
		Assert.Equal(false, isEmpty.getValue());
		list.setValue(new List<object>());
		// The emptiness check reads the list again on each call, so replacing the list with an
		// empty one turns the result true.
		Assert.Equal(true, isEmpty.getValue());
		var size = go.AddComponent<CollectionCountVariable>();
		size.data = dict;
		Assert.Equal(1, size.getValue());
		size.data = null;
		// A null collection logs one error and reads as a count of 0.
		Assert.Single(Scene.ErrorsDuring(() => Assert.Equal(0, size.getValue())));
		UnityEngine.Object.Destroy(go);
	}

	/// <summary>
	/// Plain object whose members are reached by name. Greet is private, so the CallFunc call below
	/// shows that non-public methods can be invoked.
	/// </summary>
	public class Holder
	{
		public int hp = 3;
		public string Label { get; set; } = "x";
		public string last;
		void Greet(string who, int times) { last = who + times; }
	}

	/// <summary>
	/// Component with one field and one property, used by the Component*Variable variables.
	/// </summary>
	public class Panel : MonoBehaviour
	{
		public int score = 4;
		public float Speed { get; set; } = 1.5f;
	}

	[Fact]
	public void VariablesReachFieldsPropertiesStaticsAndComponents()
	{
		var go = Host("Access");
		var holder = Var(go, new Holder());
		var field = go.AddComponent<VariableFieldVariable>();
		field.variable = holder; field.field = "hp";
		Assert.Equal(3, field.getValue());
		// The write goes through to the held object: hp changes from 3 to 8.
		field.setValue(8);
		Assert.Equal(8, holder.value.hp);
		Assert.Equal(typeof(int), field.getType());
		var prop = go.AddComponent<VariablePropertyVariable>();
		prop.variable = holder; prop.field = "Label";
		prop.setValue("y");
		Assert.Equal("y", prop.getValue());
		Assert.Equal(typeof(string), prop.getType());

		var panel = go.AddComponent<Panel>();
		var compField = go.AddComponent<ComponentFieldVariable>();
		compField.component = panel; compField.field = "score";
		compField.setValue(9);
		Assert.Equal(9, panel.score);
		Assert.Equal(typeof(int), compField.getType());
		var compProp = go.AddComponent<ComponentPropertyVariable>();
		compProp.component = panel; compProp.field = "Speed";
		compProp.setValue(2f);
		Assert.Equal(2f, compProp.getValue());
		Assert.Equal(typeof(float), compProp.getType());

		var staticField = go.AddComponent<StaticFieldVariable>();
		staticField.dataType = "Display"; staticField.field = "m_nShowPlayerCount";
		// The static value is saved here and restored below, so the shared static keeps its value
		// after the test.
		int saved = Display.m_nShowPlayerCount;
		staticField.setValue(42);
		Assert.Equal(42, staticField.getValue());
		Assert.Equal(typeof(int), staticField.getType());
		Display.m_nShowPlayerCount = saved;
		var staticProp = go.AddComponent<StaticPropertyVariable>();
		staticProp.dataType = "Display"; staticProp.property = "Mode3D";
		// Mode3D is read back as false and then set to true before the next check.
		staticProp.setValue(false);
		Assert.Equal(false, staticProp.getValue());
		staticProp.setValue(true);
		Assert.Equal(typeof(bool), staticProp.getType());
		staticProp.dataType = "NoSuchType";
		// A type name that cannot be found logs one error and reads as null.
		Assert.Single(Scene.ErrorsDuring(() => Assert.Null(staticProp.getValue())));

		var singleton = go.AddComponent<SingletonVariable>();
		singleton.dataType = "ProxyManager";
		Assert.Same(ProxyManager.instance, singleton.getValue());

		var call = go.AddComponent<CallFunc>();
		call.obj = holder;
		call.funcName = "Greet";
		// Parameters are matched by name, not by position. "times" is listed first, yet Greet
		// receives who = "ann" and times = 2, which gives "ann2".
		call.funcParams = new[]
		{
			new CallFunc.Param { name = "times", variable = Var(go, 2) },
			new CallFunc.Param { name = "who", variable = Var(go, "ann") },
		};
		call.Run();
		Assert.Equal("ann2", holder.value.last);

		var child = new GameObject("Child");
		child.transform.SetParent(go.transform);
		child.transform.localPosition = new Vector3(1, 2, 3);
		var counted = child.AddComponent<CountingAction>();
		var children = go.AddComponent<ChildrenScriptVariable>();
		children.obj = go; children.ScriptType = "CountingAction";
		// Go itself has no CountingAction, so the single match is the one on the child.
		var found = (CountingAction[])children.getValue();
		Assert.Same(counted, Assert.Single(found));
		Assert.Equal(typeof(CountingAction[]), children.getType());

		var active = go.AddComponent<GameObjectActiveVariable>();
		active.variable = Var(go, child);
		Assert.Equal(true, active.getValue());
		child.SetActive(false);
		Assert.Equal(false, active.getValue());
		child.SetActive(true);
		var enabled = go.AddComponent<IsEnabledVariable>();
		enabled.obj = panel;
		panel.enabled = false;
		Assert.Equal(false, enabled.getValue());
		panel.enabled = true;
		var local = go.AddComponent<LocalPositionVariable>();
		local.variable = Var(go, child.transform);
		// The local position is (1, 2, 3), relative to go, which is the parent.
		Assert.Equal(new Vector3(1, 2, 3), local.getValue());

		// ScriptDataTypes maps these Unity types to the variable components that wrap them.
		Assert.Equal(typeof(Vector3Variable), ScriptDataTypes.VariableTypes[typeof(Vector3)]);
		Assert.Equal(typeof(TransformVariable), ScriptDataTypes.VariableTypes[typeof(Transform)]);
		Assert.Equal(typeof(GameObjectVariable), ScriptDataTypes.VariableTypes[typeof(GameObject)]);
		var array = go.AddComponent<ArrayVariable>();
		array.dataType = "System.String[]";
		// The array's element type comes from the dataType string, here an array of strings.
		Assert.Equal(typeof(string[]), array.getType());
		UnityEngine.Object.Destroy(go);
	}

	[Fact]
	public void EngineMessagesRunTheirActions()
	{
		var go = Host("Messages");
		// Go is inactive while its components are added, so Awake and OnEnable run only at
		// SetActive(true), after the action fields are set.
		go.SetActive(false);
		var awake = go.AddComponent<CountingAction>();
		var start = go.AddComponent<CountingAction>();
		var post = go.AddComponent<CountingAction>();
		var enable = go.AddComponent<CountingAction>();
		var disable = go.AddComponent<CountingAction>();
		var update = go.AddComponent<CountingAction>();
		go.AddComponent<OnAwakeFunc>().action = awake;
		go.AddComponent<OnStartFunc>().action = start;
		go.AddComponent<OnPostStartFunc>().action = post;
		go.AddComponent<OnEnableFunc>().action = enable;
		go.AddComponent<OnDisnableFunc>().action = disable;
		go.AddComponent<OnUpdateFunc>().action = update;
		var watched = go.AddComponent<CountingAction>();
		var listener = go.AddComponent<ComponentListener>();
		var onOn = go.AddComponent<CountingAction>();
		var onOff = go.AddComponent<CountingAction>();
		listener.component = watched;
		listener.EnableCallbacks = new ScriptAction[] { onOn };
		listener.DisableCallbacks = new ScriptAction[] { onOff };
		go.SetActive(true);
		// Awake, OnEnable and the listener's enable callback all run during activation itself.
		Assert.Equal(1, awake.runs);
		Assert.Equal(1, enable.runs);
		Assert.Equal(1, onOn.runs);
		// Start and Update need one frame; the post-start action has not run yet.
		Scene.Frames(1);
		Assert.Equal(1, start.runs);
		Assert.Equal(1, update.runs);
		Assert.Equal(0, post.runs);
		Scene.Frames(4);
		// The post-start action runs once within four more frames.
		Assert.Equal(1, post.runs);

		var setEnable = go.AddComponent<SetEnableFunc>();
		setEnable.component = watched;
		setEnable.active = false;
		// Disabling the watched component triggers the listener's DisableCallbacks, which are seen
		// after one frame.
		setEnable.Run();
		Scene.Frames(1);
		Assert.Equal(1, onOff.runs);

		var other = new GameObject("Other");
		var setActive = go.AddComponent<SetActiveFunc>();
		setActive.obj = other;
		// active is left at its default, and the test expects other to end up inactive.
		setActive.Run();
		Assert.False(other.activeSelf);
		var setParent = go.AddComponent<SetParentFunc>();
		setParent.obj = other.transform;
		setParent.parent = go.transform;
		setParent.Run();
		Assert.Same(go.transform, other.transform.parent);
		var scaleX = go.AddComponent<SetLocalScaleXFunc>();
		scaleX.trans = other.transform; scaleX.value = Var(go, 2f);
		scaleX.Run();
		var scaleY = go.AddComponent<SetLocalScaleYFunc>();
		scaleY.trans = other.transform; scaleY.value = Var(go, 3f);
		scaleY.Run();
		var scaleZ = go.AddComponent<SetLocalScaleZFunc>();
		// Z is given an int variable while X and Y get floats.
		scaleZ.trans = other.transform; scaleZ.value = Var(go, 4);
		scaleZ.Run();
		// The expected scale keeps z at 1, so the int value 4 is not applied.
		Assert.Equal(new Vector3(2, 3, 1), other.transform.localScale);

		go.SetActive(false);
		// Deactivating go runs the disable action once.
		Assert.Equal(1, disable.runs);
		UnityEngine.Object.Destroy(go);
	}

	[Fact]
	public void ScriptFunctionsAreCalledByNameWithInAndOutParams()
	{
		var go = Host("Functions");
		// Go is inactive while the function and the call are wired, so every field is set before
		// the object is enabled.
		go.SetActive(false);
		var input = Var(go, 20);
		var output = Var(go, 0);
		var fnIn = Var(go, 0);
		var fnOut = Var(go, 0);
		var double_ = go.AddComponent<AddFunc>();
		double_.lhs = fnIn; double_.rhs = fnIn; double_.dst = fnOut;
		var function = go.AddComponent<ScriptFunction>();
		function.funcName = "Double";
		function.func = double_;
		// fnIn and fnOut belong to the function. AddFunc adds fnIn to itself and stores the result
		// in fnOut.
		function.functionParams = new[] { Param(go, "x", false, fnIn), Param(go, "result", true, fnOut) };
		var call = go.AddComponent<CallScriptFunc>();
		call.eventName = "Double";
		// Call-side parameters are matched by name. x copies input into fnIn; result is marked
		// out, so fnOut is copied back into output. 20 becomes 40.
		call.eventParams = new[] { Param(go, "x", false, input), Param(go, "result", true, output) };
		go.SetActive(true);
		call.Run();
		Assert.Equal(40, output.value);
		// A disabled function is not called: input 1 would give 2, but output stays 40.
		function.enabled = false;
		input.value = 1;
		call.Run();
		Assert.Equal(40, output.value);

		var popup = Host("Popup");
		popup.SetActive(false);
		var hide = popup.AddComponent<SetActiveFunc>();
		hide.obj = popup;
		var close = popup.AddComponent<ScriptFunction>();
		close.funcName = "Close";
		close.func = hide;
		var listener = Host("Listener");
		listener.SetActive(false);
		var closed = listener.AddComponent<CountingAction>();
		var alsoClose = listener.AddComponent<ScriptFunction>();
		alsoClose.funcName = "Close";
		alsoClose.func = closed;
		popup.SetActive(true);
		listener.SetActive(true);
		var callClose = go.AddComponent<CallScriptFunc>();
		callClose.eventName = "Close";
		callClose.eventParams = new ScriptFunctionParam[0];
		// One call to "Close" reaches both ScriptFunctions with that name: the popup hides itself
		// and closed counts 1.
		callClose.Run();
		Assert.False(popup.activeSelf);
		Assert.Equal(1, closed.runs);
		UnityEngine.Object.Destroy(go);
		UnityEngine.Object.Destroy(popup);
		UnityEngine.Object.Destroy(listener);
	}

	static ScriptFunctionParam Param(GameObject go, string name, bool isOut, ScriptVariable variable)
	{
		var p = go.AddComponent<ScriptFunctionParam>();
		p.paramName = name;
		p.isOut = isOut;
		p.variable = variable;
		return p;
	}

	public class E_Score : ModuleEvent
	{
		public int score;
		public string who;
		/// <summary>
		/// The constructor ignores its arguments and leaves score at 0, so the 77 the test expects
		/// is set on the score field by name.
		/// </summary>
		public E_Score(object score, object who) : base(null) { }
	}

	[Fact]
	public void ScriptEventsAreBuiltDispatchedHandledAndBroadcast()
	{
		var go = Host("Events");
		go.SetActive(false);
		var score = Var(go, 0);
		var handled = go.AddComponent<CountingAction>();
		var handle = go.AddComponent<EventHandle>();
		// The handler matches events by the hash of the name "E_Score", the same name the dispatch
		// action uses.
		handle.eventType = Hash.hash("E_Score");
		handle.handles = new ScriptAction[] { handled };
		handle.funcParams = new[] { new EventHandle.Param { name = "score", variable = score } };
		var dispatch = go.AddComponent<DispatchEventAction>();
		dispatch.eventName = "E_Score";
		dispatch.funcParams = new[] { new DispatchEventAction.Param { name = "score", variable = Var(go, 77) } };
		go.SetActive(true);
		E_Score sent = null;
		EventDelegate<E_Score> typed = e => sent = e;
		EventManager.RegisterEventHandler(typed);
		dispatch.Run();
		EventManager.RemoveEventHandler(typed);
		// The typed handler gets an event with score 77. EventHandle copies the score field into
		// its variable and runs its handles once.
		Assert.Equal(77, sent.score);
		Assert.Equal(77, score.value);
		Assert.Equal(1, handled.runs);
		dispatch.eventName = "E_CheckEnterSceneComplete";
		// The completed field of the built event is filled from a bool variable holding false.
		dispatch.funcParams = new[] { new DispatchEventAction.Param { name = "completed", variable = Var(go, false) } };
		E_CheckEnterSceneComplete check = null;
		EventDelegate<E_CheckEnterSceneComplete> checkHandler = e => check = e;
		EventManager.RegisterEventHandler(checkHandler);
		dispatch.Run();
		EventManager.RemoveEventHandler(checkHandler);
		Assert.False(check.completed);
		UnityEngine.Object.Destroy(go);
		EventManager.DispatchEvent(new E_Score(null, null));
		// After go is destroyed its EventHandle no longer reacts, so handled stays at 1.
		Assert.Equal(1, handled.runs);

		var root = Host("Broadcast");
		var hidden = new GameObject("Hidden");
		hidden.transform.SetParent(root.transform);
		var shown = root.AddComponent<ScriptEventHandle>();
		var shownRuns = root.AddComponent<CountingAction>();
		shown.eventName = "open"; shown.handles = new ScriptAction[] { shownRuns };
		var inactive = hidden.AddComponent<ScriptEventHandle>();
		var hiddenRuns = hidden.AddComponent<CountingAction>();
		inactive.eventName = "open"; inactive.handles = new ScriptAction[] { hiddenRuns };
		var other = root.AddComponent<ScriptEventHandle>();
		other.eventName = "close"; other.handles = new ScriptAction[] { hiddenRuns };
		hidden.SetActive(false);
		var broadcast = root.AddComponent<ScriptEventDispatch>();
		broadcast.obj = root; broadcast.eventName = "open";
		// Without includeInactive only active handlers named "open" run, so the handler on the
		// hidden child is skipped.
		broadcast.Run();
		Assert.Equal(1, shownRuns.runs);
		Assert.Equal(0, hiddenRuns.runs);
		broadcast.includeInactive = true;
		broadcast.Run();
		Assert.Equal(2, shownRuns.runs);
		// includeInactive reaches the hidden child. The "close" handler also points to hiddenRuns
		// but never runs, so the count of 1 shows that names are filtered too.
		Assert.Equal(1, hiddenRuns.runs);
		UnityEngine.Object.Destroy(root);
	}
}
