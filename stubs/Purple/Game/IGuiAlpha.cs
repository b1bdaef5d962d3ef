// Stand-in for the engine library (Purple), which is not available: the alpha of a GUI element,
// as FadeInAction/FadeOutAction set it.
namespace Purple.Graphics.Gui
{
	public interface IGuiAlpha
	{
		float Alpha { set; }
	}
}
