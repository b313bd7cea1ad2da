/*
 * Vector2 helpers that rescale a vector to a chosen length and parse "x,y" text using the
 * invariant culture.
 */
using UnityEngine;

public static class DEMath
{
	public static Vector2 MakeLength(Vector2 v, float length)
	{
		float sqrMag = v.sqrMagnitude;
		
		// The check compares the squared length against 1e-6, so vectors no longer than 0.001 are
		// logged and return zero. For example, (3,4) with length 10 gives sqrMag 25 and oneOverMag
		// 0.2, so the result is (6,8).
		if (sqrMag > 0.000001f) {
			float oneOverMag = 1.0f / Mathf.Sqrt(sqrMag);
			
			float x = v.x * oneOverMag * length;
			float y = v.y * oneOverMag * length;
			return new Vector2(x, y);
		} else {
			DEDebug.LogError("DEMath.MakeLength(Vector2, float) - Failed with params v=" + v + " and length=" + length);
		}
		return Vector2.zero;
	}
	
	// parses "x,y" (also "(x, y)")
	public static bool TryParse(string s, out Vector2 v)
	{
		v = Vector2.zero;
		// Trim removes only the outer parentheses, so "(1.5, 2)" splits into "1.5" and " 2".
		// NumberStyles.Float accepts the leading space, and '.' is always the decimal separator.
		string[] parts = s.Trim().Trim('(', ')').Split(',');
		float x, y;
		if (parts.Length != 2 ||
			!float.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x) ||
			!float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y)) {
			return false;
		}
		v = new Vector2(x, y);
		return true;
	}
}
