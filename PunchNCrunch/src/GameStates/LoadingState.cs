/*
 * Shows a loading screen with a progress bar and spreads a fixed number of load steps over frames.
 * It raises LoadStep once per frame with the step index, and Finished once all steps are done.
 * OnRender runs the step and updates the bar before drawing.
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

	public class LoadingState : IGameState
	{
		private Game game;
		public event VoidEventHandler Finished;
		public event IntEventHandler LoadStep;
		private IGuiProgressBar progress;

		public LoadingState(Game game, int totalSteps) 
		{
			this.game = game;
			this.totalSteps = totalSteps;
			// Starting at -2 leaves two frames that draw an empty bar before step 0 runs,
			// overriding the field's 0 initializer.
			this.currentStep = -2;
		}

		private Device Device { get { return Device.Instance; } }
		private ActionManager actionManager = new ActionManager();

		#region IGameState Members

		public void OnInit() 
		{
			Variables variables = Graphics.Load("data/gfxLoadingScreen.pr");
			progress = (IGuiProgressBar)Graphics.Get("BackgroundProgress");
			progress.Current = 0.0f;

			GuiManager guiManager = GuiManager.Instance;
			foreach (System.Collections.DictionaryEntry entry in variables) {
				guiManager.Add(entry.Value as IGuiElement);
			}
		}

		private int totalSteps = 0;
		private int currentStep = 0;

		public void OnRender(float deltaTime) 
		{
			actionManager.Update(deltaTime);
			if (currentStep < 0) {
				progress.Current = 0.0f;
				currentStep += 1;
			}
			else if (currentStep == totalSteps) {
				if (Finished != null) {
					Finished();
				}
			}
			else {
				if (LoadStep != null) {
					LoadStep(currentStep);
				}
				currentStep += 1;
				progress.Current = ((float)currentStep / (float)totalSteps);
			}

			Device.Clear(ClearFlags.Target);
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

			Graphics.Unload("data/gfxLoadingScreen.pr");

			GuiManager.Instance.Clear();
		}

		#endregion
	}
}
