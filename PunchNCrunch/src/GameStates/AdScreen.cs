using Purple.Graphics;
using Purple.Input;
using Purple.Math;

namespace PunchNCrunch.GameStates
{
	/// <summary>
	/// Shows an advert after the game has finished.
	/// </summary>
	public class AdScreen : IGameState
	{
		private Game game;
		private float totalTime;
		private bool switched = false;
		private bool exit;

		private Device Device
		{
			get
			{
				return Device.Instance;
			}
		}

		public AdScreen(Game game)
		{
			this.game = game;
		}

		/// <summary>
		/// With exit set, a click quits the game instead of returning to the menu.
		/// </summary>
		public AdScreen(Game game, bool exit)
		{
			this.game = game;
			this.exit = exit;
		}

		#region IGameState Members

		/// <summary>
		/// Called upon initialisation.
		/// </summary>
		public void OnInit()
		{
			Purple.Graphics.Gui.GuiManager gui = Purple.Graphics.Gui.GuiManager.Instance;
			Purple.Scripting.Variables vars = Graphics.Load("data/gfxAdScreen.pr");
			foreach (System.Collections.DictionaryEntry var in vars)
				gui.Add(var.Value as Purple.Graphics.Gui.IGuiElement);
		}

		/// <summary>
		/// Called upon render.
		/// </summary>
		public void OnRender(float deltaTime)
		{
			Purple.Graphics.Gui.GuiManager.Instance.OnRender(deltaTime);
			// Time only builds up while frames render, so the one-second delay counts rendered
			// time.
			totalTime += deltaTime;
		}

		private void Switch()
		{
			// Only switch once
			if (!switched)
			{
				if (exit)
				{
					game.Exit();
				}
				else
				{
					game.SwitchState(new MenuState(game));
				}
				// Any later click keeps calling Switch until the state change takes effect, and
				// this flag stops a second exit or a second MenuState.
				switched = true;
			}
		}

		/// <summary>
		/// Called upon key event.
		/// </summary>
		public void OnKey(Key key, bool pressed)
		{
		}

		/// <summary>
		/// Called upon char event.
		/// </summary>
		public void OnChar(char keyChar)
		{
		}

		/// <summary>
		/// Called upon mouse event.
		/// </summary>
		public void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
			Purple.Graphics.Gui.GuiManager.Instance.OnMouse(position, button, pressed);

			// Presses in the first second the screen has been rendering are ignored, so totalTime
			// must exceed 1.0 before any click can leave.
			if (pressed && totalTime > 1.0f)
			{
				Switch();
			}
		}

		/// <summary>
		/// Called upon close.
		/// </summary>
		public void OnClose()
		{
			Graphics.Unload("data/gfxAdScreen.pr");
			Purple.Graphics.Gui.GuiManager.Instance.Clear();
		}

		#endregion
	}
}
