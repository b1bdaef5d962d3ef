using System;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;

namespace Purple.Input.DirectInput
{
	/// <summary>
	/// Placeholder gamepad: it only keeps the control it was given and owns no device, so Dispose
	/// has nothing to release.
	/// </summary>
	public class GamePad : IGamePad, IDisposable
	{
		private Control control;

		/// <summary>
		/// Instantiates the GamePad class.
		/// </summary>
		internal GamePad(Control control)
		{
			this.control = control;
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
