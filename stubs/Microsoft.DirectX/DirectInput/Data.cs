// Stand-in for Managed DirectX 9 (Microsoft.DirectX.DirectInput), which is not available: the
// keys, the device states and the buffered data the input plug-in reads.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.DirectX.DirectInput
{
	/// <summary>The keyboard keys the plug-in maps; a key's value is its buffered data offset.</summary>
	public enum Key
	{
		Escape, D1, D2, D3, D4, D5, D6, D7, D8, D9, D0, Minus, Equals, Back, Tab,
		Q, W, E, R, T, Y, U, I, O, P, LeftBracket, RightBracket, Return, LeftControl,
		A, S, D, F, G, H, J, K, L, SemiColon, Apostrophe, Grave, LeftShift, BackSlash,
		Z, X, C, V, B, N, M, Comma, Period, Slash, RightShift, Multiply, LeftAlt, Spacebar, CapsLock,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, NumLock, ScrollLock,
		NumPad7, NumPad8, NumPad9, Subtract, NumPad4, NumPad5, NumPad6, Add,
		NumPad1, NumPad2, NumPad3, NumPad0, Decimal, PreviousTrack, NumPadEnter, RightControl,
		VolumeMute, Calculator, PlayPause, MediaStop, VolumeDown, VolumeUp, WebHome, NumPadComma,
		Divide, SysRq, RightAlt, Pause, Home, Up, Prior, Left, Right, End, Down, Next, Insert, Delete,
		LeftWindowsKey, RightWindowsKey, Apps, Power, Sleep, Wake, WebSearch, WebFavorites,
		WebRefresh, WebStop, WebForward, WebBack, MyComputer, Mail, MediaSelect
	}

	/// <summary>A snapshot of which keys are down.</summary>
	public class KeyboardState
	{
		readonly bool[] down;

		internal KeyboardState(bool[] down)
		{
			this.down = (bool[])down.Clone();
		}

		public bool this[Key key]
		{
			get { return down[(int)key]; }
		}
	}

	/// <summary>The mouse movement since the last read and the buttons (non-zero when down).</summary>
	public struct MouseState
	{
		readonly byte[] buttons;

		internal MouseState(int x, int y, int z, byte[] buttons)
		{
			X = x;
			Y = y;
			Z = z;
			this.buttons = (byte[])buttons.Clone();
		}

		public int X { get; }
		public int Y { get; }
		public int Z { get; }

		public byte[] GetMouseButtons()
		{
			return (byte[])buttons.Clone();
		}
	}

	/// <summary>One buffered change: the key's offset and 1 for a press, 0 for a release.</summary>
	public struct BufferedData
	{
		internal BufferedData(int offset, int buttonPressedData)
		{
			Offset = offset;
			ButtonPressedData = buttonPressedData;
		}

		public int Offset { get; }
		public int ButtonPressedData { get; }
	}

	public class BufferedDataCollection : ReadOnlyCollection<BufferedData>
	{
		internal BufferedDataCollection(IList<BufferedData> list) : base(list)
		{
		}
	}

	/// <summary>Raised when a device is read while it is not acquired.</summary>
	public class InputException : Exception
	{
		public InputException(string message) : base(message)
		{
		}
	}
}
