// Stand-in for the engine library (Purple), which is not available: the 2-D quad manager (plain:
// holds the screen size GUI units are measured against, draws nothing).
using Purple.Math;

namespace Purple.Graphics.TwoD
{
	public class QuadManager
	{
		static readonly QuadManager instance = new QuadManager();

		QuadManager()
		{
		}

		public static QuadManager Instance
		{
			get { return instance; }
		}

		Vector2 targetSize = new Vector2(1024, 768);
		/// <summary>The screen size in pixels that GUI positions are measured against.</summary>
		public Vector2 TargetSize
		{
			get { return targetSize; }
			set { targetSize = value; }
		}
	}
}
