/*
 * Accepts a position when its MathUtils.HorizenLength distance from the stored centre is no more
 * than Radius, the boundary itself included.
 */
using UnityEngine;

public class AreaFilter_Circle: AreaFilter{
	public AreaFilter_Circle(Vector3 originalPos,float radius){
		OriginalPos = originalPos;
		Radius = radius;
	}
	
	public bool filter(Vector3 objPos){
		return MathUtils.HorizenLength(OriginalPos-objPos) <= Radius;
	}
	
	private Vector3 OriginalPos;
	private float Radius;
}
