// Stand-in for the engine library (Purple), which is not available: the engine's key and mouse
// button names, as the input plug-in and the programs use them.
namespace Purple.Input
{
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

	/// <summary>A mouse button; its value is the button's index on the device.</summary>
	public enum MouseButton
	{
		Left, Right, Middle, ExtA
	}
}
