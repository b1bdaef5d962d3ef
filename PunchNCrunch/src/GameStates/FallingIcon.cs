/*
 * A falling icon for the groove screen. It shows the gesture image with an overlay on top that
 * stays hidden until the icon is judged, and then shows a success or failure texture. Slot picks
 * the column it falls in, and Name is the gesture that must be drawn to match it.
 */
using Purple.Actions;
using Purple.Graphics;
using Purple.Graphics.Gui;
using Purple.Graphics.TwoD;
using Purple.Input;
using Purple.Math;
using Purple.Sound;
using Purple.Tools;

namespace PunchNCrunch.GameStates
{
	public class FallingIcon : GuiGroup
	{
		bool succeeded = true;
		public IImage Image;
		public IImage Overlay;
		public int Slot;

		public FallingIcon(string name, IImage image, int slot)
			: base(image.Size)
		{
			Name = name;
			Image = image;
			Overlay = new Image(Graphics.GetTexture("SucceededOverlay"));
			Add(Image);
			Add(Overlay);
			Slot = slot;
			OverlayVisible = false;
		}

		public bool Succeeded
		{
			get 
			{
				return succeeded;
			}
			set
			{
				succeeded = value;
				if (succeeded)
					Overlay.Quad.Texture = Graphics.GetTexture("SucceededOverlay");
				else
					Overlay.Quad.Texture = Graphics.GetTexture("FailedOverlay");
			}
		}

		public bool OverlayVisible
		{
			get
			{
				return Overlay.Visible;
			}
			set
			{
				Overlay.Visible = value;
			}
		}
	}
}
