using System;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;

namespace Purple.Input.DirectInput
{
	/// <summary>
	/// The class representing the input engine.
	/// </summary>
	public class InputEngine : IInputEngine, IDisposable
	{
		/// <summary>
		/// Created eagerly by the static initializer, so Instance never returns null, but the
		/// keyboard and mouse stay null until Init runs.
		/// </summary>
		static InputEngine inputEngine = new InputEngine();

		private Control control;

		private Keyboard keyboard;

		private Mouse mouse;

		private GamePad gamePad;

		#region Properties

		public IKeyboard Keyboard
		{
			get
			{
				return keyboard;
			}
		}

		public IMouse Mouse
		{
			get
			{
				return mouse;
			}
		}

		public IGamePad GamePad
		{
			get
			{
				return gamePad;
			}
		}

		Purple.Graphics.Gui.IImage standardMouseCursor;

		/// <summary>
		/// The cursor image a mouse shows while none is set on it.
		/// </summary>
		public Purple.Graphics.Gui.IImage StandardMouseCursor
		{
			get
			{
				return standardMouseCursor;
			}
			set
			{
				standardMouseCursor = value;
			}
		}

		bool initialized = false;

		public bool Initialized
		{
			get
			{
				return initialized;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor is internal because InputEngine is a singleton and should be
		/// accessed by the Instance property.
		/// </summary>
		internal InputEngine()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Static property which returns InputEngine
		/// </summary>
		/// <value>Returns a static instance of InputEngine</value>
		public static InputEngine Instance
		{
			get
			{
				return inputEngine;
			}
		}

		/// <summary>
		/// Must run before Update does any work; calling it again disposes the old keyboard and
		/// mouse before it replaces them, and the control must already sit on a form for
		/// FindForm.
		/// </summary>
		public void Init(Control control)
		{
			Dispose();
			this.control = control;

			keyboard = new Keyboard(control, new Device(SystemGuid.Keyboard));
			mouse = new Mouse(control, new Device(SystemGuid.Mouse));

			initialized = true;
		}

		/// <summary>
		/// Mouse and keyboard are nulled after disposal so a repeated Dispose, or an Update after
		/// it, skips them instead of touching released devices.
		/// </summary>
		public void Dispose()
		{
			if (mouse != null)
			{
				mouse.Dispose();
				mouse = null;
			}

			if (keyboard != null)
			{
				keyboard.Dispose();
				keyboard = null;
			}

			initialized = false;
		}

		/// <summary>
		/// Safe to call before Init or after Dispose: the null checks make it a no-op for any
		/// device not present.
		/// </summary>
		public void Update()
		{
			if (keyboard != null)
				keyboard.Update();

			if (mouse != null)
				mouse.Update();
		}

		#endregion
	}
}
