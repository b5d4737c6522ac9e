using UnityEngine;

public interface AreaFilter
{
	bool filter(Vector3 objPos);
}

/// <summary>
/// The visual half of an ObjectComponent.
/// </summary>
public interface IComponentGfx
{
	void OnStart();
	void OnDestroyed();
	int GetStartOrder();
}
