using System;
using UnityEngine;
using hcore;

public static class MathUtils
{
	private const float TwoPi = (float)(Math.PI * 2);

	/// <summary>
	/// Radians brought into one turn, [0, 2π).
	/// </summary>
	public static float NormaliseDirection(float direction)
	{
		direction %= TwoPi;
		if (direction < 0)
		{
			direction += TwoPi;
		}
		return direction >= TwoPi ? 0 : direction;
	}

	/// <summary>
	/// Length in the x-z plane.
	/// </summary>
	public static float HorizenLength(Vector3 v)
	{
		return (float)Math.Sqrt(HorizenLengthSquare(v));
	}

	public static float HorizenLengthSquare(Vector3 v)
	{
		return v.x * v.x + v.z * v.z;
	}
}

public static class Geometry
{
	/// <summary>
	/// Direction in the x-z plane, in radians: x is the cosine side and z the sine side.
	/// </summary>
	public static float GetDirFromVector(Vector3 v)
	{
		return (float)Math.Atan2(v.z, v.x);
	}
}

public static class RandomUtils
{
	private static System.Random _random = new System.Random();

	/// <summary>
	/// A whole number from min up to, but not including, max.
	/// </summary>
	public static int RandomNumber(int min, int max)
	{
		return _random.Next(min, max);
	}
}

public class Vector3f
{
	[ProtoMember(1)]
	public float x;
	[ProtoMember(2)]
	public float y;
	[ProtoMember(3)]
	public float z;

	public Vector3f()
	{
	}

	public Vector3f(Vector3 v)
	{
		x = v.x;
		y = v.y;
		z = v.z;
	}

	public static Vector3f operator -(Vector3f a, Vector3 b)
	{
		return new Vector3f(new Vector3(a.x - b.x, a.y - b.y, a.z - b.z));
	}

	public float HorizonLength()
	{
		return (float)Math.Sqrt(x * x + z * z);
	}
}
