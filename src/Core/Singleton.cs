using System;

/// <summary>
/// One shared instance of T, created on first use.
/// </summary>
public class Singleton<T>
{
	private static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (T)Activator.CreateInstance(typeof(T), true);
			}
			return _instance;
		}
	}
}
