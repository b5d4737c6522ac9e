/*
 * Accepts positions whose MathUtils.HorizenLength distance from the centre lies between
 * MinDistance and MaxDistance, both ends included; with MinDistance above MaxDistance nothing
 * passes.
 */
using UnityEngine;

public class AreaFilter_Ring: AreaFilter{
	public AreaFilter_Ring(Vector3 originalPos,float minDistance,float maxDistance){
		OriginalPos = originalPos;
		MinDistance = minDistance;
		MaxDistance = maxDistance;
	}
	
	public bool filter(Vector3 objPos){

		float distance = MathUtils.HorizenLength(OriginalPos-objPos);
		return distance >= MinDistance && distance <= MaxDistance;
	}
	
	private Vector3 OriginalPos;
	private float MinDistance;
	private float MaxDistance;
}
