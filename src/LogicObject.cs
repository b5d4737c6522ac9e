/*
 * A logic-side game object that owns ObjectComponents and IComponentGfx instances and finds each
 * one through a per-type slot table indexed by the ComponentTypeAttribute integer. The constructor
 * sizes the slot tables from the static type counts and registers Update with TimerManager. Start
 * builds the visuals through the static CreateLogicObjectGfxMethod hook, starts the logic
 * components, starts the gfx components in start order, and then post-starts the logic components.
 * Update ticks every component and, once all report ready, raises E_ObjectReady and calls the
 * ready callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using hcore;
using FrameWork.Event;


public class LogicObject : MessageDispatcher
{
	/// <summary>
	/// These slot-table sizes must be set before any LogicObject is built, because the constructor
	/// reads them; a type index at or above the count is out of range for every lookup.
	/// </summary>
	public static int ComponentTypeNumber = 0;
	public static int GfxComponentTypeNumber = 0;

	private int _flags = 0;
	/// <summary>
	/// Flag n is bit 1&lt;&lt;n, so flag 3 tests mask 8. C# masks the shift count, which limits the
	/// usable flags to 0 through 31.
	/// </summary>
	public bool getFlag(int flag)
	{
		return (_flags & (1 << flag)) != 0;
	}
	public void setFlag(int flag, bool value = true)
	{
		if (value) {
			_flags |= (1 << flag);
		} else {
			_flags &= ~(1 << flag);
		}
	}
    private int _layer = 0;
    public int layer { get { return _layer; } set { _layer = value; } }
    /// <summary>
    /// The hook that builds the visual GameObject during Start; LogicObjectManager.Init installs
    /// the default one.
    /// </summary>
    public static Action<LogicObject, int> CreateLogicObjectGfxMethod;
	private int _id;
	public int logicObjectId{
		get{ return _id; }
	}
	
	/// <summary>
	/// _allComponentIndexs[type] holds that type's position in _allComponents, or -1 when empty.
	/// Adding types 2 and then 0 gives slots [1,-1,0].
	/// </summary>
	private List<int> _allComponentIndexs = new List<int>();
	private List<ObjectComponent> _allComponents = new List<ObjectComponent>();
	
	private List<int> _allGfxComponentIndexs = new List<int>();
	private List<IComponentGfx> _allGfxComponents = new List<IComponentGfx>();
	
	public LogicObject (int id, int layer = 0)
	{
		_id = id;
        _layer = layer;
		for (int i = 0; i < ComponentTypeNumber; i++) {
			_allComponentIndexs.Add(-1);
		}
		for (int i = 0; i < GfxComponentTypeNumber; i++) {
			_allGfxComponentIndexs.Add(-1);
		}
		// Destroy removes this registration.
		TimerManager.instance.AddUpdate (Update);
	}
	
	~LogicObject()
	{
		TimerManager.instance.RemoveUpdate (Update);
	}
	
	protected Transformf _transform = new Transformf();

	public int Flags{
		set{ _flags = value; }
	}
	/// <summary>
	/// Wraps the GameObject's Transform lazily only when _transform has been set to null and a
	/// GameObject exists; Start replaces the wrapper regardless.
	/// </summary>
	public Transformf transform{
		get{ 
			if (_transform == null && _gameObjectTransform!=null) {
				_transform = new Transformf(_gameObjectTransform);
			}
			return _transform;
		}
		set{
			_transform = value;
		}
	}
	
	protected  GameObject _gameObject;
	protected Transform _gameObjectTransform;
	public GameObject gameObject{
		get{ return _gameObject; }
		// Caches the Transform as well, so assigning null throws here.
		set{ 
			_gameObject = value; 
			_gameObjectTransform = _gameObject.transform;
		}
	}
	public Transform gameObjectTransform{
		get{ return _gameObjectTransform; }
	}
	public T GetGameComponent<T>()
	{
		return _gameObject.GetComponent<T>();
	}
	
	/// <summary>
	/// Maps T to its attribute index and then to its slot. It returns null for an unattributed
	/// type, for an empty slot, or after Destroy, which clears the list but leaves the slots set.
	/// </summary>
	public T GetComponent<T>() where T : ObjectComponent
	{
		int index = ObjectComponent.getComponentType(typeof(T));
		// An unattributed type (-1) has no slot in the table.
		int listIndex = index != -1 ? _allComponentIndexs[index] : -1;
		if (index != -1 && listIndex != -1) 
		{
			if(listIndex < _allComponents.Count)
				return _allComponents[listIndex]  as T;
			return null;
		}
		return null;
	}
	
	public ObjectComponent GetComponent(int componentType)
	{
		int listIndex = componentType != -1 ? _allComponentIndexs[componentType] : -1;
		if (componentType != -1 && listIndex != -1) 
		{
			if(listIndex < _allComponents.Count)
				return _allComponents[listIndex];
			return null;
		}
		return null;
	}
	
	/// <summary>
	/// The slot comes from the instance's runtime type. A duplicate type logs an error and leaves
	/// the object unchanged. The slot is written before Add, so it equals the new item's position.
	/// </summary>
	public void AddComponent(ObjectComponent component)
	{
		int index = ObjectComponent.getComponentType(component.GetType());
		if (index != -1 && _allComponentIndexs[index] != -1) {
			LogSystem<LogicLog>.Error("AddComponent duplicate type: "+index);
			return;
		}
		// Same order as in the other overloads: record the index, add, set the owner, then Awake.
		// An unattributed type (-1) is added without a slot.
		if (index != -1)
			_allComponentIndexs[index] = _allComponents.Count;
		_allComponents.Add(component);
		component.logicObject = this;
		component.Awake();
	}
	
	/// <summary>
	/// The slot comes from typeof(T), not the runtime type, so a subclass passed as its base type
	/// is filed under the base's index.
	/// </summary>
	public void AddComponent<T>(T component) where T : ObjectComponent
	{
		int index = ObjectComponent.getComponentType(typeof(T));
		if (index != -1 && _allComponentIndexs[index] != -1) {
			LogSystem<LogicLog>.Error("AddComponent duplicate type: "+index);
			return;
		}
		if (index != -1)
			_allComponentIndexs[index] = _allComponents.Count;
		_allComponents.Add(component);
		component.logicObject = this;
		component.Awake();
	}
	
	/// <summary>
	/// T is constructed before the duplicate check. On a duplicate, that instance is dropped and
	/// null is returned.
	/// </summary>
	public T AddComponent<T>() where T : ObjectComponent,new()
	{
		T component = new T();
		int index = ObjectComponent.getComponentType(typeof(T));
		if (index != -1 && _allComponentIndexs[index] != -1) {
			LogSystem<LogicLog>.Error("AddComponent duplicate type: "+index);
			return default(T);
		}
		if (index != -1)
			_allComponentIndexs[index] = _allComponents.Count;
		_allComponents.Add(component);
		component.logicObject = this;
		component.Awake();
		return component;
	}
	
	/// <summary>
	/// Uses the same slot lookup as GetComponent, but on the gfx tables; the index still comes from
	/// ObjectComponent.getComponentType.
	/// </summary>
	public T GetGfxComponent<T>() where T : class, IComponentGfx{
		int index = ObjectComponent.getComponentType(typeof(T));
		int listIndex = index != -1 ? _allGfxComponentIndexs[index] : -1;
		if (index != -1 && listIndex != -1) 
		{
			if(listIndex < _allGfxComponents.Count)
				return _allGfxComponents[listIndex]  as T;
			return default(T);
		}
		return default(T);
	}
	
	/// <summary>
	/// Unlike AddComponent, this sets no owner and calls no Awake.
	/// </summary>
	public void AddGfxComponent(IComponentGfx component){
		int index = ObjectComponent.getComponentType(component.GetType());
		if (index != -1 && _allGfxComponentIndexs[index] != -1) {
			LogSystem<LogicLog>.Error("AddComponent duplicate type: "+index);
			return;
		}
		if (index != -1)
			_allGfxComponentIndexs[index] = _allGfxComponents.Count;
		_allGfxComponents.Add(component);
	}
	
	/// <summary>
	/// Order matters here: ticking stops first, then each logic component is destroyed, then the
	/// GameObject. The gfx lists and the slot tables are left untouched.
	/// </summary>
	public void Destroy()
	{
		TimerManager.instance.RemoveUpdate (Update);
		for(int i=0;i<_allComponents.Count;i++)
		{
			_allComponents[i].Destroy();
		}
		//Destroy gfx
		UnityEngine.Object.Destroy(_gameObject);
		
		_destroyed = true;
		_allComponents.Clear();
	}
	
	private bool _destroyed = false;
	public bool destroyed{
		get{
			return _destroyed;
		}
	}
	public bool ready = false;
	private System.Action _readyCallback;
	public bool dontDestroyOnLoad;
	public object extData;

	private EventDispatcher _EventDispatcher = new EventDispatcher();

	/// <summary>
	/// Resetting ready makes Update check readiness again. Gfx creation runs first, so gameObject
	/// is already set when each component's Start runs.
	/// </summary>
	public void Start(System.Action readyCallback=null)
	{
		ready = false;
		_readyCallback = readyCallback;
        if (CreateLogicObjectGfxMethod != null)
        {
            CreateLogicObjectGfxMethod(this, _layer);
        }
		
		for (int i=0; i<_allComponents.Count; i++)
		{
			_allComponents[i].Start();
		}
		
		// Sorting a copy keeps _allGfxComponents in registration order, which the slots index
		// into. List.Sort is not stable, so gfx components with equal start orders may start in
		// any order.
		List<IComponentGfx> allGfxComponentsSorted = new List<IComponentGfx>(_allGfxComponents);
		allGfxComponentsSorted.Sort((IComponentGfx x, IComponentGfx y) => {
			return x.GetStartOrder().CompareTo(y.GetStartOrder());
		});
		for (int i = 0; i < allGfxComponentsSorted.Count; i++) {
			allGfxComponentsSorted[i].OnStart();
		}

		for (int i=0; i<_allComponents.Count; i++)
		{
			_allComponents[i].PostStart();
		}
		
		EventManager.DispatchEvent( new E_OnLogicObjectCreated(this) );

		// Wraps whatever Transform the gfx hook set; without a hook, that Transform is null.
		_transform = new Transformf (_gameObjectTransform);
	}
	
	/// <summary>
	/// Once ready becomes true the check is skipped, so the ready event fires once per Start. With
	/// no components, the first Update is already ready.
	/// </summary>
	public void Update()
	{
		for (int i=0; i<_allComponents.Count; i++)
		{
			_allComponents[i].Update();
		}
		if (!ready) {
			ready = true;
			foreach (ObjectComponent com in _allComponents) {
				if (!com.ready) {
					ready = false;
					break;
				}
			}
			if (ready) {
				DispatchEvent (new E_ObjectReady ());
				if (_readyCallback != null) {
					_readyCallback ();
				}
			}
		}
	}
	
	public void ProcessMsg(Message msg)
	{
		Dispatch (msg);
	}
	
	/// <summary>
	/// Starts one component outside the LogicObject.Start sequence and then calls OnStart on its
	/// gfx, if it has one.
	/// </summary>
	public static void Start(ObjectComponent component)
	{
		component.Start();
		if(component.GetGfx() != null)
			component.GetGfx().OnStart();
	}

	public void RegisterHandler<T>(EventDelegate<T> d) where T : ModuleEvent
	{
		_EventDispatcher.RegisterHandler<T>(d);
	}

	public void RemoveHandler<T>(EventDelegate<T> d) where T : ModuleEvent
	{
		_EventDispatcher.RemoveHandler<T>(d);
	}

	public void DispatchEvent(ModuleEvent msg)
	{
		_EventDispatcher.Dispatch(msg);
	}
}

/// <summary>
/// Holds the slot index used by the component lookups. Each class carries at most one, and
/// subclasses do not inherit it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class ComponentTypeAttribute : System.Attribute {
    private int type;
    public ComponentTypeAttribute(int type) {
        this.type = type;
    }
    public int getType() {
        return type;
    }
}
