/*
 * Wraps a DirectInput keyboard device for a Windows Forms control and exposes keys both as a
 * polled snapshot and as events. Update, called by the owner once per frame, reads the full key
 * state into keyState and then drains the device's event buffer, replaying each press or release
 * through OnKey. IsUp and IsDown answer from that snapshot. Characters come separately, from the
 * control's KeyPress event through OnChar, so they arrive on the message loop rather than during
 * Update. Two switch tables convert between the Purple Key enum and DirectInput's Key enum, and
 * ready records whether the device could be read or reacquired; while it is false, queries report
 * keys as up.
 */
using System;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;

namespace Purple.Input.DirectInput
{
	/// <summary>
	/// Owns the Device passed to its constructor from then until Dispose, which unacquires and
	/// disposes it, so the caller should hand in a fresh Device and not dispose it elsewhere.
	/// </summary>
	public class Keyboard : IKeyboard, IDisposable
	{
		/// <summary>
		/// Set to null by Dispose, which uses that to run its release steps only once.
		/// </summary>
		private Microsoft.DirectX.DirectInput.Device dxDevice;

		private Control control;

		/// <summary>
		/// Raised inside Update, once for each buffered event whose key converts, with the key and
		/// whether it went down.
		/// </summary>
		public event KeyHandler OnKey;

		/// <summary>
		/// Raised from the control's KeyPress handler with the translated character, so it reflects
		/// keyboard layout and modifiers, unlike OnKey, and needs no call to Update.
		/// </summary>
		public event CharHandler OnChar;

		/// <summary>
		/// Snapshot from the last successful read in Update; null until the first read succeeds,
		/// and left unchanged when a read throws, so queries may then answer from an older frame.
		/// </summary>
		private KeyboardState keyState = null;

		/// <summary>
		/// Starts true before anything is acquired; Update clears it when reacquiring fails and
		/// sets it when reacquiring succeeds, and Dispose clears it.
		/// </summary>
		private bool ready = true;

