/*
 * Holds a position and an Euler angle pair as Vector3f values, optionally backed by a live Unity
 * Transform. When a Transform is attached, the getters read its current values; otherwise they
 * return the stored fields, which are tagged 1 and 2 for serialization.
 */
using UnityEngine;
using hcore;

public class Transformf
{
	/// <summary>
	/// Only the Transform constructor sets this, and every getter falls back to the stored fields
	/// while it is null.
	/// </summary>
	Transform _transform;

	[ProtoMember(1)]
	protected Vector3f _position = new Vector3f();
	[ProtoMember(2)]
	protected Vector3f _angle = new Vector3f();

	public Transformf()
	{
	}

	public Transformf(Transform v)
	{
		_transform = v;

		// These are snapshots; with a Transform attached, the setters change only these copies,
		// which the getters then ignore.
		_position = new Vector3f(v.position);
		_angle = new Vector3f(_transform.eulerAngles);
	}

	public Transformf(Vector3f position, Vector3f angle)
	{
		_position = position;
		_angle = angle;
	}

	public Transformf(Vector3 position, Vector3 angle)
	{
		_position = new Vector3f(position);
		_angle = new Vector3f(angle);		
	}

	public Vector3f Position
	{
		set { _position = value; }
		get
		{
			if (_transform != null)
				return new Vector3f(_transform.position);
			return _position;
		}
	}

	public Vector3f Angle
	{
		set { _angle = value; }
		get
		{
			if (_transform != null)
				_angle = new Vector3f(_transform.eulerAngles);
			return _angle;
			
		}
	}

	public float Direction
	{
		get
		{
			float angleY = _transform != null ? _transform.eulerAngles.y : _angle.y;
			// Maps the vertical-axis angle in degrees to radians measured from the +Z side. For
			// example, y = 0 gives pi/2 and y = 90 gives 0, before normalising.
			return MathUtils.NormaliseDirection(Mathf.PI / 2 - angleY * Mathf.PI / 180f);
		}
	}

	public Vector3 position
	{
		get
		{
			if (_transform != null)
				return _transform.position;
			return new Vector3(_position.x, _position.y, _position.z);
		}
	}

	public Quaternion rotation
	{
		get
		{
			if(_transform != null)
				return _transform.rotation;
			return Quaternion.Euler(_angle.x, _angle.y, _angle.z);
		}
	}

	public string ToString()
	{
		return "( " + Position.x + " " + Position.y + " " + Position.z + ")/" + Direction;
	}

	public static float GetDirection(Vector3 eulerAngles)
	{
		// Same mapping as Direction, for callers holding only Euler angles.
		return MathUtils.NormaliseDirection(Mathf.PI / 2 - eulerAngles.y * Mathf.PI / 180f);

	}
}
