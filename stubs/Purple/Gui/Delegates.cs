// Stand-in for the engine library (Purple), which is not available: the engine's common event handlers.
using Purple.Graphics.Effect;

namespace Purple
{
	public delegate void VoidEventHandler();
	public delegate void IntEventHandler(int value);
	public delegate void FloatEventHandler(float value);
	/// <summary>Draws geometry with the given effect.</summary>
	public delegate void RenderHandler(IEffect effect);
}
