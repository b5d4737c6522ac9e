/*
 * Script variables that compute their value on each read: integer sum and difference, enabled and
 * active state, child components by type name, collection count, a fixed enum int and a
 * LogicObject component lookup. A named-event pair lets ScriptEventDispatch run every
 * ScriptEventHandle under a GameObject whose eventName matches. getValue returns a boxed object,
 * and getType names the type callers should cast it to.
 */
using System.Collections;
using UnityEngine;

/*
 * 运算相关
 */

public class AddVariable : ScriptVariable
{
	public ScriptVariable lhs;
	public ScriptVariable rhs;
	
	/// <summary>
	/// Missing or non-int operands log an error and read as boxed 0, so bad input yields zero
	/// rather than an exception.
	/// </summary>
	public override object getValue()
	{
		if (lhs == null || rhs == null) 
		{
			LogError("");
			return 0;
		}
		if (lhs.getType() != typeof(int) || rhs.getType() != typeof(int)) 
		{
			LogError("");
			return 0;
		}
		
		return (int)lhs.getValue() + (int)rhs.getValue();
	}
	
	public override System.Type getType()
	{
		return typeof(int);
	}
}
public class SubVariable : ScriptVariable
{
	public ScriptVariable lhs;
	public ScriptVariable rhs;
	
	public override object getValue()
	{
		if (lhs == null || rhs == null) 
		{			
			LogError("");
			return 0;
		}
		if (lhs.getType() != typeof(int) || rhs.getType() != typeof(int)) 
		{
			LogError("");
			return 0;
		}
		
		return (int)lhs.getValue() - (int)rhs.getValue();
	}
	
	public override System.Type getType()
	{
		return typeof(int);

	}
}

public class ScriptEventHandle : ScriptAction
{
	public string eventName;
	public ScriptAction[] handles;
	
	protected override void RunImp()
	{
		foreach(ScriptAction action in handles)
		{
			action.Run();
		}
	}
}
public class ScriptEventDispatch : ScriptAction
{
	public GameObject obj;
	public string eventName;
	public bool includeInactive;

	protected override void RunImp()
	{
		// Searches obj and all of its descendants; includeInactive also reaches handles on
		// inactive objects. Names are compared with ordinal string equality.
		ScriptEventHandle[] handles = obj.GetComponentsInChildren<ScriptEventHandle>(includeInactive);
		foreach(ScriptEventHandle handle in handles)
		{
			if(handle.eventName == eventName)
			{
				handle.Run();
			}
		}
	}
}
public class IsEnabledVariable : ScriptVariable
{
	public MonoBehaviour obj;
	public ScriptVariable variable;
	/// <summary>
	/// Chooses the target in this order: the MonoBehaviour that variable yields, then variable
	/// itself, then obj, then this component.
	/// </summary>
	public override object getValue ()
	{
		if(variable != null)
		{
			MonoBehaviour target = (MonoBehaviour)variable.getValue();
			if(target != null)
				return target.enabled;
			return ((MonoBehaviour)variable).enabled;
		}
		else if(obj != null)
			return obj.enabled;
		return this.enabled;
	}
	public override System.Type getType ()
	{
		return typeof(bool);
	}

}
public class ChildrenScriptVariable : ScriptVariable
{
	public string ScriptType;
	public GameObject obj;
	public override object getValue ()
	{
		// Resolves the type from its name on every read and returns the matching components on obj
		// and its children as an array.
		return obj.GetComponentsInChildren(ScriptableUtils.GetType(ScriptType));
	}
	public override System.Type getType ()
	{
		// Builds an array type from the name. Type.GetType returns null when the built name does
		// not resolve, and an empty name returns null directly.
		if(!string.IsNullOrEmpty(ScriptType))
			return System.Type.GetType(ScriptableUtils.GetAssemblyQualifiedArrayTypeName(ScriptableUtils.GetAssemblyQualifiedTypeNameByName(ScriptType)));
		return null;
	}
}
public class GameObjectActiveVariable : ScriptVariable
{
	public GameObject obj;
	public ScriptVariable variable;
	/// <summary>
	/// GameObject and Transform values are read directly. Any other value is cast to MonoBehaviour,
	/// and when that value is null the variable's own GameObject is used.
	/// </summary>
	public override object getValue ()
	{
		if(variable != null)
		{
			if(variable.getType() == typeof(GameObject))
				return ((GameObject)variable.getValue()).activeSelf;
			
			if(variable.getType() == typeof(Transform))
				return ((Transform)variable.getValue()).gameObject.activeSelf;			
			
			MonoBehaviour target = (MonoBehaviour)variable.getValue();
			if(target != null)
				return target.gameObject.activeSelf;
			return ((MonoBehaviour)variable).gameObject.activeSelf;
		}
		else if(obj != null)
			return obj.activeSelf;
		return this.gameObject.activeSelf;
	}
	public override System.Type getType ()
	{
		return typeof(bool);
	}

}
public class CollectionCountVariable : ScriptVariable
{
	public ScriptVariable data;

	public override object getValue ()
	{
		// A missing source or a value that is no collection counts 0.
		if(data == null)
		{
			LogError("null data!");
			return 0;
		}
		// Only non-generic ICollection is counted. Arrays and List<T> qualify, but a HashSet<T>
		// reads as 0.
		ICollection collection = data.getValue() as ICollection;
		return collection == null ? 0 : collection.Count;
	}

	public override System.Type getType ()
	{
		return typeof(int);
	}
}
public class EnumVariable : ScriptVariable
{
    [ReadOnly]
    public int value;
	/// <summary>
	/// Returns the raw stored number, which getType reports as int.
	/// </summary>
	public override object getValue ()
	{
		return value;
	}

	public override System.Type getType ()
	{
		return typeof(int);
	}
}
public class ObjectComponentVariable : ScriptVariable
{
	public ScriptVariable objVariable;
	public GameObject objGame;
	[ReadOnly]
	public int componentType;
	[ReadOnly]
	public string componentName;

	/// <summary>
	/// The source is chosen in this order: objVariable when it reports LogicObject or GameObject,
	/// then objGame. A GameObject counts only through its LogicObjectGfx, and the component is
	/// found by componentType's slot, so -1 gives null.
	/// </summary>
	public override object getValue ()
	{
		if (objVariable != null) 
		{
			if(objVariable.getType() == typeof(LogicObject))
			{
				LogicObject logicObj = (LogicObject)objVariable.getValue();
				return logicObj.GetComponent(componentType);
			}
			else if (objVariable.getType() == typeof(GameObject)) {
				GameObject gameObj = (GameObject)objVariable.getValue();
				LogicObjectGfx gfx = gameObj.GetComponent<LogicObjectGfx>();
				if(gfx == null)
					return null;
				return gfx.logicObject.GetComponent(componentType);
			}
			return null;
		}
		else if(objGame != null)
		{
			LogicObjectGfx gfx = objGame.GetComponent<LogicObjectGfx>();
			if(gfx == null)
				return null;
			return gfx.logicObject.GetComponent(componentType);
		}
		return null;
	}

	/// <summary>
	/// A non-empty dataType wins; otherwise the whole lookup runs just to report the runtime type,
	/// which is null when nothing is found.
	/// </summary>
	public override System.Type getType ()
	{
        if (!string.IsNullOrEmpty(dataType))
        {
            return System.Type.GetType(dataType);
        }

		object t = getValue();
		if (t == null)
			return null;
		return t.GetType();
	}

}
