// Stand-in for the Unity engine: logging to the console, a clock that the host advances, and the maths that Dreams calls.
using System;

namespace UnityEngine
{
	public class MonoBehaviour
	{
		public static void print(object message) => Console.WriteLine(message);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public static class Time
	{
		/// <summary>
		/// Settable here; Unity's Time.time is read-only.
		/// </summary>
		public static float time;
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public static class Mathf
	{
		public static float Max(float a, float b) => Math.Max(a, b);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static float Ceil(float f) => (float)Math.Ceiling(f);
	}
}
