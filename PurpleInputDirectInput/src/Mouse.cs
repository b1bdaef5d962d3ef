/*
 * Wraps a DirectInput mouse device for a Windows Forms control, exposing button state, movement
 * delta, position and a drawable cursor image. Update polls the device only while the pointer is
 * inside the control. If polling throws an InputException, Update tries to reacquire the device
 * and sets the ready flag from the outcome. Until ready is true, queries return zero vectors or
 * false. Dispose releases the device and detaches the control's enter and leave handlers.
 */
using System;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using Purple.Math;
using Purple.Graphics.Gui;
using Purple.Graphics;
using Purple.Input;

namespace Purple.Input.DirectInput {
	public partial class Mouse : IMouse, IRender, IDisposable {
		Control control;
		Microsoft.DirectX.DirectInput.Device dxDevice;
		/// <summary>
		/// One byte per button, where nonzero means pressed; its length is ButtonNum.
		/// </summary>
		byte[] buttons;
		bool inside = false;
		bool enabled = false;

        public bool Enabled {
            get { return enabled; }
            set { enabled = value; }
        }


		#region Members for Purple.Input.IMouse

		public event MouseHandler OnMouse;

		Vector3 delta, position;
		public Vector3 Delta {
			get { 
				if(!ready)
					return Vector3.Zero;
				return new Vector3(delta.X, delta.Y, delta.Z);
			}
		}

		public Vector3 Position {
			get {
				if(!ready)
					return Vector3.Zero;
				return position;
			}
			set { position = value; }
		}

		public bool IsDown(MouseButton mouseButton) {
			int mbi = (int)mouseButton;
			if(!ready)
				return false;
			// The ready check runs first, so a mouse that is not ready returns false even for an
			// out-of-range index; with four buttons, index 4 throws.
			if(mbi >= ButtonNum)
				throw new IndexOutOfRangeException("MouseButtonIndex too high!");
			return buttons[mbi] != 0;
		}

		public bool IsUp(MouseButton mouseButton) {
			int mbi = (int)mouseButton;
			if(!ready)
				return false;
			if(mbi >= ButtonNum)
				throw new IndexOutOfRangeException("MouseButtonIndex too high!");
			return buttons[mbi] == 0;
		}

        IImage mouseCursor;
        public IImage MouseCursor {
            get {
                // Falls back lazily to the engine's standard cursor, and the setter does the same,
                // so assigning null restores the standard cursor.
                if(mouseCursor == null) {
                    mouseCursor = InputEngine.Instance.StandardMouseCursor;
                }
                return mouseCursor;
            }
            set {
                mouseCursor = value;
                if(mouseCursor == null) {
                    mouseCursor = InputEngine.Instance.StandardMouseCursor;
                }
            }
        }

        public bool Visible {
            get { 
                return mouseCursor.Visible;
            }
            set { mouseCursor.Visible = value; }
        }
		bool clamp;
		public bool Clamp {
			get { return clamp; }
			set { clamp = value; }
		}

		bool hideNativeCursor;
		public bool HideNativeCursor {
			get { return hideNativeCursor; }
			set {
				hideNativeCursor = value;
			}
		}

		bool ready;
		public bool Ready {
			get { return ready; }
		}

		public int ButtonNum {
			get { return buttons.Length; }
		}

		#endregion
		#region IDisposable

		public void Dispose()
		{
			// The null check makes a second Dispose call do nothing.
			if(dxDevice != null) {
				dxDevice.Unacquire();
				dxDevice.Dispose();
				dxDevice = null;
				ready = false;
				control.MouseEnter -= new EventHandler(control_MouseEnter);
				control.MouseLeave -= new EventHandler(control_MouseLeave);
			}
		}
		#endregion
		#region Internal Members

		internal MouseState GetState() {
			return dxDevice.CurrentMouseState;
		}

		public void Update() {
			if(!inside) return;
			try {
				InternalUpdate();
			} catch(InputException) {
				try {
					dxDevice.Acquire();
					ready = true;
				} catch {
					ready = false;
				}
			}
		}
		#endregion
		#region IRender Members

		public void OnRender(float deltaTime)
		{
			// The cast requires the cursor image to implement IRender.
			if(mouseCursor.Visible)
				((IRender)mouseCursor).OnRender(deltaTime);
		}
		#endregion
		
		#region Event-Handler

		private void control_MouseLeave(object sender, EventArgs e)
		{
			inside = false;
			if(hideNativeCursor)
				Cursor.Show();
		}
		#endregion
	}
}