		/// <summary>
		/// Instantiates the Keyboard class.
		/// </summary>
		internal Keyboard(Control control, Microsoft.DirectX.DirectInput.Device device)
		{
			this.dxDevice = device;
			this.control = control;
			// Sets how many events the device queues between GetBufferedData calls; with 12, a
			// frame with more presses and releases than that cannot report them all through OnKey.
			this.dxDevice.Properties.BufferSize = 12;
			// The cooperative level must name a top-level window, so the form holding the control
			// is used rather than the control itself; FindForm returns null if the control has not
			// been placed on a form yet.
			Control c = control.FindForm();
			// Foreground means data is delivered only while that form is active, and NonExclusive
			// leaves the keyboard usable by other applications; losing focus makes reads fail,
			// which Update handles by trying to reacquire.
			this.dxDevice.SetCooperativeLevel(c, 
				CooperativeLevelFlags.Foreground | CooperativeLevelFlags.NonExclusive);
			// Nothing here acquires the device; acquisition happens in Update's InputException
			// handler, so keyState may stay null through the first Update.
			control.KeyPress += new KeyPressEventHandler(control_KeyPress);
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		public void Dispose()
		{
			// Guarding on dxDevice makes a second Dispose call do nothing.
			if (dxDevice != null)
			{
				// Unacquiring first stops the device delivering data before it is freed.
				dxDevice.Unacquire();
				dxDevice.Dispose();
				dxDevice = null;
				// With ready false, IsUp and IsDown report every key as up after disposal and
				// return before touching keyState or the null device.
				ready = false;
				// A new delegate over the same target and method compares equal, so this removes
				// the handler added in the constructor and OnChar stops firing.
				control.KeyPress -= new KeyPressEventHandler(control_KeyPress);
			}
		}

		/// <summary>
		/// Answers from the snapshot taken in the last Update, not from the live keyboard; a key
		/// pressed and released between two Updates is never seen here, only through OnKey.
		/// </summary>
		public bool IsUp(Key key)
		{
			// While the device is unavailable every key reads as up, matching IsDown returning
			// false.
			if (!ready) return true;
			// Before the first successful read there is no snapshot, so every key counts as up.
			if (keyState == null) return true;
			// Convert throws NotSupportedException for a Purple key with no case, and that
			// exception reaches the caller.
			return !(keyState[Convert(key)]);
		}

		/// <summary>
		/// Mirrors IsUp: for the same key and snapshot, one returns true exactly when the other
		/// returns false.
		/// </summary>
		public bool IsDown(Key key)
		{
			if (!ready) return false;
			if (keyState == null) return false;
			return keyState[Convert(key)];
		}

		/// <summary>
		/// Called from InputEngine.Update; every OnKey handler runs inside this call after keyState
		/// already holds the new snapshot, so a handler that calls IsDown sees this frame's final
		/// state rather than the state at the moment of its event.
		/// </summary>
		internal void Update()
		{
			try
			{
				// Reading the state first keeps keyState refreshed even if the buffered read
				// fails; a throw here skips the buffered read and leaves the previous snapshot in
				// place.
				keyState = dxDevice.GetCurrentKeyboardState();
				// Starting from null lets the loop below be skipped when GetBufferedData throws
				// the caught exception.
				BufferedDataCollection data = null;
				try
				{
					// Drains the events queued since the previous call, oldest first.
					data = dxDevice.GetBufferedData();
				}
				catch (NullReferenceException e)
				{
					// this is because sometimes another graphics driver,
					// sends events and the translations fail
					Log.Warning("NVPerfHUD" + e.ToString());										
				}
				// With no collection, no events are replayed this frame, but keyState is still
				// updated.
				if (data != null)
				{
					// Events come out in buffer order, each reporting its key and true for a press
					// or false for a release; a key offset missing from Convert is skipped.
					for (int i = 0; i < data.Count; i++)
					{
						// make sure someone is listening
						if (OnKey != null)
						{
							// The listener check sits inside the loop, so with no OnKey subscriber
							// the drained events are dropped rather than kept for later.
							Key key;
							try
							{
								// DirectInput keyboard offsets are the same numbers as its Key
								// enum values, so the cast turns an event's offset into the key
								// that changed.
								key = Convert((Microsoft.DirectX.DirectInput.Key)data[i].Offset);
							}
							catch (NotSupportedException)
							{
								// Skipping here keeps one unmapped key from stopping the events
								// after it in the same batch.
								continue;
							}
							// A press is reported only when ButtonPressedData equals exactly 1;
							// any other value is passed on as a release.
							OnKey(key, data[i].ButtonPressedData == 1 ? true : false);
						}
					}
				}
			}
			catch (InputException)
			{
				// see if we can reconnect
				try
				{
					// InputException covers both reads above, including the case where losing
					// focus unacquired the device; at the Foreground level, Acquire can itself
					// throw while the form is inactive.
					dxDevice.Acquire();
					// Success only restores ready; keyState is not reread until the next Update,
					// so queries keep the previous snapshot for this frame.
					ready = true;
				}
				catch
				{
					// Failure makes queries report every key as up; each later Update whose read
					// throws InputException tries Acquire again.
					ready = false;
				}
			}

        }

		/// <summary>
		/// Subscribed in the constructor and removed in Dispose; it does not use the DirectInput
		/// device, so characters still arrive while ready is false.
		/// </summary>
		void control_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (OnChar != null)
				OnChar(e.KeyChar);
		}


