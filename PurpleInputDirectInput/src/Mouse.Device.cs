using System;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using Purple.Math;

namespace Purple.Input.DirectInput {
	/// <summary>
	/// Binding of the mouse to its control and device, and the poll that moves the position.
	/// </summary>
	public partial class Mouse {
		internal Mouse(Control control, Microsoft.DirectX.DirectInput.Device device) {
			dxDevice = device;
			buttons = new byte[8];
			Init(control);
		}

		public Control FocusControl {
			get { return control; }
			set { Init(value); }
		}

		public Capabilities Capabilities {
			get { return new Capabilities(); }
		}

		/// <summary>
		/// The device reads the control's form; polling runs while the pointer is inside the control.
		/// </summary>
		public bool Init(Control control) {
			if(this.control != null) {
				this.control.MouseEnter -= new EventHandler(control_MouseEnter);
				this.control.MouseLeave -= new EventHandler(control_MouseLeave);
			}
			this.control = control;
			dxDevice.SetCooperativeLevel(control.FindForm(),
				CooperativeLevelFlags.Foreground | CooperativeLevelFlags.NonExclusive);
			control.MouseEnter += new EventHandler(control_MouseEnter);
			control.MouseLeave += new EventHandler(control_MouseLeave);
			return true;
		}

		/// <summary>
		/// Position moves by the device's movement in parts of the control's size (x, y) and by the
		/// wheel (z); OnMouse is raised for every button that changed since the last poll.
		/// </summary>
		void InternalUpdate() {
			MouseState state = GetState();
			byte[] old = buttons;
			buttons = state.GetMouseButtons();
			delta = new Vector3((float)state.X / control.ClientSize.Width, (float)state.Y / control.ClientSize.Height, state.Z);
			position = position + delta;
			if(clamp)
				position = new Vector3(Basic.Clamp(position.X, 0, 1), Basic.Clamp(position.Y, 0, 1), position.Z);
			for(int i=0; i<buttons.Length; i++) {
				if((buttons[i] != 0) != (old[i] != 0) && OnMouse != null)
					OnMouse(position, (MouseButton)i, buttons[i] != 0);
			}
		}

		private void control_MouseEnter(object sender, EventArgs e) {
			inside = true;
			if(hideNativeCursor)
				Cursor.Hide();
		}
	}
}
