/*
 * Awake stores the latest instance; `as` yields null if it isn't T.
 */
using UnityEngine;

public class SingletonUIBehaviour<T> : UIBehavior where T : UIBehavior
{
	static T _instance = null;
	
	public static T instance { get { return _instance; } }
	
	protected void Awake()
	{
		_instance = this as T;
	}
}
