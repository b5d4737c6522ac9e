/*
 * BaseManager<T> keeps the most recently constructed manager in a static field exposed as
 * instance; IBaseManager supplies empty Start and ReleaseManager hooks.
 */
using System;

public abstract class IBaseManager
{
	public virtual void Start(){

	}
	
	public virtual void ReleaseManager()
	{
	
	}
}

public abstract class BaseManager<T> : IBaseManager
{
	private static T _instance;

	public BaseManager()
	{
		_instance = (T)(System.Object)this;
	}
	
	public static T instance
	{
		get
		{
			return _instance;
		}
	}
}
