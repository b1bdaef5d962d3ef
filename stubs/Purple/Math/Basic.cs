// Stand-in for the engine library (Purple), which is not available: Purple.Math helpers
// (constants, clamping, trigonometry, bounding boxes).
namespace Purple.Math
{
	public static class Basic
	{
		public const float PI = (float)System.Math.PI;

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}
	}

	public static class Trigonometry
	{
		public static float Sin(float angle)
		{
			return (float)System.Math.Sin(angle);
		}
	}

	/// <summary>An axis-aligned bounding box.</summary>
	public struct AABB
	{
		public Vector3 Min;
		public Vector3 Max;

		public AABB(Vector3 min, Vector3 max)
		{
			Min = min;
			Max = max;
		}

		public Vector3 Center { get { return (Min + Max) * 0.5f; } }
		public Vector3 Size { get { return Max - Min; } }
	}
}
