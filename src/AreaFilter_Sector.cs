/*
 * Accepts a position within Radius of the centre whose direction, in radians, falls between
 * DirBegin and DirEnd; load derives these bounds from a centre direction and a width in degrees.
 */
using UnityEngine;
using System;

public class AreaFilter_Sector: AreaFilter{
	public AreaFilter_Sector(){
		Radius = 0;
		DirBegin = 0;
		DirEnd = 0;
	}
	public AreaFilter_Sector(Vector3 originalPos,float radius,float dirBegin , float dirEnd){
		OriginalPos = originalPos;
		Radius = radius;
		DirBegin = dirBegin;
		DirEnd = dirEnd;
	}
	
	public void load(Vector3 originalPos,float radius,float direction , float angle){
		OriginalPos = originalPos;
		Radius = radius;
		direction = MathUtils.NormaliseDirection(direction);
		
		// The width is clamped to 0.1 to 2π−0.1 radians, so zero degrees still covers a sliver and
		// 360 never makes the bounds meet; 90 degrees gives about 1.571.
		float angleValue = (float)(angle * Math.PI / 180.0);
		angleValue = Mathf.Max(angleValue,0.1f);
		angleValue = (float)Math.Min(angleValue,Math.PI * 2 - 0.1f);
		
		DirBegin = direction-angleValue/2.0f;
		DirBegin = MathUtils.NormaliseDirection(DirBegin);

		DirEnd = direction+angleValue/2.0f;
		DirEnd = MathUtils.NormaliseDirection(DirEnd);
	}
	
	public bool filter(Vector3 objPos){
		if(MathUtils.HorizenLength(OriginalPos-objPos) <= Radius){
			float objDir = Geometry.GetDirFromVector(objPos - OriginalPos);
			objDir = MathUtils.NormaliseDirection(objDir);
			
			// A slice that crosses direction zero ends with DirBegin above DirEnd, so the pieces
			// on either side of zero are tested separately.
			if(DirBegin < DirEnd){
				return objDir >= DirBegin && objDir <= DirEnd;
			}
			else{
				return (objDir >= DirBegin && objDir <= (Math.PI * 2)) || (objDir >= 0 && objDir <= DirEnd);
			}
		}
		
		return false;
	}
	
	private Vector3 OriginalPos;
	private float Radius;
	private float DirBegin;
	private float DirEnd;
}
