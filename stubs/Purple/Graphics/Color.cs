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
	}
}
