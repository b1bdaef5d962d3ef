// Stand-in for the engine library (Purple), which is not available: the control the engine renders into.
using System.Windows.Forms;

namespace Purple.Framework
{
	public class PurpleControl : Control
	{
	}
}
