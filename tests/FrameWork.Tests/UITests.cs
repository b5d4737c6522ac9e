/*
 * Tests ShowUIAction and HideUIAction against windows registered by the static constructor. Each
 * window is a Table_UIWnd row plus an inactive prefab whose child carries show, visible, hide and
 * invisible hooks; each hook bumps a TallyAction counter keyed "<window>.<event>". InEditor
 * switches to non-playing mode and routes AssetLoader to the prefab dictionary, counting loads in
 * the process. Counters and windows are static and outlive a fact, so the hide test reads the
 * shown count before showing again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class TallyAction : ScriptAction
{
	public static Dictionary<string, int> tally = new Dictionary<string, int>();
	public string key;
	/// <summary>
	/// Missing keys count from 0, so the first run stores 1.
	/// </summary>
	protected override void RunImp() { tally[key] = Count(key) + 1; }
	public static int Count(string key) { int n; return tally.TryGetValue(key, out n) ? n : 0; }
}

public class TestWindow : SingletonUIBehaviour<TestWindow>
{
	public string shownWith;
	void OnShow(string title, int count) { shownWith = title + count; }
}

public static class TestUIFunctions
{
	public static void TestWindowOnShow(string title, int count) { }
}

public class UITests
{
	static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
	static int loads;

	static UITests()
	{
		Scene.Ensure();
		// TestUIFunctions holds a method whose parameter list matches TestWindow.OnShow.
		ScriptDataTypes.ShowUIFunctionTypes = typeof(TestUIFunctions);
		AddWindow<TestWindow>("TestWindow", "ui/testwindow", false);
		AddWindow<TestWindow>("DoomedWindow", "ui/doomed", true);
		GameObject generic = AddWindow<UIBehavior>("UIBehavior", "ui/generic", false);
		var title = generic.AddComponent<CommonVariable<string>>();
		var parameters = generic.AddComponent<OnShowUIParams>();
		// The generic window declares one named parameter, title, bound to its own string
		// variable.
		parameters.showParams = new[] { new ShowUIAction.Param { name = "title", variable = title } };
	}

	/// <summary>A window row, its prefab and its file in the editor's asset folder, as a game has them.</summary>
	static GameObject AddWindow<T>(string name, string path, bool destroyOnHide) where T : UIBehavior
	{
		// Column 7 is the destroy-on-hide flag that the hide test relies on; the other columns are
		// zero.
		new Table_UIWnd().Load(new List<string> { name, path, "0", "0", "0", "0", "0", destroyOnHide ? "1" : "0", "0", "0", "0", "0" });
		var prefab = new GameObject(name);
		// Kept inactive so the template's components do not start on the template itself.
		prefab.SetActive(false);
		prefab.AddComponent<T>();
		var child = new GameObject("Content");
		child.transform.SetParent(prefab.transform);
		child.AddComponent<OnShowUIAction>().notify = new ScriptAction[] { Tally(child, name + ".shown") };
		child.AddComponent<OnVisiableFunc>().action = Tally(child, name + ".visible");
		child.AddComponent<OnHideUIAction>().notify = new ScriptAction[] { Tally(child, name + ".hidden") };
		child.AddComponent<OnInVisiableFunc>().action = Tally(child, name + ".invisible");
		string assetPath = "Assets/Game/Bundle/" + path + ".prefab";
		Directory.CreateDirectory(Path.GetDirectoryName(assetPath));
		// An empty file gives the asset path a presence on disk, and the same path keys the prefab
		// that InEditor's loader returns.
		File.WriteAllText(assetPath, "");
		prefabs[assetPath] = prefab;
		return prefab;
	}

	static TallyAction Tally(GameObject go, string key)
	{
		var action = go.AddComponent<TallyAction>();
		action.key = key;
		return action;
	}

	static void InEditor(Action action)
	{
		// The finally block restores playing mode and clears the loader even when an assertion
		// inside the action throws.
		Application.isPlaying = false;
		AssetLoader.LoadAssetFunc = (path, type) => { loads++; return prefabs[path]; };
		try { action(); }
		finally
		{
			Application.isPlaying = true;
			AssetLoader.LoadAssetFunc = null;
		}
	}

	static ShowUIAction Show(string window, params ShowUIAction.Param[] parameters)
	{
		var go = new GameObject("Caller");
		var show = go.AddComponent<ShowUIAction>();
		show.behaviorName = window;
		show.showParams = parameters;
		// The callback tally shows the show request has completed.
		show.callback = new ScriptAction[] { Tally(go, window + ".callback") };
		return show;
	}

	static ShowUIAction.Param Param<T>(string name, T value)
	{
		var v = new GameObject("Value").AddComponent<CommonVariable<T>>();
		v.value = value;
		return new ShowUIAction.Param { name = name, variable = v };
	}

	[Fact]
	public void ShowUIActionShowsAWindowWithItsNamedParameters()
	{
		InEditor(() =>
		{
			// Parameters are matched by name, not order: count 3 and title "Hi" arrive as
			// OnShow("Hi", 3), giving "Hi3".
			Show("TestWindow", Param("count", 3), Param("title", "Hi")).Run();
			Assert.True(Scene.RunUntil(() => TallyAction.Count("TestWindow.callback") == 1));
		});
		var window = UIBehavior.GetUIBehaviour<TestWindow>("TestWindow");
		Assert.True(window.gameObject.activeSelf);
		Assert.Equal("Hi3", window.shownWith);
		Assert.Equal(1, TallyAction.Count("TestWindow.shown"));
		Assert.Equal(1, TallyAction.Count("TestWindow.visible"));
		Assert.Same(window, new UIBehaviorRef<TestWindow>().Value);
		Assert.Same(window, TestWindow.instance);

		Show("NoSuchWindow").Run();
		Scene.Frames(5);
		// Five frames pass for an unknown window, and the callback never runs.
		Assert.Equal(0, TallyAction.Count("NoSuchWindow.callback"));
	}

	[Fact]
	public void TheGenericWindowReceivesItsValuesThroughOnShowUIParams()
	{
		InEditor(() =>
		{
			// unused has no matching declared parameter and is ignored; title reaches the window's
			// variable.
			Show("UIBehavior", Param("title", "Hello"), Param("unused", 1)).Run();
			Assert.True(Scene.RunUntil(() => TallyAction.Count("UIBehavior.callback") == 1));
		});
		var window = UIBehavior.GetUIBehaviour<UIBehavior>("UIBehavior");
		Assert.Equal("Hello", window.GetComponent<CommonVariable<string>>().value);
		Assert.Equal(1, TallyAction.Count("UIBehavior.visible"));
	}

	[Fact]
	public void HideUIActionHidesKeepsOrDestroysAsTheRowSays()
	{
		InEditor(() =>
		{
			Show("TestWindow").Run();
			Show("DoomedWindow").Run();
			Assert.True(Scene.RunUntil(() => UIBehavior.GetUIBehaviour<TestWindow>("TestWindow") != null && UIBehavior.GetUIBehaviour<TestWindow>("DoomedWindow") != null));
		});
		var kept = UIBehavior.GetUIBehaviour<TestWindow>("TestWindow");
		var doomed = UIBehavior.GetUIBehaviour<TestWindow>("DoomedWindow");
		int loadsBefore = loads;
		var hide = new GameObject("Hider").AddComponent<HideUIAction>();
		hide.behaviorName = "TestWindow";
		hide.Run();
		hide.behaviorName = "DoomedWindow";
		hide.Run();
		Assert.False(kept.gameObject.activeSelf);
		Assert.Equal(1, TallyAction.Count("TestWindow.hidden"));
		Assert.Equal(1, TallyAction.Count("TestWindow.invisible"));
		Assert.Equal(1, TallyAction.Count("DoomedWindow.invisible"));
		// Uses the engine's == rather than a null check, because a destroyed object compares equal
		// to null while the reference still exists.
		Assert.True(doomed == null);
		Assert.Null(UIBehavior.GetUIBehaviour<TestWindow>("DoomedWindow"));

		int shown = TallyAction.Count("TestWindow.shown");
		InEditor(() => Show("TestWindow").Run());
		Assert.True(kept.gameObject.activeSelf);
		Assert.Equal(shown + 1, TallyAction.Count("TestWindow.shown"));
		// With a null name the lookup still finds the kept window by its type.
		Assert.Same(kept, UIBehavior.GetUIBehaviour<TestWindow>(null));
		// The hidden window is reactivated, so no prefab load happens.
		Assert.Equal(loadsBefore, loads);
	}
}
