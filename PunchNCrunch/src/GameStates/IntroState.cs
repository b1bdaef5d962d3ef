/*
 * Shows an intro screen that fades one image in, holds it and fades it out, then switches the game
 * to the menu state. OnInit loads the screen's GUI elements and builds a three-step action chain
 * (3 s fade-in, 3 s wait, 3 s fade-out) whose update handlers drive the image's alpha. OnRender
 * advances that chain each frame and counts elapsed time. The end of the chain, a 10 s timeout, or
 * a mouse press after the first second all lead to Switch.
 */
namespace PunchNCrunch.GameStates
{
	using System;
	using Purple;
	using Purple.Math;
	using Purple.Scripting;
	using Purple.Graphics;
	using Purple.Graphics.Gui;
	using Purple.Input;
	using Purple.Actions;
	using Action = Purple.Actions.Action;

	public class IntroState : IGameState
	{
		private Game game;

		public IntroState(Game game) 
		{
			this.game = game;
		}

		private Device Device { get { return Device.Instance; } }
		private ActionManager actionManager = new ActionManager();

		#region IGameState Members

		private float totalTime = 0;
		private bool switched = false;
		private ActionChain chain;

		public void OnInit() 
		{
			GuiManager guiManager = GuiManager.Instance;

			Variables variables = Graphics.Load("data/gfxIntroScreen.pr");
			foreach (System.Collections.DictionaryEntry entry in variables) {
				guiManager.Add(entry.Value as IGuiElement);
			}

			IImage image = Graphics.GetImage("Foolscap");
			// Starts fully transparent, so nothing shows before the fade-in's first update.
			image.Alpha = 0.0f;

			chain = new ActionChain("chain");
			
			Action fadeIn = new Action("fadeIn", 3.0f, Graphics.GetImage("Foolscap"));
			fadeIn.OnUpdate += new ActionUpdateHandler(fadeIn_OnUpdate);
			chain.Add(fadeIn);

			chain.Add(new Action("wait", 3.0f, null));

			Action fadeOut = new Action("fadeOut", 3.0f, Graphics.GetImage("Foolscap"));
			fadeOut.OnUpdate += new ActionUpdateHandler(fadeOut_OnUpdate);
			chain.Add(fadeOut);

			chain.Finished += new ActionHandler(chain_Finished);

			actionManager.Add(chain);
		}

		public void OnRender(float deltaTime) 
		{
			// Actions are updated before the GUI is drawn, so alpha changes show in the same
			// frame.
			actionManager.Update(deltaTime);
			Device.Clear(ClearFlags.Target);
			GuiManager.Instance.OnRender(deltaTime);
			totalTime += deltaTime;
			// This 10s timeout is only a fallback past the 9s chain, whose chain_Finished switches
			// to the menu once the fade-out is done.
			if (totalTime > 10.0f) {
				Switch();
			}
		}

		/// <summary>
		/// Both the timeout and the finished chain can call this, and OnRender keeps calling it
		/// every frame after 10s; the flag makes sure only one MenuState is created.
		/// </summary>
		private void Switch() 
		{
			if (!switched) {
				game.SwitchState(new MenuState(game));
				switched = true;
			}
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

			// Presses during the first second don't skip the intro; any press after that switches
			// at once.
			if (pressed && totalTime > 1.0f) {
				Switch();
			}
		}

		public void OnClose() 
		{
			Graphics.Unload("data/gfxIntroScreen.pr");

			GuiManager.Instance.Clear();
		}

		#endregion

		/// <summary>
		/// The action's object is the image passed in OnInit. Alpha is set to t here and to 1 - t
		/// in the fade-out, so the two fades mirror each other.
		/// </summary>
		private void fadeIn_OnUpdate(IAction action, float t) 
		{
			(action.Object as IImage).Alpha = t;
		}
		
		private void fadeOut_OnUpdate(IAction action, float t) 
		{
			(action.Object as IImage).Alpha = (1.0f - t);
		}

		private void chain_Finished(IAction action) 
		{
			Switch();
		}
	}
}
