// Stand-in for the engine library (Purple), which is not available: colours as 32-bit ARGB ints.
namespace Purple.Graphics
{
	public static class Color
	{
		/// <summary>Packs alpha, red, green and blue (0..255 each) into one ARGB int.</summary>
		public static int From(int a, int r, int g, int b)
		{
			return (a << 24) | ((r & 0xFF) << 16) | ((g & 0xFF) << 8) | (b & 0xFF);
		}

		public const int Empty = 0;
		public const int Black = unchecked((int)0xFF000000);
		public const int White = unchecked((int)0xFFFFFFFF);
		public const int Red = unchecked((int)0xFFFF0000);

		/// <summary>The colour as (red, green, blue, alpha), each 0..1.</summary>
		public static Purple.Math.Vector4 Vector4(int color)
		{
			return new Purple.Math.Vector4(((color >> 16) & 0xFF) / 255f, ((color >> 8) & 0xFF) / 255f, (color & 0xFF) / 255f, ((color >> 24) & 0xFF) / 255f);
		}

		/// <summary>Packs (red, green, blue, alpha), each 0..1 and clamped, into one ARGB int.</summary>
		public static int From(Purple.Math.Vector4 color)
		{
			return From(Byte(color.W), Byte(color.X), Byte(color.Y), Byte(color.Z));
		}

		static int Byte(float value)
		{
			return (int)(System.Math.Max(0, System.Math.Min(1, value)) * 255 + 0.5f);
		}

		/// <summary>Linear blend from a (factor 0) to b (factor 1).</summary>
		public static Purple.Math.Vector4 Blend(Purple.Math.Vector4 a, Purple.Math.Vector4 b, float factor)
		{
			return new Purple.Math.Vector4(a.X + (b.X - a.X) * factor, a.Y + (b.Y - a.Y) * factor, a.Z + (b.Z - a.Z) * factor, a.W + (b.W - a.W) * factor);
		}

		public static Purple.Math.Vector4 Multiply(Purple.Math.Vector4 color, float factor)
		{
			return new Purple.Math.Vector4(color.X * factor, color.Y * factor, color.Z * factor, color.W * factor);
		}
	}
}
