/*
 * Finds types and members by name through reflection. Type lookup tries Type.GetType first, then
 * each searched assembly by full name, then a scan by short name. Member lookups walk from the
 * given type up through its base types, looking at declared members of any visibility, static or
 * instance, so the most derived match wins. Access by number goes through the [ProtoMember] map
 * that Serializer builds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using hcore;

/// <summary>
/// Reflection helpers for the script runtime: types by name, and fields, properties and methods
/// by name, public or not. Null where nothing is found.
/// </summary>
public static class ScriptableUtils
{
	/// <summary>
	/// DeclaredOnly, together with the BaseType walks, searches each level once, so a member
	/// redeclared in a derived class is found before the base one.
	/// </summary>
	private const BindingFlags AllMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	/// <summary>
	/// Script assemblies come first, then this one, then the engine's and the core library's. A
	/// name defined in more than one of them is taken from the earliest.
	/// </summary>
	private static IEnumerable<Assembly> SearchedAssemblies()
	{
		foreach (Assembly assembly in ScriptDataTypes.Assemblies)
		{
			yield return assembly;
		}
		yield return typeof(ScriptableUtils).Assembly;
		yield return typeof(UnityEngine.Object).Assembly;
		yield return typeof(object).Assembly;
	}

	/// <summary>
	/// A type by full name, assembly-qualified name or short name.
	/// </summary>
	public static Type GetType(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		Type type = Type.GetType(name);
		if (type != null)
		{
			return type;
		}
		foreach (Assembly assembly in SearchedAssemblies())
		{
			type = assembly.GetType(name);
			if (type != null)
			{
				return type;
			}
		}
		// Short names are tried only after every full-name lookup fails. The first type with that
		// Name in search order wins, so two types named alike in different namespaces resolve to
		// whichever comes first.
		foreach (Assembly assembly in SearchedAssemblies())
		{
			foreach (Type t in assembly.GetTypes())
			{
				if (t.Name == name)
				{
					return t;
				}
			}
		}
		return null;
	}

	public static Type GetTypeByName(string name)
	{
		return GetType(name);
	}

	public static string GetAssemblyQualifiedTypeNameByName(string name)
	{
		Type type = GetType(name);
		return type == null ? null : type.AssemblyQualifiedName;
	}

	/// <summary>
	/// "Ns.Type, Assembly, ..." becomes "Ns.Type[], Assembly, ...".
	/// </summary>
	public static string GetAssemblyQualifiedArrayTypeName(string assemblyQualifiedName)
	{
		if (assemblyQualifiedName == null)
		{
			return null;
		}
		int comma = assemblyQualifiedName.IndexOf(',');
		// With no comma, as in "Game.Item", the suffix goes at the end, giving "Game.Item[]".
		return comma < 0 ? assemblyQualifiedName + "[]" : assemblyQualifiedName.Insert(comma, "[]");
	}

	/// <summary>
	/// The public instance fields, in declaration order.
	/// </summary>
	public static List<FieldInfo> getFields(Type type)
	{
		// Unlike the name lookups, this takes public fields only, including inherited public ones.
		return new List<FieldInfo>(type.GetFields(BindingFlags.Instance | BindingFlags.Public));
	}

	public static FieldInfo getFieldType(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			FieldInfo field = t.GetField(name, AllMembers);
			if (field != null)
			{
				return field;
			}
		}
		return null;
	}

	/// <summary>
	/// The field whose [ProtoMember] number is index.
	/// </summary>
	public static FieldInfo getFieldType(Type type, int index)
	{
		FieldInfo field;
		// TryGetValue leaves field null when no member carries that number.
		Serializer.GetProtoFields(type).TryGetValue(index, out field);
		return field;
	}

	public static object getObjFieldValue(object obj, string name)
	{
		// obj must not be null here because its runtime type picks the lookup; pass the type
		// explicitly to reach static fields.
		return getObjFieldValue(obj, obj.GetType(), name);
	}

	/// <summary>
	/// A null obj reads a static field.
	/// </summary>
	public static object getObjFieldValue(object obj, Type type, string name)
	{
		FieldInfo field = getFieldType(type, name);
		return field == null ? null : field.GetValue(obj);
	}

	public static void setObjFieldValue(object obj, string name, object value)
	{
		setObjFieldValue(obj, obj.GetType(), name, value);
	}

	public static void setObjFieldValue(object obj, Type type, string name, object value)
	{
		FieldInfo field = getFieldType(type, name);
		if (field != null)
		{
			field.SetValue(obj, value);
		}
	}

	public static object getObjIndexValue(object obj, int index)
	{
		FieldInfo field = getFieldType(obj.GetType(), index);
		return field == null ? null : field.GetValue(obj);
	}

	public static void setObjIndexValue(object obj, int index, object value)
	{
		FieldInfo field = getFieldType(obj.GetType(), index);
		if (field != null)
		{
			field.SetValue(obj, value);
		}
	}

	public static PropertyInfo getPropertyType(this Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			PropertyInfo property = t.GetProperty(name, AllMembers);
			if (property != null)
			{
				return property;
			}
		}
		return null;
	}

	public static object getObjPropertyValue(this object obj, string name)
	{
		return getObjPropertyValue(obj, obj.GetType(), name);
	}

	/// <summary>
	/// A null obj reads a static property.
	/// </summary>
	public static object getObjPropertyValue(object obj, Type type, string name)
	{
		PropertyInfo property = type.getPropertyType(name);
		return property == null ? null : property.GetValue(obj, null);
	}

	public static void setObjPropertyValue(this object obj, string name, object value)
	{
		setObjPropertyValue(obj, obj.GetType(), name, value);
	}

	public static void setObjPropertyValue(object obj, Type type, string name, object value)
	{
		PropertyInfo property = type.getPropertyType(name);
		if (property != null)
		{
			property.SetValue(obj, value, null);
		}
	}

	public static object getStaticPropertyValue(Type type, string name)
	{
		return getObjPropertyValue(null, type, name);
	}

	public static MethodInfo getMethod(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			// GetMethod by name alone throws AmbiguousMatchException when one level declares
			// overloads of that name, so the methods looked up this way must not be overloaded at
			// a single level.
			MethodInfo method = t.GetMethod(name, AllMembers);
			if (method != null)
			{
				return method;
			}
		}
		return null;
	}

	/// <summary>
	/// The method's parameters in order: out ones when includeOut, the others when includeIn.
	/// </summary>
	public static List<ParameterInfo> getParams(MethodInfo method, bool includeOut, bool includeIn)
	{
		var result = new List<ParameterInfo>();
		foreach (ParameterInfo p in method.GetParameters())
		{
			// A ref parameter is not IsOut, so it is counted with the in parameters under
			// includeIn.
			if (p.IsOut ? includeOut : includeIn)
			{
				result.Add(p);
			}
		}
		return result;
	}
}
