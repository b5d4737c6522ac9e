using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using hcore;

/// <summary>
/// Base class of the UI windows and their manager. A window is the prefab named by its row in
/// Table_UIWnd, instantiated once and kept while shown or hidden unless its row says
/// DestroyOnHide.
/// </summary>
public class UIBehavior : MonoBehaviour
{
	private static Dictionary<string, UIBehavior> _windows = new Dictionary<string, UIBehavior>();

	public static void ShowUIByNameCallback(string name, Action<UIBehavior> callback, object[] args)
	{
		Table_UIWnd row = Table_UIWnd.getByName(name);
		if (row == null)
		{
			LogSystem<UIBehaviorLog>.Error("ShowUI unknown window: " + name);
			return;
		}
		UIBehavior window;
		if (_windows.TryGetValue(name, out window) && window != null)
		{
			window.Show(callback, args);
			return;
		}
		Singleton<AssetLoader>.instance.LoadAsset<GameObject>(row.Path, (prefab) =>
		{
			if (_windows.TryGetValue(name, out window) && window != null)
			{
				window.Show(callback, args);
				return;
			}
			window = prefab == null ? null : UnityEngine.Object.Instantiate(prefab).GetComponent<UIBehavior>();
			if (window == null)
			{
				LogSystem<UIBehaviorLog>.Error("ShowUI no window in prefab: " + row.Path);
				return;
			}
			_windows[name] = window;
			window.Show(callback, args);
		});
	}

	/// <summary>
	/// Activates the window, hands args to its OnShow method when it has one that takes them, runs
	/// its OnShowUIActions and sends OnVisiable, then calls callback.
	/// </summary>
	private void Show(Action<UIBehavior> callback, object[] args)
	{
		gameObject.SetActive(true);
		MethodInfo onShow = ScriptableUtils.getMethod(GetType(), "OnShow");
		if (onShow != null && onShow.GetParameters().Length == args.Length)
		{
			onShow.Invoke(this, args);
		}
		foreach (OnShowUIAction action in GetComponentsInChildren<OnShowUIAction>(true))
		{
			action.Run();
		}
		gameObject.BroadcastMessage("OnVisiable");
		if (callback != null)
		{
			callback(this);
		}
	}

	/// <summary>
	/// Runs the OnHideUIActions, sends OnInVisiable and deactivates the window; destroys it when its
	/// row says DestroyOnHide or destroy is set.
	/// </summary>
	public static void HideUI(string name, bool destroy)
	{
		UIBehavior window;
		if (!_windows.TryGetValue(name, out window) || window == null)
		{
			return;
		}
		foreach (OnHideUIAction action in window.GetComponentsInChildren<OnHideUIAction>(true))
		{
			action.Run();
		}
		window.gameObject.BroadcastMessage("OnInVisiable");
		window.gameObject.SetActive(false);
		Table_UIWnd row = Table_UIWnd.getByName(name);
		if (destroy || (row != null && row.DestroyOnHide))
		{
			_windows.Remove(name);
			UnityEngine.Object.Destroy(window.gameObject);
		}
	}

	/// <summary>
	/// The loaded window of type T with that name; a null name takes any.
	/// </summary>
	public static T GetUIBehaviour<T>(string name) where T : UIBehavior
	{
		foreach (KeyValuePair<string, UIBehavior> pair in _windows)
		{
			if ((name == null || pair.Key == name) && pair.Value is T && pair.Value != null)
			{
				return (T)pair.Value;
			}
		}
		return null;
	}
}
