using System;
using System.Reflection;

public class InitOnLoadMethodManager
{
	/// <summary>
	/// Runs every static [InitOnLoad] method declared in the assembly of the given type.
	/// </summary>
	public static void ProcessInitOnLoadMethods(Type assemblyClassType)
	{
		foreach (Type type in assemblyClassType.Assembly.GetTypes())
		{
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (method.IsDefined(typeof(InitOnLoadAttribute), false) && !method.ContainsGenericParameters)
				{
					method.Invoke(null, null);
				}
			}
		}
	}
}
