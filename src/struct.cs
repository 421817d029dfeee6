/*
 * Small value types: an element color with a tally that starts at one, and a shake's direction,
 * magnitude and duration.
 */
using UnityEngine;
using QuabeRex.Utils;

public struct ColorInfo
{
	public ElementColor color;
	public int count;

	public ColorInfo(ElementColor color)
	{
		this.color = color;
		this.count = 1;
	}
}

public struct ElementShakeInfo
{
	public Vector2 direction;
	public float magnitude;
	public float time;

	/// <summary>
	/// The constructor takes time before magnitude.
	/// </summary>
	public ElementShakeInfo(Vector2 dir, float ti, float ma)
	{
		this.direction = dir;
		this.time = ti;
		this.magnitude = ma;
	}
}
