/*
 * Scans every type in the assembly that declares the given type and returns those assignable to
 * ObjectComponent, which includes ObjectComponent itself and abstract subclasses when they are in
 * that assembly.
 */
using System;
using System.Collections.Generic;

public class ComponentTypeManager
{
    public static List<Type> ProcessComponentTypes(Type assemblyClassType)
    {
        List<Type> l = new List<Type>();
        Type[] types = assemblyClassType.Assembly.GetTypes();
        for (int i = 0; i < types.Length; i++)
        {
            Type type = types[i];
            if (typeof (ObjectComponent).IsAssignableFrom(type))
            {
                l.Add(type);
            }
        }
        return l;
    }
}