		/// <summary>
		/// Converts Purple Keyboard Enum to DirectInput
		/// if not supported this will throw an exception
		/// </summary>
		/// <param name="key">Purple Keyboard Enum</param>
		/// <returns>DirectInput Key Enum</returns>
		Microsoft.DirectX.DirectInput.Key Convert(Key key)
		{
			// Maps each Purple key to the DirectInput key of the same name; the reverse Convert
			// below must list the same keys, or a key could be queried but never reported through
			// OnKey, or the other way round.
			switch (key)
			{
				case Key.Escape: return Microsoft.DirectX.DirectInput.Key.Escape; 
				case Key.D1: return Microsoft.DirectX.DirectInput.Key.D1; 
				case Key.D2: return Microsoft.DirectX.DirectInput.Key.D2; 
				case Key.D3: return Microsoft.DirectX.DirectInput.Key.D3; 
				case Key.D4: return Microsoft.DirectX.DirectInput.Key.D4;	
				case Key.D5: return Microsoft.DirectX.DirectInput.Key.D5; 
				case Key.D6: return Microsoft.DirectX.DirectInput.Key.D6; 
				case Key.D7: return Microsoft.DirectX.DirectInput.Key.D7; 
				case Key.D8: return Microsoft.DirectX.DirectInput.Key.D8; 
				case Key.D9: return Microsoft.DirectX.DirectInput.Key.D9;	
				case Key.D0: return Microsoft.DirectX.DirectInput.Key.D0; 
				case Key.Minus: return Microsoft.DirectX.DirectInput.Key.Minus; 
				case Key.Equals: return Microsoft.DirectX.DirectInput.Key.Equals; 
				case Key.Back: return Microsoft.DirectX.DirectInput.Key.Back;	
				case Key.Tab: return Microsoft.DirectX.DirectInput.Key.Tab; 
				case Key.Q: return Microsoft.DirectX.DirectInput.Key.Q; 
				case Key.W: return Microsoft.DirectX.DirectInput.Key.W; 
				case Key.E: return Microsoft.DirectX.DirectInput.Key.E; 
				case Key.R: return Microsoft.DirectX.DirectInput.Key.R;
				case Key.T: return Microsoft.DirectX.DirectInput.Key.T; 
				case Key.Y: return Microsoft.DirectX.DirectInput.Key.Y; 
				case Key.U: return Microsoft.DirectX.DirectInput.Key.U; 
				case Key.I: return Microsoft.DirectX.DirectInput.Key.I; 
				case Key.O: return Microsoft.DirectX.DirectInput.Key.O; 
				case Key.P: return Microsoft.DirectX.DirectInput.Key.P; 
				case Key.LeftBracket: return Microsoft.DirectX.DirectInput.Key.LeftBracket; 
				case Key.RightBracket: return Microsoft.DirectX.DirectInput.Key.RightBracket; 
				case Key.Return: return Microsoft.DirectX.DirectInput.Key.Return; 
				case Key.LeftControl: return Microsoft.DirectX.DirectInput.Key.LeftControl; 
				case Key.A: return Microsoft.DirectX.DirectInput.Key.A; 
				case Key.S: return Microsoft.DirectX.DirectInput.Key.S; 
				case Key.D: return Microsoft.DirectX.DirectInput.Key.D; 
				case Key.F: return Microsoft.DirectX.DirectInput.Key.F; 
				case Key.G: return Microsoft.DirectX.DirectInput.Key.G; 
				case Key.H: return Microsoft.DirectX.DirectInput.Key.H; 
				case Key.J: return Microsoft.DirectX.DirectInput.Key.J; 
				case Key.K: return Microsoft.DirectX.DirectInput.Key.K; 
				case Key.L: return Microsoft.DirectX.DirectInput.Key.L; 
				case Key.SemiColon: return Microsoft.DirectX.DirectInput.Key.SemiColon; 
				case Key.Apostrophe: return Microsoft.DirectX.DirectInput.Key.Apostrophe; 
				case Key.Grave: return Microsoft.DirectX.DirectInput.Key.Grave; 
				case Key.LeftShift: return Microsoft.DirectX.DirectInput.Key.LeftShift; 
				case Key.BackSlash: return Microsoft.DirectX.DirectInput.Key.BackSlash; 
				case Key.Z: return Microsoft.DirectX.DirectInput.Key.Z; 
				case Key.X: return Microsoft.DirectX.DirectInput.Key.X; 
				case Key.C: return Microsoft.DirectX.DirectInput.Key.C; 
				case Key.V: return Microsoft.DirectX.DirectInput.Key.V; 
				case Key.B: return Microsoft.DirectX.DirectInput.Key.B; 
				case Key.N: return Microsoft.DirectX.DirectInput.Key.N; 
				case Key.M: return Microsoft.DirectX.DirectInput.Key.M; 
				case Key.Comma: return Microsoft.DirectX.DirectInput.Key.Comma; 
				case Key.Period: return Microsoft.DirectX.DirectInput.Key.Period; 
				case Key.Slash: return Microsoft.DirectX.DirectInput.Key.Slash; 
				case Key.RightShift: return Microsoft.DirectX.DirectInput.Key.RightShift; 
				case Key.Multiply: return Microsoft.DirectX.DirectInput.Key.Multiply; 
				case Key.LeftAlt: return Microsoft.DirectX.DirectInput.Key.LeftAlt; 
				case Key.Spacebar: return Microsoft.DirectX.DirectInput.Key.Spacebar; 
				case Key.CapsLock: return Microsoft.DirectX.DirectInput.Key.CapsLock; 
				case Key.F1: return Microsoft.DirectX.DirectInput.Key.F1; 
				case Key.F2: return Microsoft.DirectX.DirectInput.Key.F2; 
				case Key.F3: return Microsoft.DirectX.DirectInput.Key.F3; 
				case Key.F4: return Microsoft.DirectX.DirectInput.Key.F4; 
				case Key.F5: return Microsoft.DirectX.DirectInput.Key.F5; 
				case Key.F6: return Microsoft.DirectX.DirectInput.Key.F6; 
				case Key.F7: return Microsoft.DirectX.DirectInput.Key.F7; 
				case Key.F8: return Microsoft.DirectX.DirectInput.Key.F8; 
				case Key.F9: return Microsoft.DirectX.DirectInput.Key.F9; 
				case Key.F10: return Microsoft.DirectX.DirectInput.Key.F10; 
				case Key.F11: return Microsoft.DirectX.DirectInput.Key.F11;
				case Key.F12: return Microsoft.DirectX.DirectInput.Key.F12;
				case Key.NumLock: return Microsoft.DirectX.DirectInput.Key.NumLock; 
				case Key.ScrollLock: return Microsoft.DirectX.DirectInput.Key.ScrollLock; 
				case Key.NumPad7: return Microsoft.DirectX.DirectInput.Key.NumPad7; 
				case Key.NumPad8: return Microsoft.DirectX.DirectInput.Key.NumPad8; 
				case Key.NumPad9: return Microsoft.DirectX.DirectInput.Key.NumPad9; 
				case Key.Subtract: return Microsoft.DirectX.DirectInput.Key.Subtract; 
				case Key.NumPad4: return Microsoft.DirectX.DirectInput.Key.NumPad4; 
				case Key.NumPad5: return Microsoft.DirectX.DirectInput.Key.NumPad5; 
				case Key.NumPad6: return Microsoft.DirectX.DirectInput.Key.NumPad6; 
				case Key.Add: return Microsoft.DirectX.DirectInput.Key.Add; 
				case Key.NumPad1: return Microsoft.DirectX.DirectInput.Key.NumPad1; 
				case Key.NumPad2: return Microsoft.DirectX.DirectInput.Key.NumPad2; 
				case Key.NumPad3: return Microsoft.DirectX.DirectInput.Key.NumPad3; 
				case Key.NumPad0: return Microsoft.DirectX.DirectInput.Key.NumPad0; 
				case Key.Decimal: return Microsoft.DirectX.DirectInput.Key.Decimal; 
				case Key.PreviousTrack: return Microsoft.DirectX.DirectInput.Key.PreviousTrack; 
				case Key.NumPadEnter: return Microsoft.DirectX.DirectInput.Key.NumPadEnter; 
				case Key.RightControl: return Microsoft.DirectX.DirectInput.Key.RightControl; 
				case Key.VolumeMute: return Microsoft.DirectX.DirectInput.Key.VolumeMute; 
				case Key.Calculator: return Microsoft.DirectX.DirectInput.Key.Calculator; 
				case Key.PlayPause: return Microsoft.DirectX.DirectInput.Key.PlayPause; 
				case Key.MediaStop: return Microsoft.DirectX.DirectInput.Key.MediaStop; 
				case Key.VolumeDown: return Microsoft.DirectX.DirectInput.Key.VolumeDown; 
				case Key.VolumeUp: return Microsoft.DirectX.DirectInput.Key.VolumeUp; 
				case Key.WebHome: return Microsoft.DirectX.DirectInput.Key.WebHome; 
				case Key.NumPadComma: return Microsoft.DirectX.DirectInput.Key.NumPadComma; 
				case Key.Divide: return Microsoft.DirectX.DirectInput.Key.Divide; 
				case Key.SysRq: return Microsoft.DirectX.DirectInput.Key.SysRq;
				case Key.RightAlt: return Microsoft.DirectX.DirectInput.Key.RightAlt; 
				case Key.Pause: return Microsoft.DirectX.DirectInput.Key.Pause; 
				case Key.Home: return Microsoft.DirectX.DirectInput.Key.Home;
				case Key.Up: return Microsoft.DirectX.DirectInput.Key.Up; 
				case Key.Prior: return Microsoft.DirectX.DirectInput.Key.Prior; 
				case Key.Left: return Microsoft.DirectX.DirectInput.Key.Left; 
				case Key.Right: return Microsoft.DirectX.DirectInput.Key.Right; 
				case Key.End: return Microsoft.DirectX.DirectInput.Key.End; 
				case Key.Down: return Microsoft.DirectX.DirectInput.Key.Down; 
				case Key.Next: return Microsoft.DirectX.DirectInput.Key.Next; 
				case Key.Insert: return Microsoft.DirectX.DirectInput.Key.Insert; 
				case Key.Delete: return Microsoft.DirectX.DirectInput.Key.Delete; 
				case Key.LeftWindowsKey: return Microsoft.DirectX.DirectInput.Key.LeftWindowsKey; 
				case Key.RightWindowsKey: return Microsoft.DirectX.DirectInput.Key.RightWindowsKey; 
				case Key.Apps: return Microsoft.DirectX.DirectInput.Key.Apps; 
				case Key.Power: return Microsoft.DirectX.DirectInput.Key.Power; 
				case Key.Sleep: return Microsoft.DirectX.DirectInput.Key.Sleep; 
				case Key.Wake: return Microsoft.DirectX.DirectInput.Key.Wake; 
				case Key.WebSearch: return Microsoft.DirectX.DirectInput.Key.WebSearch; 
				case Key.WebFavorites: return Microsoft.DirectX.DirectInput.Key.WebFavorites;
				case Key.WebRefresh: return Microsoft.DirectX.DirectInput.Key.WebRefresh;
				case Key.WebStop: return Microsoft.DirectX.DirectInput.Key.WebStop;
				case Key.WebForward: return Microsoft.DirectX.DirectInput.Key.WebForward;
				case Key.WebBack: return Microsoft.DirectX.DirectInput.Key.WebBack;
				case Key.MyComputer: return Microsoft.DirectX.DirectInput.Key.MyComputer;
				case Key.Mail: return Microsoft.DirectX.DirectInput.Key.Mail;
				case Key.MediaSelect: return Microsoft.DirectX.DirectInput.Key.MediaSelect;
				// A key added to the Purple enum needs a case here and a matching case in the
				// reverse table; until then, querying it throws.
				default: throw new NotSupportedException("Key: " + key.ToString() + " not supported so far!");
			}
		}

