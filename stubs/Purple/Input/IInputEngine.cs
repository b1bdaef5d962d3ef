// Stand-in for the engine library (Purple), which is not available: the interfaces an input
// plug-in implements and the handlers of its events.
using System;
using System.Windows.Forms;
using Purple.Graphics.Gui;
using Purple.Math;

namespace Purple.Input
{
	public delegate void KeyHandler(Key key, bool pressed);
	public delegate void CharHandler(char keyChar);
	public delegate void MouseHandler(Vector3 position, MouseButton button, bool pressed);

	public interface IInputEngine
	{
		bool Initialized { get; }
		IKeyboard Keyboard { get; }
		IMouse Mouse { get; }
		IImage StandardMouseCursor { get; set; }
		void Init(Control control);
		void Update();
	}

	public interface IKeyboard
	{
		event KeyHandler OnKey;
		event CharHandler OnChar;
		bool IsDown(Key key);
		bool IsUp(Key key);
	}

	public interface IMouse : IDisposable
	{
		event MouseHandler OnMouse;
		Vector3 Position { get; set; }
		Vector3 Delta { get; }
		Control FocusControl { get; set; }
		bool Clamp { get; set; }
		bool HideNativeCursor { get; set; }
		Capabilities Capabilities { get; }
		bool Init(Control control);
		bool IsDown(MouseButton mouseButton);
		bool IsUp(MouseButton mouseButton);
		void Update();
	}

	public interface IGamePad
	{
	}

	/// <summary>What a mouse device offers; no caller reads anything from it.</summary>
	public struct Capabilities
	{
	}
}
