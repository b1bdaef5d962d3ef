/*
 * Builds the main menu: it loads the menu graphics and wires each button to a handler that
 * switches to another game state or exits. It also animates a punch image sliding in with a
 * wobble. OnInit fades the menu music in, fading out any other current music, and removes the
 * foolscap, which OnClose adds back. The action chain waits 1 s and then runs the 3 s punch
 * animation through punchAction_OnSimpleUpdate each time OnRender updates the action manager.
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
	using Purple.Sound;
	using Purple.Actions;
	using Action = Purple.Actions.Action;

	public class MenuState : IGameState
	{
		private Game game;

		public MenuState(Game game) 
		{
			this.game = game;
		}

		private Device Device { get { return Device.Instance; } }
		private ActionManager actionManager = new ActionManager();

		#region IGameState Members

		IImage punch;

		public void OnInit() 
		{
			game.MouseCursor.Visible = true;
			
			GuiManager guiManager = GuiManager.Instance;

			Graphics.Load("data/gfxMenuScreen.pr");

			guiManager.Add(Graphics.GetImage("Background"));

			// The help button is optional in the loaded data and is only wired and shown if
			// present; the other buttons are expected to exist.
			if (Graphics.Contains("Help")) {
				IButton helpButton = Graphics.GetButton("Help");
				if (helpButton != null) {
					helpButton.Clicked += new GuiEventHandler(helpButton_Clicked);
					guiManager.Add(helpButton);
				}
			}

			{
				IButton singleButton = Graphics.GetButton("Single");
				singleButton.Clicked += new GuiEventHandler(singleButton_Clicked);
				guiManager.Add(singleButton);
			}

			{
				IButton championButton = Graphics.GetButton("Champion");
				championButton.Clicked += new GuiEventHandler(championButton_Clicked);
				guiManager.Add(championButton);
			}

			{
				IButton multiButton = Graphics.GetButton("Multi");
				multiButton.Clicked += new GuiEventHandler(multiButton_Clicked);
				guiManager.Add(multiButton);
			}

			{
				IButton practiceButton = Graphics.GetButton("Practice");
				practiceButton.Clicked += new GuiEventHandler(practiceButton_Clicked);
				guiManager.Add(practiceButton);
			}

			{
				IButton optionsButton = Graphics.GetButton("Options");
				optionsButton.Clicked += new GuiEventHandler(optionsButton_Clicked);
				guiManager.Add(optionsButton);
			}

			{
				IButton exitButton = Graphics.GetButton("Exit");
				exitButton.Clicked += new GuiEventHandler(exitButton_Clicked);
				guiManager.Add(exitButton);
			}

			// Starts invisible; it only appears once the punch action raises its alpha after the 1
			// s wait.
			punch = Graphics.GetImage("Punch");
			punch.Alpha = 0.0f;
			guiManager.Add(punch);

			ActionChain actionChain = new ActionChain("actionChain");
			Action punchAction = new Action("PunchAction", 3.0f);
			punchAction.OnSimpleUpdate += new SimpleActionUpdateHandler(punchAction_OnSimpleUpdate);

			actionChain.Add(new Action("wait", 1.0f));
			actionChain.Add(punchAction);

			actionManager.Add(actionChain);

			// Other music is faded out; if the menu music is already current, it is not faded out
			// before FadeIn.
			if ((GameData.CurrentMusic != null) && (GameData.CurrentMusic != Sounds.Get("MenuMusic"))) {
				Sounds.FadeOut(GameData.CurrentMusic);
			}
			Sounds.FadeIn("MenuMusic");

			game.RemoveFoolscap();
		}

		public void OnRender(float deltaTime) 
		{
			actionManager.Update(deltaTime);

			GuiManager.Instance.OnRender(deltaTime);
		}

		public void OnKey(Key key, bool pressed) 
		{
		}

		public void OnChar(Char keyChar) 
		{
		}

		public void OnMouse(Vector3 position, MouseButton button, bool pressed) 
		{
			GuiManager.Instance.OnMouse(position, button, pressed);
		}

		public void OnClose() 
		{
			actionManager.Finish();

			Graphics.Unload("data/gfxMenuScreen.pr");

			GuiManager.Instance.Clear();

			game.AddFoolscap();
		}

		#endregion

		private void singleButton_Clicked(IGuiElement element) 
		{
			IGameState state = new SelectionState(game, GameMode.Single);
			game.SwitchState(state);
		}

		private void championButton_Clicked(IGuiElement source)
		{
			IGameState state = new SelectionState(game, GameMode.Challenge);
			game.SwitchState(state);
		}
		
		/// <summary>
		/// The Multi button leads to the credits state, not a selection state.
		/// </summary>
		private void multiButton_Clicked(IGuiElement element) 
		{
			IGameState state = new CreditsState(game);
			game.SwitchState(state);
		}

		private void practiceButton_Clicked(IGuiElement element) 
		{
			IGameState state = new SelectionState(game, GameMode.Groove);
			game.SwitchState(state);
		}

		private void optionsButton_Clicked(IGuiElement element) 
		{
			IGameState state = new OptionState(game);
			game.SwitchState(state);
		}

		private void exitButton_Clicked(IGuiElement element) 
		{
			game.Exit();
		}

		/// <summary>
		/// Scale grows linearly to 1 by t = 0.2, moving x from -0.3 to 0.8. After that, rot adds a
		/// squash-and-stretch wobble that starts at 0 (sin 0) and decays with (1 - t) to 0 at t =
		/// 1. Width and height take rot with opposite signs: at t = 0.5, rot ≈ 0.2 * 0.5 * sin(15)
		/// ≈ 0.065, giving scale 1.065 by 0.935. Alpha reaches 1 at t = 0.25.
		/// </summary>
		private void punchAction_OnSimpleUpdate(float t) 
		{
			float scale = Basic.Clamp(t * 5.0f, 0.0f, 1.0f);

			float rot = 0.0f;
			if (scale >= 1.0f) {
				rot = ((float)Math.Sin((t - 0.2f) * 50.0f) * 0.2f * (1.0f - t));
			}

			punch.Position = new Vector2(scale * 1.1f - 0.3f, 0.5f);
			punch.Scale = new Vector2((1.0f + rot) * scale, (1.0f - rot) * scale);
			punch.Alpha = Basic.Clamp(t * 4.0f, 0.0f, 1.0f);
		}

		private void helpButton_Clicked(IGuiElement source) 
		{
			IGameState state = new HelpState(game);
			game.SwitchState(state);
		}
	}
}
