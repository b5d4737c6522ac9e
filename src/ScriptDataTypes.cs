/*
 * Static catalogues of reflected types, grouped by role, for other code to fill and read. Each Add
 * method appends a batch and then re-sorts the whole list by simple type name, so the order is
 * alphabetical no matter when types arrive. ServiceTypes, ServiceTypeIds and ShowUIFunctionTypes
 * have no initializer and stay null until assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;

public class ScriptDataTypes{
    public static List<Type> DataTypes = new List<Type>();
	public static List<Type> ServiceTypes;
	public static List<Type> SingletonTypes = new List<Type>();
	public static List<Type> EventTypes = new List<Type>();
	public static List<Type> ComponentTypes = new List<Type>();
	public static Type ShowUIFunctionTypes;
	public static Dictionary<Type, Type> VariableTypes = new Dictionary<Type, Type>();
	public static List<Type> BaseTypes = new List<Type>();
	public static List<Type> EnumTypes = new List<Type>();
	public static List<Assembly> Assemblies = new List<Assembly>();
	public static Dictionary<Type, int> ServiceTypeIds;

    public static void AddVariableType(Type baseType, Type variableType){
        // Dictionary.Add throws on a repeated base type before BaseTypes changes, so the two
        // collections stay in step.
        VariableTypes.Add(baseType, variableType);
        BaseTypes.Add(baseType);
    }

	public static void AddEventTypes(List<Type> types)
	{
		EventTypes.AddRange(types);
		// Name ignores namespaces, so types with the same name from different namespaces end up
		// adjacent in no fixed order.
		EventTypes.Sort((left, right) => { return left.Name.CompareTo(right.Name); });
	}
	
	public static void AddSingletonTypes(List<Type> types)
	{
		SingletonTypes.AddRange(types);
		SingletonTypes.Sort((left, right) => { return left.Name.CompareTo(right.Name); });
	}

	public static void AddComponentTypes(List<Type> types)
	{
		ComponentTypes.AddRange(types);
		ComponentTypes.Sort((left, right) => { return left.Name.CompareTo(right.Name); });
	}
	
	public static void AddEnumTypes(List<Type> types)
	{
        EnumTypes.AddRange(types);
        EnumTypes.Sort((left, right) => { return left.Name.CompareTo(right.Name); });
	}

}
