using UnityEngine;

public static class RectExtensions
{
	/// <summary>
	/// True when the two rectangles overlap; rectangles that only share an edge do not.
	/// </summary>
	public static bool CheckIntersect(this Rect r1, Rect r2)
	{
		return r1.x < r2.x + r2.width && r2.x < r1.x + r1.width
			&& r1.y < r2.y + r2.height && r2.y < r1.y + r1.height;
	}
}
