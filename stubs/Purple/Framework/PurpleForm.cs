// Stand-in for the engine library (Purple), which is not available: a window that the engine runs,
// with the frame loop's hooks, keys and mouse from the input plug-in, and a GUI drawn on top.
using System.Windows.Forms;
using Purple.Graphics.Gui;
using Purple.Input;
using Purple.Math;

namespace Purple.Framework
{
	public class PurpleForm : Form, IApplication, IRender
	{
		readonly PurpleControl control = new PurpleControl();
		readonly GuiManager topGui = new GuiManager();
		IKeyboard keyboard;
		IMouse mouse;
		IImage mouseCursor;
		bool debugOverlay;

		public PurpleForm()
		{
			control.Dock = DockStyle.Fill;
			Controls.Add(control);
		}

		/// <summary>The control the graphics engine renders into; it fills the form.</summary>
		public Control Control
		{
			get { return control; }
		}

		/// <summary>GUI elements drawn over everything, each frame.</summary>
		public GuiManager TopGui
		{
			get { return topGui; }
		}

		/// <summary>The image shown as mouse cursor; null gives the input plug-in's standard cursor.</summary>
		public IImage MouseCursor
		{
			get { return mouseCursor; }
			set { mouseCursor = value != null ? value : InputEngine.Instance.StandardMouseCursor; }
		}

		/// <summary>Connects the form to the engine and runs it until the form closes.</summary>
		public void Run()
		{
			Engine.Instance.Connect(this);
			Engine.Instance.Run();
		}

		public void Exit()
		{
			Engine.Instance.Close();
		}

		/// <summary>Starts the input plug-in on the form's control and takes its keys and its mouse.</summary>
		public void InitInputEngine()
		{
			InputEngine input = InputEngine.Instance;
			input.Init(control);
			if (input.StandardMouseCursor == null)
				input.StandardMouseCursor = new Image((Purple.Graphics.Core.ITexture2d)null);
			keyboard = input.Keyboard;
			keyboard.OnKey += new KeyHandler(OnKey);
			keyboard.OnChar += new CharHandler(OnChar);
			SetMouse(input.Mouse);
			MouseCursor = null;
		}

		/// <summary>The mouse whose events OnMouse receives.</summary>
		public void SetMouse(IMouse mouse)
		{
			if (this.mouse != null)
				this.mouse.OnMouse -= new MouseHandler(OnMouse);
			this.mouse = mouse;
			if (mouse != null)
				mouse.OnMouse += new MouseHandler(OnMouse);
		}

		public void EnableDebugOverlay(bool enable)
		{
			debugOverlay = enable;
		}

		void IApplication.OnInit()
		{
			OnInit();
		}

		void IApplication.OnClose()
		{
			OnClose();
		}

		/// <summary>One frame: reads the input devices (raising OnKey/OnChar/OnMouse), then
		/// PreRender, OnRender, the top GUI and the mouse cursor.</summary>
		void IRender.OnRender(float deltaTime)
		{
			if (InputEngine.Initialized)
				InputEngine.Instance.Update();
			PreRender(deltaTime);
			OnRender(deltaTime);
			topGui.OnRender(deltaTime);
			if (mouseCursor != null && mouseCursor.Visible)
				mouseCursor.OnRender(deltaTime);
		}

		protected virtual void OnInit()
		{
		}

		protected virtual void OnClose()
		{
		}

		protected virtual void PreRender(float deltaTime)
		{
		}

		protected virtual void OnRender(float deltaTime)
		{
		}

		protected virtual void OnKey(Key key, bool pressed)
		{
		}

		protected virtual void OnChar(char keyChar)
		{
		}

		protected virtual void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
		}
	}
}
