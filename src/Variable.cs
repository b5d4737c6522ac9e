/*
 * Script variable nodes, most of which compute a value on demand in getValue, many by reading
 * another ScriptVariable they hold, so nodes chain into expression trees. They cover string and
 * collection checks, property access on another variable's value, on a component or on a static
 * type, registration of common Unity types, localized string formatting, numeric conversion and
 * local positions. getType reports the type each node yields, and some nodes consult a source's
 * getType instead of its runtime value.
 */
using hcore;
using UnityEngine;
using System;
using System.Collections;
using System.Reflection;

public class IsStringNullOrEmptyVariable : ScriptVariable
{
	public ScriptVariable data;
	public override object getValue ()
	{
		// On a missing or non-string source this reports true, the opposite of
		// IsStringValidVariable's false, so both treat an unusable source as having no string.
		if(data==null){
			LogError("null data!");
			return true;
		}
		// The check uses the source's declared type from getType, not the runtime value.
		if(data.getType() != typeof(string)){
			LogError("error data type!");
			return true;
		}
		return string.IsNullOrEmpty( (string)data.getValue() );
	}
	public override System.Type getType ()
	{
		return typeof(bool);
	}
}

public class IsStringValidVariable : ScriptVariable
{
	public ScriptVariable data;
	public override object getValue ()
	{
		if(data==null){
			LogError("null data!");
			return false;
		}
		if(data.getType() != typeof(string)){
			LogError("error data type!");
			return false;
		}
		return !string.IsNullOrEmpty( (string)data.getValue() );
	}
	public override System.Type getType ()
	{
		return typeof(bool);
	}
}

public class IsCollectionEmptyVariable : ScriptVariable
{
	public ScriptVariable data;
	public override object getValue ()
	{
		// Like IsStringNullOrEmptyVariable, a missing source or a value that is no collection
		// counts as empty.
		if(data==null){
			LogError("null data!");
			return true;
		}
		ICollection collection = data.getValue() as ICollection;
		return collection == null || collection.Count == 0;
	}
	public override System.Type getType ()
	{
		return typeof(bool);
	}
}

public class VariablePropertyVariable : ScriptVariable
{
	[ReadOnly]
	public string field;
	public ScriptVariable variable = null;

	public override object getValue ()
	{
		if(variable == null){
			return null;
		}
		if(field == null){
			return null;
		}
		// The source's getValue runs twice here, once for the null check and once for the read, so
		// a computed source is evaluated twice.
		if(variable.getValue()==null){
			return null;
		}
		return variable.getValue().getObjPropertyValue(field);
	}
	public override void setValue (object value)
	{
		if(variable == null){
			return;
		}
		if(field == null){
			return;
		}
		if(variable.getValue()==null){
			return;
		}
		variable.getValue().setObjPropertyValue(field,value);
	}
	public override System.Type getType ()
	{
		// Unlike getValue, this has no null checks, so variable and field must be set before the
		// type is asked for.
		return variable.getType().getPropertyType(field).PropertyType;
	}
}

public class ComponentPropertyVariable : ScriptVariable
{
	[ReadOnly]
	public string field;
	public MonoBehaviour component;

	public override object getValue ()
	{
		// Unity's == also returns true for a destroyed component, so a destroyed component reads
		// as null here.
		if(component == null){
			return null;
		}
		if(field == null){
			return null;
		}
		return component.getObjPropertyValue(field);
	}
	public override void setValue (object value)
	{
		if(component == null){
			return;
		}
		if(field == null){
			return;
		}
		component.setObjPropertyValue(field,value);
	}
	public override System.Type getType ()
	{
		return component.GetType().getPropertyType(field).PropertyType;
	}
}