		/// <summary>
		/// Used on buffered event offsets; any DirectInput key not listed here
		/// makes it throw, and Update skips that event while replaying events.
		/// </summary>
		Key Convert(Microsoft.DirectX.DirectInput.Key key)
		{
			// Example: an event whose offset is DirectInput's Key.A lands on the A case and
			// returns the Purple Key.A that Update passes to OnKey.
			switch (key)
			{
				case Microsoft.DirectX.DirectInput.Key.Escape: return Key.Escape;
				case Microsoft.DirectX.DirectInput.Key.D1: return Key.D1;
				case Microsoft.DirectX.DirectInput.Key.D2: return Key.D2;
				case Microsoft.DirectX.DirectInput.Key.D3: return Key.D3;
				case Microsoft.DirectX.DirectInput.Key.D4: return Key.D4;
				case Microsoft.DirectX.DirectInput.Key.D5: return Key.D5;
				case Microsoft.DirectX.DirectInput.Key.D6: return Key.D6;
				case Microsoft.DirectX.DirectInput.Key.D7: return Key.D7;
				case Microsoft.DirectX.DirectInput.Key.D8: return Key.D8;
				case Microsoft.DirectX.DirectInput.Key.D9: return Key.D9;
				case Microsoft.DirectX.DirectInput.Key.D0: return Key.D0;
				case Microsoft.DirectX.DirectInput.Key.Minus: return Key.Minus;
				case Microsoft.DirectX.DirectInput.Key.Equals: return Key.Equals;
				case Microsoft.DirectX.DirectInput.Key.Back: return Key.Back;
				case Microsoft.DirectX.DirectInput.Key.Tab: return Key.Tab;
				case Microsoft.DirectX.DirectInput.Key.Q: return Key.Q;
				case Microsoft.DirectX.DirectInput.Key.W: return Key.W;
				case Microsoft.DirectX.DirectInput.Key.E: return Key.E;
				case Microsoft.DirectX.DirectInput.Key.R: return Key.R;
				case Microsoft.DirectX.DirectInput.Key.T: return Key.T;
				case Microsoft.DirectX.DirectInput.Key.Y: return Key.Y;
				case Microsoft.DirectX.DirectInput.Key.U: return Key.U;
				case Microsoft.DirectX.DirectInput.Key.I: return Key.I;
				case Microsoft.DirectX.DirectInput.Key.O: return Key.O;
				case Microsoft.DirectX.DirectInput.Key.P: return Key.P;
				case Microsoft.DirectX.DirectInput.Key.LeftBracket: return Key.LeftBracket;
				case Microsoft.DirectX.DirectInput.Key.RightBracket: return Key.RightBracket;
				case Microsoft.DirectX.DirectInput.Key.Return: return Key.Return;
				case Microsoft.DirectX.DirectInput.Key.LeftControl: return Key.LeftControl;
				case Microsoft.DirectX.DirectInput.Key.A: return Key.A;
				case Microsoft.DirectX.DirectInput.Key.S: return Key.S;
				case Microsoft.DirectX.DirectInput.Key.D: return Key.D;
				case Microsoft.DirectX.DirectInput.Key.F: return Key.F;
				case Microsoft.DirectX.DirectInput.Key.G: return Key.G;
				case Microsoft.DirectX.DirectInput.Key.H: return Key.H;
				case Microsoft.DirectX.DirectInput.Key.J: return Key.J;
				case Microsoft.DirectX.DirectInput.Key.K: return Key.K;
				case Microsoft.DirectX.DirectInput.Key.L: return Key.L;
				case Microsoft.DirectX.DirectInput.Key.SemiColon: return Key.SemiColon;
				case Microsoft.DirectX.DirectInput.Key.Apostrophe: return Key.Apostrophe;
				case Microsoft.DirectX.DirectInput.Key.Grave: return Key.Grave;
				case Microsoft.DirectX.DirectInput.Key.LeftShift: return Key.LeftShift;
				case Microsoft.DirectX.DirectInput.Key.BackSlash: return Key.BackSlash;
				case Microsoft.DirectX.DirectInput.Key.Z: return Key.Z;
				case Microsoft.DirectX.DirectInput.Key.X: return Key.X;
				case Microsoft.DirectX.DirectInput.Key.C: return Key.C;
				case Microsoft.DirectX.DirectInput.Key.V: return Key.V;
				case Microsoft.DirectX.DirectInput.Key.B: return Key.B;
				case Microsoft.DirectX.DirectInput.Key.N: return Key.N;
				case Microsoft.DirectX.DirectInput.Key.M: return Key.M;
				case Microsoft.DirectX.DirectInput.Key.Comma: return Key.Comma;
				case Microsoft.DirectX.DirectInput.Key.Period: return Key.Period;
				case Microsoft.DirectX.DirectInput.Key.Slash: return Key.Slash;
				case Microsoft.DirectX.DirectInput.Key.RightShift: return Key.RightShift;
				case Microsoft.DirectX.DirectInput.Key.Multiply: return Key.Multiply;
				case Microsoft.DirectX.DirectInput.Key.LeftAlt: return Key.LeftAlt;
				case Microsoft.DirectX.DirectInput.Key.Spacebar: return Key.Spacebar;
				case Microsoft.DirectX.DirectInput.Key.CapsLock: return Key.CapsLock;
				case Microsoft.DirectX.DirectInput.Key.F1: return Key.F1;
				case Microsoft.DirectX.DirectInput.Key.F2: return Key.F2;
				case Microsoft.DirectX.DirectInput.Key.F3: return Key.F3;
				case Microsoft.DirectX.DirectInput.Key.F4: return Key.F4;
				case Microsoft.DirectX.DirectInput.Key.F5: return Key.F5;
				case Microsoft.DirectX.DirectInput.Key.F6: return Key.F6;
				case Microsoft.DirectX.DirectInput.Key.F7: return Key.F7;
				case Microsoft.DirectX.DirectInput.Key.F8: return Key.F8;
				case Microsoft.DirectX.DirectInput.Key.F9: return Key.F9;
				case Microsoft.DirectX.DirectInput.Key.F10: return Key.F10;
				case Microsoft.DirectX.DirectInput.Key.F11: return Key.F11;
				case Microsoft.DirectX.DirectInput.Key.F12: return Key.F12;
				case Microsoft.DirectX.DirectInput.Key.NumLock: return Key.NumLock;
				case Microsoft.DirectX.DirectInput.Key.ScrollLock: return Key.ScrollLock;
				case Microsoft.DirectX.DirectInput.Key.NumPad7: return Key.NumPad7;
				case Microsoft.DirectX.DirectInput.Key.NumPad8: return Key.NumPad8;
				case Microsoft.DirectX.DirectInput.Key.NumPad9: return Key.NumPad9;
				case Microsoft.DirectX.DirectInput.Key.Subtract: return Key.Subtract;
				case Microsoft.DirectX.DirectInput.Key.NumPad4: return Key.NumPad4;
				case Microsoft.DirectX.DirectInput.Key.NumPad5: return Key.NumPad5;
				case Microsoft.DirectX.DirectInput.Key.NumPad6: return Key.NumPad6;
				case Microsoft.DirectX.DirectInput.Key.Add: return Key.Add;
				case Microsoft.DirectX.DirectInput.Key.NumPad1: return Key.NumPad1;
				case Microsoft.DirectX.DirectInput.Key.NumPad2: return Key.NumPad2;
				case Microsoft.DirectX.DirectInput.Key.NumPad3: return Key.NumPad3;
				case Microsoft.DirectX.DirectInput.Key.NumPad0: return Key.NumPad0;
				case Microsoft.DirectX.DirectInput.Key.Decimal: return Key.Decimal;
				case Microsoft.DirectX.DirectInput.Key.PreviousTrack: return Key.PreviousTrack;
				case Microsoft.DirectX.DirectInput.Key.NumPadEnter: return Key.NumPadEnter;
				case Microsoft.DirectX.DirectInput.Key.RightControl: return Key.RightControl;
				case Microsoft.DirectX.DirectInput.Key.VolumeMute: return Key.VolumeMute;
				case Microsoft.DirectX.DirectInput.Key.Calculator: return Key.Calculator;
				case Microsoft.DirectX.DirectInput.Key.PlayPause: return Key.PlayPause;
				case Microsoft.DirectX.DirectInput.Key.MediaStop: return Key.MediaStop;
				case Microsoft.DirectX.DirectInput.Key.VolumeDown: return Key.VolumeDown;
				case Microsoft.DirectX.DirectInput.Key.VolumeUp: return Key.VolumeUp;
				case Microsoft.DirectX.DirectInput.Key.WebHome: return Key.WebHome;
				case Microsoft.DirectX.DirectInput.Key.NumPadComma: return Key.NumPadComma;
				case Microsoft.DirectX.DirectInput.Key.Divide: return Key.Divide;
				case Microsoft.DirectX.DirectInput.Key.SysRq: return Key.SysRq;
				case Microsoft.DirectX.DirectInput.Key.RightAlt: return Key.RightAlt;
				case Microsoft.DirectX.DirectInput.Key.Pause: return Key.Pause;
				case Microsoft.DirectX.DirectInput.Key.Home: return Key.Home;
				case Microsoft.DirectX.DirectInput.Key.Up: return Key.Up;
				case Microsoft.DirectX.DirectInput.Key.Prior: return Key.Prior;
				case Microsoft.DirectX.DirectInput.Key.Left: return Key.Left;
				case Microsoft.DirectX.DirectInput.Key.Right: return Key.Right;
				case Microsoft.DirectX.DirectInput.Key.End: return Key.End;
				case Microsoft.DirectX.DirectInput.Key.Down: return Key.Down;
				case Microsoft.DirectX.DirectInput.Key.Next: return Key.Next;
				case Microsoft.DirectX.DirectInput.Key.Insert: return Key.Insert;
				case Microsoft.DirectX.DirectInput.Key.Delete: return Key.Delete;
				case Microsoft.DirectX.DirectInput.Key.LeftWindowsKey: return Key.LeftWindowsKey;
				case Microsoft.DirectX.DirectInput.Key.RightWindowsKey: return Key.RightWindowsKey;
				case Microsoft.DirectX.DirectInput.Key.Apps: return Key.Apps;
				case Microsoft.DirectX.DirectInput.Key.Power: return Key.Power;
				case Microsoft.DirectX.DirectInput.Key.Sleep: return Key.Sleep;
				case Microsoft.DirectX.DirectInput.Key.Wake: return Key.Wake;
				case Microsoft.DirectX.DirectInput.Key.WebSearch: return Key.WebSearch;
				case Microsoft.DirectX.DirectInput.Key.WebFavorites: return Key.WebFavorites;
				case Microsoft.DirectX.DirectInput.Key.WebRefresh: return Key.WebRefresh;
				case Microsoft.DirectX.DirectInput.Key.WebStop: return Key.WebStop;
				case Microsoft.DirectX.DirectInput.Key.WebForward: return Key.WebForward;
				case Microsoft.DirectX.DirectInput.Key.WebBack: return Key.WebBack;
				case Microsoft.DirectX.DirectInput.Key.MyComputer: return Key.MyComputer;
				case Microsoft.DirectX.DirectInput.Key.Mail: return Key.Mail;
				case Microsoft.DirectX.DirectInput.Key.MediaSelect: return Key.MediaSelect;
				// NotSupportedException is the only exception Update catches from this call, so it
				// is the one failure the event loop tolerates per event.
				default: throw new NotSupportedException("Key: " + key.ToString() + " not supported so far!");
			}
		}
	}
}
