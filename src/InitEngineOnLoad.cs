/*
 * Runs the InitOnLoad methods tied to this type once, on first enable, in edit mode as well as at
 * play time; the static loaded flag blocks repeats.
 */
using UnityEngine;

[ExecuteInEditMode]
public class InitEngineOnLoad : MonoBehaviour {
	public static bool loaded;
	
	protected void OnEnable()
	{
		Init();
	}
	
	public static void Init()
	{		
		if (!loaded) 
		{
			InitOnLoadMethodManager.ProcessInitOnLoadMethods(typeof(InitEngineOnLoad));
			loaded = true;
		}
	}
}
