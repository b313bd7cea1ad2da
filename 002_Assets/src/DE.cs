using System;
using UnityEngine;

public static class DE
{
	// This build is the mobile game; the GC (game center pavilion) flavour is another build.
	public static readonly bool isGC = false;

	// Keys of the session handshake, known to the server too.
	public const string sessionIdIdentifier = "__sid";
	public const string newSessionIdentifier = "__newSession";

	public static System.Random random = new System.Random();

	public static DEGameSettings settings;

	public static DateTime serverNow
	{
		get { return Priralin.ServerTime.now; }
	}

	public static void InitSettings(DEGameSettings gameSettings)
	{
		settings = gameSettings;
	}

	public static string GCPrefix(string path)
	{
		return isGC ? "_GC/" + path : path;
	}

	public static int Min(int a, int b) { return a < b ? a : b; }
	public static long Min(long a, long b) { return a < b ? a : b; }
	public static float Min(float a, float b) { return a < b ? a : b; }

	public static int Max(int a, int b) { return a > b ? a : b; }
	public static long Max(long a, long b) { return a > b ? a : b; }
	public static float Max(float a, float b) { return a > b ? a : b; }

	public static int Abs(int a) { return a < 0 ? -a : a; }
	public static float Abs(float a) { return a < 0f ? -a : a; }

	public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
	public static long Clamp(long value, long min, long max) { return value < min ? min : (value > max ? max : value); }
	public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }

	public static float Clamp01(float value)
	{
		return Clamp(value, 0f, 1f);
	}

	public static float Round(float value)
	{
		return (float)Math.Round(value, MidpointRounding.AwayFromZero);
	}

	public static bool IsRound(float value)
	{
		return Round(value) == value;
	}

	// Hermite interpolation between 0 and 1 as x goes from edge0 to edge1.
	public static float SmoothStep(float edge0, float edge1, float x)
	{
		float t = Clamp01((x - edge0) / (edge1 - edge0));
		return t * t * (3f - 2f * t);
	}

	// Triangle wave with period 4: 0 -> 1 -> 0 -> -1 -> 0.
	public static float TriangleWaveP4(float x)
	{
		float t = x - 4f * (float)Math.Floor(x / 4f);
		if (t < 1f)
			return t;
		if (t < 3f)
			return 2f - t;
		return t - 4f;
	}

	// Rotates v by angle radians.
	public static Vector2 Rotate(Vector2 v, float angle)
	{
		float c = (float)Math.Cos(angle);
		float s = (float)Math.Sin(angle);
		return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
	}

	// Height of a bouncing object at time t: after startTime, a first arc lasting duration and reaching height,
	// then each following arc is scaled by heightFactor in height and by durationFactor in length.
	public static float BounceFunction(float t, float duration, float height, float heightFactor, float durationFactor, float startTime)
	{
		t -= startTime;
		while (t >= 0f && duration > 0f && height > 0f)
		{
			if (t < duration)
			{
				float p = t / duration;
				return 4f * height * p * (1f - p);
			}
			t -= duration;
			duration *= durationFactor;
			height *= heightFactor;
		}
		return 0f;
	}
}
