// Stand-in for Managed DirectX 9 (Microsoft.DirectX.DirectInput), which is not available: a
// keyboard or mouse device that takes its state from the window given to SetCooperativeLevel
// (the key and mouse events of that window and of the controls on it; the wheel from the window
// alone, as a control hands the wheel on to its parent and both raise it). While acquired, key
// changes are buffered up to Properties.BufferSize (later ones are dropped) and mouse movement
// adds up until the next read. Reading a device that is not acquired throws InputException.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
	/// <summary>
	/// SetCooperativeLevel hooks the handlers onto the window and every nested child control,
	/// unhooking any earlier window first; the handlers keep the key array, button bytes and motion
	/// sums current, and the readers hand these out, with CurrentMouseState also zeroing the sums.
	/// </summary>
	public static class SystemGuid
	{
		public static readonly Guid Keyboard = new Guid("00000000-0000-0000-0000-00000000000b");
		public static readonly Guid Mouse = new Guid("00000000-0000-0000-0000-00000000000c");
	}

	[Flags]
	public enum CooperativeLevelFlags
	{
		Foreground = 1,
		NonExclusive = 2
	}

	public class DeviceProperties
	{
		public int BufferSize { get; set; }
	}

	public class Device : IDisposable
	{
		/// <summary>Window keys whose names differ from the device's key names.</summary>
		static readonly Dictionary<Keys, Key> keyNames = new Dictionary<Keys, Key>
		{
			{ Keys.OemMinus, Key.Minus }, { Keys.Oemplus, Key.Equals }, { Keys.OemOpenBrackets, Key.LeftBracket },
			{ Keys.OemCloseBrackets, Key.RightBracket }, { Keys.Return, Key.Return }, { Keys.ControlKey, Key.LeftControl },
			{ Keys.LControlKey, Key.LeftControl }, { Keys.RControlKey, Key.RightControl }, { Keys.OemSemicolon, Key.SemiColon },
			{ Keys.OemQuotes, Key.Apostrophe }, { Keys.Oemtilde, Key.Grave }, { Keys.ShiftKey, Key.LeftShift },
			{ Keys.LShiftKey, Key.LeftShift }, { Keys.RShiftKey, Key.RightShift }, { Keys.OemPipe, Key.BackSlash },
			{ Keys.Oemcomma, Key.Comma }, { Keys.OemPeriod, Key.Period }, { Keys.OemQuestion, Key.Slash },
			{ Keys.Menu, Key.LeftAlt }, { Keys.LMenu, Key.LeftAlt }, { Keys.RMenu, Key.RightAlt },
			{ Keys.Space, Key.Spacebar }, { Keys.CapsLock, Key.CapsLock }, { Keys.Scroll, Key.ScrollLock },
			{ Keys.MediaPreviousTrack, Key.PreviousTrack }, { Keys.LaunchApplication2, Key.Calculator },
			{ Keys.MediaPlayPause, Key.PlayPause }, { Keys.BrowserHome, Key.WebHome }, { Keys.PrintScreen, Key.SysRq },
			{ Keys.PageUp, Key.Prior }, { Keys.PageDown, Key.Next }, { Keys.LWin, Key.LeftWindowsKey },
			{ Keys.RWin, Key.RightWindowsKey }, { Keys.BrowserSearch, Key.WebSearch }, { Keys.BrowserFavorites, Key.WebFavorites },
			{ Keys.BrowserRefresh, Key.WebRefresh }, { Keys.BrowserStop, Key.WebStop }, { Keys.BrowserForward, Key.WebForward },
			{ Keys.BrowserBack, Key.WebBack }, { Keys.LaunchMail, Key.Mail }, { Keys.SelectMedia, Key.MediaSelect }
		};

		readonly bool keyboard;
		readonly DeviceProperties properties = new DeviceProperties();
		readonly List<Control> windows = new List<Control>();
		readonly List<BufferedData> buffer = new List<BufferedData>();
		readonly bool[] keys = new bool[Enum.GetValues(typeof(Key)).Length];
		readonly byte[] buttons = new byte[8];
		bool acquired;
		int x, y, z;
		Point last;
		bool hasLast;

		public Device(Guid deviceGuid)
		{
			keyboard = deviceGuid == SystemGuid.Keyboard;
		}

		public DeviceProperties Properties
		{
			get { return properties; }
		}

		/// <summary>
		/// The flags argument is ignored in this stub, so input keeps arriving while the window is
		/// inactive, unlike DirectInput, where Foreground stops the device's data when the window
		/// loses focus.
		/// </summary>
		public void SetCooperativeLevel(Control window, CooperativeLevelFlags flags)
		{
			Detach();
			Attach(window);
			if (!keyboard)
				window.MouseWheel += window_MouseWheel;
		}

		public void Acquire()
		{
			acquired = true;
		}

		public void Unacquire()
		{
			acquired = false;
			buffer.Clear();
		}

		public KeyboardState GetCurrentKeyboardState()
		{
			CheckAcquired();
			return new KeyboardState(keys);
		}

		public BufferedDataCollection GetBufferedData()
		{
			CheckAcquired();
			BufferedDataCollection data = new BufferedDataCollection(buffer.ToArray());
			buffer.Clear();
			return data;
		}

		public MouseState CurrentMouseState
		{
			get
			{
				CheckAcquired();
				MouseState state = new MouseState(x, y, z, buttons);
				x = y = z = 0;
				return state;
			}
		}

		public void Dispose()
		{
			Unacquire();
			Detach();
		}

		void CheckAcquired()
		{
			if (!acquired)
				throw new InputException("The device is not acquired.");
		}

		void Attach(Control control)
		{
			windows.Add(control);
			if (keyboard)
			{
				control.KeyDown += window_KeyDown;
				control.KeyUp += window_KeyUp;
			}
			else
			{
				control.MouseMove += window_MouseMove;
				control.MouseDown += window_MouseDown;
				control.MouseUp += window_MouseUp;
			}
			foreach (Control child in control.Controls)
				Attach(child);
		}

		void Detach()
		{
			foreach (Control control in windows)
			{
				control.KeyDown -= window_KeyDown;
				control.KeyUp -= window_KeyUp;
				control.MouseMove -= window_MouseMove;
				control.MouseDown -= window_MouseDown;
				control.MouseUp -= window_MouseUp;
				control.MouseWheel -= window_MouseWheel;
			}
			windows.Clear();
		}

		/// <summary>Only changes are recorded: a key held down (auto-repeat) gives one press.</summary>
		void SetKey(Keys code, bool down)
		{
			Key key;
			if (!keyNames.TryGetValue(code, out key) && !(Enum.IsDefined(typeof(Keys), code) &&
				Enum.TryParse(code.ToString(), out key) && Enum.IsDefined(typeof(Key), key)))
				return;
			if (keys[(int)key] == down)
				return;
			keys[(int)key] = down;
			if (acquired && buffer.Count < properties.BufferSize)
				buffer.Add(new BufferedData((int)key, down ? 1 : 0));
		}

		void window_KeyDown(object sender, KeyEventArgs e)
		{
			SetKey(e.KeyCode, true);
		}

		void window_KeyUp(object sender, KeyEventArgs e)
		{
			SetKey(e.KeyCode, false);
		}

		/// <summary>
		/// This stub takes motion only from mouse events over the attached controls, in screen
		/// points, so movement elsewhere is not counted, unlike DirectInput, which reports the
		/// device's own movement.
		/// </summary>
		void window_MouseMove(object sender, MouseEventArgs e)
		{
			Point p = ((Control)sender).PointToScreen(e.Location);
			if (hasLast && acquired)
			{
				x += p.X - last.X;
				y += p.Y - last.Y;
			}
			last = p;
			hasLast = true;
		}

		void window_MouseWheel(object sender, MouseEventArgs e)
		{
			if (acquired)
				z += e.Delta;
		}

		void SetButton(MouseButtons button, byte value)
		{
			int i = Array.IndexOf(new MouseButtons[] { MouseButtons.Left, MouseButtons.Right, MouseButtons.Middle,
				MouseButtons.XButton1, MouseButtons.XButton2 }, button);
			if (i >= 0)
				buttons[i] = value;
		}

		void window_MouseDown(object sender, MouseEventArgs e)
		{
			SetButton(e.Button, 0x80);
		}

		void window_MouseUp(object sender, MouseEventArgs e)
		{
			SetButton(e.Button, 0);
		}
	}
}
