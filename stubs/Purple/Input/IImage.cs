// Stand-in for the engine library (Purple), which is not available: a GUI image, as the input
// plug-in's software mouse cursor uses it.
namespace Purple.Graphics.Gui
{
	public partial interface IImage
	{
		bool Visible { get; set; }
	}
}
