// Stand-in for the engine library (Purple), which is not available: the input engine facade,
// which hands every call on to the plug-in the Factory creates under "InputEngine".
using System.Windows.Forms;
using Purple.Graphics.Gui;
using Purple.PlugIn;

namespace Purple.Input
{
	public class InputEngine
	{
		static InputEngine instance;
		readonly IInputEngine plugIn;

		InputEngine()
		{
			plugIn = (IInputEngine)Factory.Instance.Create("InputEngine");
		}

		/// <summary>Creates the plug-in on first use.</summary>
		public static InputEngine Instance
		{
			get
			{
				if (instance == null)
					instance = new InputEngine();
				return instance;
			}
		}

		public static bool Initialized
		{
			get { return instance != null && instance.plugIn.Initialized; }
		}

		public IKeyboard Keyboard
		{
			get { return plugIn.Keyboard; }
		}

		public IMouse Mouse
		{
			get { return plugIn.Mouse; }
		}

		public IImage StandardMouseCursor
		{
			get { return plugIn.StandardMouseCursor; }
			set { plugIn.StandardMouseCursor = value; }
		}

		public void Init(Control control)
		{
			plugIn.Init(control);
		}

		public void Update()
		{
			plugIn.Update();
		}
	}
}
