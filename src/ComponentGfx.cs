/*
 * A MonoBehaviour that is the visual side of one logic component. SetObjectComponent binds it to
 * an ObjectComponent, and through that it reaches the owning LogicObject and its id.
 * LogicObject.Start calls OnStart on its gfx components in ascending GetStartOrder, so overriding
 * GetStartOrder moves a component earlier or later in that pass.
 */
using UnityEngine;
using System;

public class ComponentGfx : MonoBehaviour, IComponentGfx {
	
	protected ObjectComponent _objComponent;
	/// <summary>
	/// Requires SetObjectComponent to have run first; unlike logicObject, this getter has no null
	/// guard.
	/// </summary>
	public int LogicObjectId{
		get{ return _objComponent.logicObjectId; }
	}
	public LogicObject logicObject{
		get{ 
			if(_objComponent == null)
				return null;
			return _objComponent.logicObject;
		}		
	}
	
	private Transform _transform;
	public Transform Transform{
		get{ 
			if (_transform == null) {
				_transform = transform;
			}
			return _transform; 
		}
	}
	
	//统一的坐标
	public Vector3 position{
		get{ return Transform.position; }
	}
	
	public void SetObjectComponent(ObjectComponent objComponent)
	{
		_objComponent = objComponent;
	}

	public virtual void OnStart()
	{
	}
	
	public virtual void OnDestroyed()
	{}

	public virtual int GetStartOrder()
	{
		return 0;
	}
	
	/// <summary>
	/// Returns the int from the type's own ComponentTypeAttribute, or -1 when it has none; passing
	/// false means attributes on base classes are not searched.
	/// </summary>
	public static int getComponentType(Type type) {	    
	    foreach (var obj in type.GetCustomAttributes(false)) {
	        if (obj.GetType() == typeof(ComponentTypeAttribute)) {
	            ComponentTypeAttribute attri = (ComponentTypeAttribute)obj;
	            if (attri != null) {
	                return attri.getType();
	            }
	        }
	    }
		return -1;
	}
}
