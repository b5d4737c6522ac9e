/*
 * A singleton registry of live LogicObjects keyed by id, plus a static map from component type
 * index to Type. Its InitOnLoad step installs the default gfx hook on LogicObject. Destroy tears
 * down every registered object that is not flagged dontDestroyOnLoad and keeps the rest
 * registered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using hcore;


public class LogicObjectManager : Singleton<LogicObjectManager>
{

	private Dictionary<int, LogicObject> _allLogicObjects = new Dictionary<int, LogicObject>();
	public Dictionary<int, LogicObject> AllLogicObjects{
		get{
			return _allLogicObjects;
		}
	}

	public LogicObject GetLogicObject(int id)
	{
		LogicObject obj;
		if (_allLogicObjects.TryGetValue (id, out obj)) {
			return obj;
		}
		return null;
	}

	public void AddLogicObject(LogicObject logicObject)
	{
		// A duplicate id logs an error and keeps the object that was registered first.
		if (_allLogicObjects.ContainsKey(logicObject.logicObjectId)) {
			LogSystem<LogicLog>.Error("AddLogicObject duplicate id: "+logicObject.logicObjectId);
			return;
		}
		LogSystem<LogicLog>.Info("AddLogicObject id: "+logicObject.logicObjectId);
		_allLogicObjects.Add(logicObject.logicObjectId, logicObject);
	}
	
	public void RemoveLogicObject(LogicObject logicObject)
	{		
		if (!_allLogicObjects.ContainsKey(logicObject.logicObjectId)) {
			LogSystem<LogicLog>.Warn("RemoveLogicObject object not found! id: "+logicObject.logicObjectId);
			return;
		}
		_allLogicObjects.Remove(logicObject.logicObjectId);
	}

	public void RemoveLogicObject(int logicObjectId)
	{
		if (!_allLogicObjects.ContainsKey(logicObjectId)) {
			LogSystem<LogicLog>.Warn("RemoveLogicObject object not found! id: "+logicObjectId);
			return;
		}
		_allLogicObjects.Remove(logicObjectId);
	}

	/// <summary>
	/// Init has to run before a LogicObject's Start for that object to get the default GameObject.
	/// </summary>
	[InitOnLoad]
	private static void InitOnLoads()
	{
		LogicObjectManager.instance.Init();
	}

	private void Init()
	{
		// The default gfx: each logic object gets a GameObject with a LogicObjectGfx bound to it.
		LogicObject.CreateLogicObjectGfxMethod = (logicObject, layer) =>
		{
			// The GameObject is named after the id, so id 7 gives LogicObject_7. The gameObject
			// setter runs before OnAwake, so the callback sees a fully bound pair.
			var gfx = new GameObject("LogicObject_" + logicObject.logicObjectId).AddComponent<LogicObjectGfx>();
			gfx.SetLogicObject(logicObject);
			logicObject.gameObject = gfx.gameObject;
			gfx.OnAwake();
		};
	}

	private static Dictionary<int, Type> componentFactory = new Dictionary<int, Type>();	
	/// <summary>
	/// Dictionary.Add throws on a second registration of the same index, including two unattributed
	/// types that share -1.
	/// </summary>
	public static void RegistryComponent<T>() where T : ObjectComponent {
		int index = ObjectComponent.getComponentType(typeof(T));
		componentFactory.Add(index, typeof(T));
	}
	
	/// <summary>
	/// Returns null for an index that was never registered.
	/// </summary>
	public static Type GetComponentFactory(int componentType) {
		Type type = null;
		componentFactory.TryGetValue(componentType, out type);
		return type;
	}

	public void Destroy ()
	{
		// Building a new map avoids removing entries while enumerating, which would invalidate the
		// enumerator.
		Dictionary<int, LogicObject> newList = new Dictionary<int, LogicObject>();
		foreach(LogicObject lo in _allLogicObjects.Values)
		{
			if (lo.dontDestroyOnLoad) {
				newList.Add(lo.logicObjectId, lo);
			}
			else {
				lo.Destroy();
			}
		}
		_allLogicObjects = newList;
	}
}
