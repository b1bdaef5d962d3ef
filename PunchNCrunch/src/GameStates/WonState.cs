/*
 * Shows the winning boxer's victory image and music, then moves to the hiscore screen after 30
 * seconds, or on a mouse press once 3 seconds have passed. The image path is built from the
 * boxer's folder and the current language, with the texture file system temporarily rooted at an
 * empty folder and resizing off. The switched flag makes the state change happen once, even though
 * OnRender and OnMouse keep calling Switch.
 */
using Purple.IO;
using Purple.Actions;
using Purple.Graphics.Gui;
using Purple.Graphics.Particles;
using Purple.Math;
using System.Windows.Forms;
using Purple.Input;
using Purple.Graphics.Core;
using Purple.Graphics;
using Purple.Graphics.TwoD;
using Purple.Graphics.States;

namespace PunchNCrunch.GameStates
{
	public class WonState : IGameState
	{
		Game game;
		Boxer boxer;
		GameMode gameMode;
		int score;

		private Device Device
		{
			get { return Device.Instance; }
		}
		ActionManager actionManager = new ActionManager();

		float totalTime = 0;
		public WonState(Game game, Boxer boxer, int score, GameMode gameMode)
		{
			this.game = game;
			this.boxer = boxer;
			this.score = score;
			this.gameMode = gameMode;
		}

		public void OnInit()
		{
			GuiManager manager = GuiManager.Instance;

			IFileSystem fs = TextureManager.Instance.FileSystem;
			TextureManager.Instance.FileSystem = new Folder("");
			TextureManager.Instance.AutoResize = false;
			manager.Add(new Image(boxer.Path + GameData.Language + "/won.jpg"));
			TextureManager.Instance.AutoResize = true;
			TextureManager.Instance.FileSystem = fs;
			Sounds.FadeOut(GameData.CurrentMusic);
			Sounds.FadeIn("WonMusic");
		}

		public void OnRender(float deltaTime)
		{
			actionManager.Update(deltaTime);
			GuiManager.Instance.OnRender(deltaTime);

			totalTime += deltaTime;

			if (totalTime > 30.0f)
			{
				Switch();
			}
		}

		bool switched = false;

		private void Switch()
		{
			if (!switched)
			{
				// The winner is handed on as the current enemy before the hiscore screen starts.
				game.CurrentEnemy = boxer;
				game.SwitchState(new HiscoreState(game, score, gameMode));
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

			if (pressed && totalTime > 3.0f)
			{
				Switch();
			}
		}

		public void OnClose()
		{
			actionManager.Finish();

			GuiManager.Instance.Clear();
		}
	}
}
