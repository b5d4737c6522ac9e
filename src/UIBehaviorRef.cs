using UnityEngine;

/// <summary>
/// Finds the behavior once; each struct copy caches separately.
/// </summary>
public struct UIBehaviorRef<T> where T : UIBehavior
{
	private T behavior;
	
	public T Value{ get {
		if ( behavior == null )
		{
			behavior = UIBehavior.GetUIBehaviour<T>(null);
		}

		return behavior;
	}}
}
