/*
 * Drives the input plug-in from a shown form by calling the form's protected keyboard and mouse
 * handlers directly, then reads results after each InputEngine.Update poll. The constructor
 * registers the plug-in, initializes the engine on the window, enters it with the mouse and polls
 * once. Each test then raises events on the window and polls again. xUnit builds a new instance
 * per test, so each test gets its own window, disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Purple.Input;
using Purple.PlugIn;
using Xunit;

namespace Tests
{
	/// <summary>The input plug-in (bin/DirectInput.dll) reached through the facade, fed by a real window.
	/// Shares a collection with the programs' tests, which use the same input engine.</summary>
	[Collection("Graphics")]
	public class DirectInputTests : IDisposable
	{
		/// <summary>A control on the window, handed a wheel notch as the system hands it one.</summary>
		class Pane : Panel
		{
			public void Wheel()
			{
				// The high word of a wheel message's wParam carries the wheel delta, so 120 << 16
				// encodes one notch of 120; WndProc is then called directly instead of posting the
				// message.
				Message m = Message.Create(Handle, 0x20A /* WM_MOUSEWHEEL */, (IntPtr)(120 << 16), IntPtr.Zero);
				WndProc(ref m);
			}
		}

		class Window : Form
		{
			public readonly Pane Pane = new Pane();

			public Window() { Controls.Add(Pane); }

			public void Press(Keys key, bool down)
			{
				if (down) OnKeyDown(new KeyEventArgs(key)); else OnKeyUp(new KeyEventArgs(key));
			}

			public void Type(char c) { OnKeyPress(new KeyPressEventArgs(c)); }
			public void Enter() { OnMouseEnter(EventArgs.Empty); }
			public void Move(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }

			public void Click(bool down)
			{
				MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
				if (down) OnMouseDown(e); else OnMouseUp(e);
			}
		}

		/// <summary>
		/// The mouse test's expected values are pixel moves divided by this 200 by 100 client size.
		/// </summary>
		readonly Window window = new Window { ClientSize = new Size(200, 100) };
		readonly List<string> events = new List<string>();
		InputEngine input;

		public DirectInputTests()
		{
			// Maps the name InputEngine to the plug-in type in bin/DirectInput.dll, which
			// InputEngine.Instance resolves on the next line.
			Factory.Instance.Register("InputEngine", "bin/DirectInput.dll", "Purple.Input.DirectInput.InputEngine");
			input = InputEngine.Instance;
			window.Show();
			input.Init(window);
			window.Enter();
			input.Update(); // the first poll acquires the devices
		}

		public void Dispose()
		{
			window.Dispose();
		}

		[Fact]
		public void KeysReachThePlugIn()
		{
			input.Keyboard.OnKey += (key, pressed) => events.Add(key + " " + pressed);
			input.Keyboard.OnChar += c => events.Add(c.ToString());
			window.Press(Keys.A, true);
			window.Type('a');
			input.Update();
			Assert.True(input.Keyboard.IsDown(Key.A));
			window.Press(Keys.A, false);
			window.Press(Keys.F11, true);
			input.Update();
			Assert.True(input.Keyboard.IsUp(Key.A));
			// The typed character is expected ahead of the key changes polled with it, and A's
			// release comes before F11's press, in the order they happened.
			Assert.Equal(new[] { "a", "A True", "A False", "F11 True" }, events);
		}

		[Fact]
		public void TwelveKeyChangesAreBufferedBetweenPolls()
		{
			input.Keyboard.OnKey += (key, pressed) => events.Add(key.ToString());
			foreach (Keys k in new[] { Keys.A, Keys.B, Keys.C, Keys.D, Keys.E, Keys.F, Keys.G })
			{
				window.Press(k, true);
				window.Press(k, false);
			}
			input.Update();
			// Seven keys pressed and released make fourteen changes, yet one poll is expected to
			// deliver twelve events.
			Assert.Equal(12, events.Count);
		}

		[Fact]
		public void EveryKeyMapsToDirectInputAndBack()
		{
			object keyboard = input.Keyboard;
			MethodInfo toDirectInput = keyboard.GetType().GetMethod("Convert", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Key) }, null);
			// The second private Convert overload is found by using the first one's return type as
			// its parameter type, so the round trip needs no reference to the DirectInput key
			// type.
			MethodInfo toKey = keyboard.GetType().GetMethod("Convert", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { toDirectInput.ReturnType }, null);
			foreach (Key key in Enum.GetValues(typeof(Key)))
				Assert.Equal(key, toKey.Invoke(keyboard, new[] { toDirectInput.Invoke(keyboard, new object[] { key }) }));
		}

		[Fact]
		public void MouseMovesAndClicks()
		{
			IMouse mouse = input.Mouse;
			mouse.OnMouse += (position, button, pressed) => events.Add(button + " " + pressed + " " + position.X);
			window.Move(20, 10);
			window.Move(70, 35);
			window.Click(true);
			input.Update();
			// The expected numbers fit a position summed from the moves after the first: X (70 -
			// 20) / 200 = 0.25 and Y (35 - 10) / 100 = 0.25.
			Assert.Equal(0.25f, mouse.Delta.X);
			Assert.Equal(0.25f, mouse.Position.Y);
			Assert.True(mouse.IsDown(MouseButton.Left));
			mouse.Clamp = true;
			// Unclamped, X would reach 0.25 + (470 - 70) / 200 = 2.25; the release event expects
			// 1, the clamped value.
			window.Move(470, 35);
			window.Click(false);
			input.Update();
			Assert.True(mouse.IsUp(MouseButton.Left));
			Assert.Equal(new[] { "Left True 0.25", "Left False 1" }, events);
		}

		[Fact]
		public void OneWheelNotchCountsOnce()
		{
			window.Pane.Wheel();
			input.Update();
			Assert.Equal(120f, input.Mouse.Delta.Z);
		}

		[Fact]
		public void DisposeDropsTheDevicesAndUpdateThenDoesNothing()
		{
			((IDisposable)Factory.Instance.Create("InputEngine")).Dispose();
			window.Press(Keys.A, true);
			input.Update();
			// Update after the dispose is expected to run despite the pending key press, with both
			// devices gone.
			Assert.Null(input.Keyboard);
			Assert.Null(input.Mouse);
		}
	}
}
