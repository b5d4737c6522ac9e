/*
 * Tests whether a point lies in a flat band around a segment on the x-z plane, with square ends
 * and y ignored. Either constructor fixes the segment, and filter projects the point onto it and
 * compares the distance with Scope.
 */
using System;
using UnityEngine;

public class AreaFilter_Ray:AreaFilter
{
	Vector3 OriginalPos;//射線位置

	//param destination Vector3 射線目的地
	Vector3 DestinationPos;
	
	float Scope;//判定範圍
	
	public AreaFilter_Ray(Vector3 originalPos,Vector3 destinationPos, float scope)
	{
		this.OriginalPos=originalPos;
		this.DestinationPos=destinationPos;
		this.Scope=scope;
	}
	
	public AreaFilter_Ray(Vector3 originalPos,float direction, float length, float scope)
	{
		this.OriginalPos=originalPos;
		direction=MathUtils.NormaliseDirection(direction);
		length=Math.Max(length,0.1f);
		scope=Math.Max(scope,0.1f);
		// Cos and Sin take radians, so direction is an angle from +x toward +z; for example,
		// length 2 at angle 0 puts the destination 2 units along x.
		this.DestinationPos.x=(float)(originalPos.x+length*Math.Cos(direction));
		this.DestinationPos.y=originalPos.y;
		this.DestinationPos.z=(float)(originalPos.z+length*Math.Sin(direction));
		this.Scope=scope;
	}
	
	public bool filter(Vector3 objPos)
	{
		float DotProduct;
		DotProduct=(DestinationPos.x-OriginalPos.x)*(objPos.x-OriginalPos.x)
			+(DestinationPos.z-OriginalPos.z)*(objPos.z-OriginalPos.z);
			
		// A negative dot product puts the point behind the origin, so it is rejected.
		if(DotProduct >= 0)
		{
			float LengthSquare=MathUtils.HorizenLengthSquare(DestinationPos-OriginalPos);
			float t =DotProduct/LengthSquare;//投影比

			// A t above 1 lies past the destination and falls through to false.
			if ( t <= 1 )//目標點位於射線上
			{
				Vector3f projectPos=new Vector3f();
				//射線上的投影點
				projectPos.x=OriginalPos.x+(DestinationPos.x-OriginalPos.x)*t;
				projectPos.z=OriginalPos.z+(DestinationPos.z-OriginalPos.z)*t;
				
				if((projectPos-objPos).HorizonLength()<=Scope) return true;
				else return false;
			}
		}
		return false;
	}
}
