/*
 * Shows the static help screen. OnInit loads its graphics file, hands every loaded entry to the
 * GUI manager, and hooks the Exit button to switch back to the menu. Each frame clears the render
 * target and draws the GUI; only mouse input reaches it, keys are ignored, and OnClose unloads the
 * graphics and empties the GUI.
 */
using System.Collections;

using Purple.Graphics;
using Purple.Graphics.Gui;
using Purple.Input;
using Purple.Math;
using Purple.Scripting;
using Purple.Sound;

namespace PunchNCrunch.GameStates
{
	public class HelpState : IGameState
	{
		Game game;

		public HelpState(Game game)
		{
			this.game = game;
		}

		public void OnInit()
		{
			Variables variables = Graphics.Load("data/gfxHelpScreen.pr");

			GuiManager manager = GuiManager.Instance;

			foreach (DictionaryEntry de in variables)
			{
				manager.Add(de.Value as IGuiElement);
			}

			Graphics.GetButton("Exit").Clicked +=new GuiEventHandler(MenuState_Clicked);
		}

		void MenuState_Clicked(IGuiElement source)
		{
			game.SwitchState(new MenuState(game));
		}

		public void OnRender(float deltaTime)
		{
			Device.Instance.Clear(ClearFlags.Target);

			GuiManager.Instance.OnRender(deltaTime);
		}

		public void OnKey(Key key, bool pressed)
		{
		}

		public void OnChar(char keyChar)
		{
		}

		public void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
			GuiManager.Instance.OnMouse(position, button, pressed);
		}

		public void OnClose()
		{
			Graphics.Unload("data/gfxHelpScreen.pr");
			GuiManager.Instance.Clear();
		}
	}
}
