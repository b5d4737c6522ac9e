using UnityEngine;

public static class Expand
{
	/// <summary>
	/// Parents obj under parent, keeping its local position, rotation and scale.
	/// </summary>
	public static void SetParent(Transform obj, Transform parent)
	{
		obj.SetParent(parent, false);
	}

	/// <summary>
	/// False once the engine object is destroyed.
	/// </summary>
	public static bool IsValid(this Object obj)
	{
		return obj != null;
	}

	public static bool IsInstance<T>(this object obj)
	{
		return obj is T;
	}
}

namespace CoreSpace
{
	public static class TransformExpand
	{
		/// <summary>
		/// The object names from the root down, for example Panel/Slot/hp.
		/// </summary>
		public static string GetFullPath(this Transform transform)
		{
			string path = transform.gameObject.name;
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				path = t.gameObject.name + "/" + path;
			}
			return path;
		}
	}
}
