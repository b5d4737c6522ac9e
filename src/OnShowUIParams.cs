/*
 * Holds named show slots that ShowUIAction fills after showing this UI.
 */
using UnityEngine;

public class OnShowUIParams : MonoBehaviour
{
    [ReadOnly]
    public string behaviorName;

	[InVisiable]
	public ShowUIAction.Param[] showParams;


}