public class StaticPropertyVariable : ScriptVariable
{
	[ReadOnly]
	public string property;
	public override object getValue ()
	{
		if(string.IsNullOrEmpty(dataType)){
			LogError();
			return null;
		}
		// dataType names the type that ScriptableUtils.GetType resolves; no instance is passed,
		// only that resolved type.
		Type type = ScriptableUtils.GetType(dataType);
		if(type == null){
			LogError();
			return null;
		}
		if(string.IsNullOrEmpty(property)){
			LogError();
			return null;
		}
		return ScriptableUtils.getObjPropertyValue(null,type,property);
	}
	public override void setValue (object value)
	{
		if(string.IsNullOrEmpty(dataType)){
			LogError();
			return ;
		}
		Type type = ScriptableUtils.GetType(dataType);
		if(type == null){
			LogError();
			return ;
		}
		if(string.IsNullOrEmpty(property)){
			LogError();
			return ;
		}
		ScriptableUtils.setObjPropertyValue(null,type,property,value);
	}
	public override System.Type getType ()
	{
		if(string.IsNullOrEmpty(dataType)){
			LogError();
			return null;
		}
		if(string.IsNullOrEmpty(property)){
			LogError();
			return null;
		}
		Type type = ScriptableUtils.GetType(dataType);
		if(type == null){
			LogError();
			return null;
		}
		PropertyInfo info = type.getPropertyType(property);
		if(info == null){
			LogError();
			return null;
		}
		return info.PropertyType;
	}

}

public class Vector3Variable : CommonVariable<Vector3>
{
	[InitOnLoad]
	static void Init(){
		ScriptDataTypes.AddVariableType(typeof(UnityEngine.Vector3), typeof(Vector3Variable));
	}
}

public class TransformVariable : CommonVariable<Transform>
{
	[InitOnLoad]
	static void Init(){
		ScriptDataTypes.AddVariableType(typeof(UnityEngine.Transform), typeof(TransformVariable));
	}
}

public class GameObjectVariable : CommonVariable<GameObject>
{
	[InitOnLoad]
	static void Init(){
		ScriptDataTypes.AddVariableType(typeof(UnityEngine.GameObject), typeof(GameObjectVariable));
	}
}

public class StrDictionaryVariable : ScriptVariable
{
	public int strId;
	public ScriptVariable[] args;
	public override object getValue ()
	{
		// Arguments are evaluated in order into an array passed to StrDictionary.GetStr with
		// strId; args must not be null, while an empty array passes no arguments.
		object[] a = new object[args.Length];
		for(int i=0;i<args.Length;++i){
			a[i] = args[i].getValue();
		}
		return StrDictionary.GetStr(strId,a);
	}
	public override System.Type getType ()
	{
		return typeof(string);
	}
}

public class ToIntVariable : ScriptVariable
{
	public ScriptVariable value;
	public override object getValue ()
	{
		if(value==null){
			LogError("");
			return null;
		}
		// Convert.ToInt32 turns a null value into 0, rounds doubles to the nearest integer with
		// halves going to even (2.5 gives 2, 3.5 gives 4), and throws on text such as "3.7".
		return Convert.ToInt32(value.getValue());
	}
	public override System.Type getType ()
	{
		return typeof(int);
	}
}

public class ToByteVariable : ScriptVariable
{
	public ScriptVariable value;
	public override object getValue ()
	{
		if(value==null){
			LogError("");
			return null;
		}
		// Convert.ToByte throws OverflowException outside 0 to 255, for example on 300 or -1.
		return Convert.ToByte(value.getValue());
	}
	public override System.Type getType ()
	{
		return typeof(byte);
	}
}

public class LocalPositionVariable : ScriptVariable
{
	public ScriptVariable variable;
	public Transform trans;
	public override object getValue ()
	{
		// A set variable takes precedence over trans; only the Transform and GameObject declared
		// types yield a position, and localPosition is relative to the parent.
		if(variable != null){
			if(variable.getValue()==null){
				LogError("null data!");
				return null;
			}
			if(variable.getType() == typeof(Transform)){
				return ((Transform)variable.getValue()).localPosition;
			}
			if(variable.getType() == typeof(GameObject)){
				return ((GameObject)variable.getValue()).transform.localPosition;
			}
			return null;
		}
		if(trans != null){
			return trans.localPosition;
		}
		return null;
	}
	public override System.Type getType ()
	{
		return typeof(Vector3);
	}
}
