/*
 * Sits on a LogicObject's GameObject and links back to it, so scene code can reach the logic
 * components. OnAwake passes this object to the static OnAwakeCallback hook, which the default gfx
 * factory calls after binding.
 */
using UnityEngine;

public class LogicObjectGfx : MonoBehaviour
{
	public delegate void OnAwakeMethod(LogicObjectGfx gfx);
	public static OnAwakeMethod OnAwakeCallback;

	private LogicObject _logicObject;
	public LogicObject logicObject{
		get{ return _logicObject; }
	}

	private Transform _transform;
	public Transform Transform{
		get{ 
			if (_transform == null) 
			{
				_transform = transform;				
			}
			return _transform; 
		}
	}
	
	public void SetLogicObject(LogicObject logicObject)
	{
		_logicObject = logicObject;
	}
	
	public T GetLogicComponent<T>() where T:ObjectComponent
	{
		return logicObject.GetComponent<T>();
	}

	public void OnAwake()
	{
		if (OnAwakeCallback != null) {
			OnAwakeCallback(this);
		}
	}
}
