// Stand-in for the engine library (Purple), which is not available: what the engine calls on an application.
using System.Windows.Forms;

namespace Purple.Framework
{
	public interface IApplication
	{
		void OnInit();
		void OnClose();
		Control Control { get; }
	}
}
