using UnityEngine;

/// <summary>
/// The physics library's 2-D vector (PopCap's "Sexy" framework): a value type with mutable x/y fields.
/// </summary>
public struct SexyVector2
{
	public float x;
	public float y;

	public SexyVector2(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	public float Dot(SexyVector2 v)
	{
		return x * v.x + y * v.y;
	}

	public float Magnitude()
	{
		return Mathf.Sqrt(x * x + y * y);
	}

	public float MagnitudeSquared()
	{
		return x * x + y * y;
	}

	/// <summary>
	/// Scales this vector to unit length (a zero vector stays zero) and returns the result.
	/// </summary>
	public SexyVector2 Normalize()
	{
		float magnitude = Magnitude();
		if (magnitude > 0f)
		{
			x /= magnitude;
			y /= magnitude;
		}
		return this;
	}

	public Vector3 ToUnityVec()
	{
		return new Vector3(x, y, 0f);
	}

	public static SexyVector2 operator +(SexyVector2 a, SexyVector2 b)
	{
		return new SexyVector2(a.x + b.x, a.y + b.y);
	}

	public static SexyVector2 operator -(SexyVector2 a, SexyVector2 b)
	{
		return new SexyVector2(a.x - b.x, a.y - b.y);
	}

	public static SexyVector2 operator -(SexyVector2 a)
	{
		return new SexyVector2(-a.x, -a.y);
	}

	public static SexyVector2 operator *(SexyVector2 a, float f)
	{
		return new SexyVector2(a.x * f, a.y * f);
	}

	public static SexyVector2 operator *(float f, SexyVector2 a)
	{
		return new SexyVector2(a.x * f, a.y * f);
	}

	public static SexyVector2 operator /(SexyVector2 a, float f)
	{
		return new SexyVector2(a.x / f, a.y / f);
	}

	public static bool operator ==(SexyVector2 a, SexyVector2 b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(SexyVector2 a, SexyVector2 b)
	{
		return !(a == b);
	}
}
