/*
 * Shows a boxer-specific introduction image, then starts a fight against that boxer. OnInit adds
 * the image to the shared GUI manager, and OnRender adds up frame time and switches after one
 * second. A mouse press after half a second switches early, and OnClose clears the GUI.
 */
using Purple;
using Purple.Actions;
using Purple.Graphics;
using Purple.Graphics.Gui;
using Purple.Graphics.Core;
using Purple.Graphics.States;
using Purple.Graphics.Particles;
using Purple.Graphics.Effect;
using System.Drawing;
using Purple.Math;
using Purple.Tools;
using Purple.Input;
using Purple.IO;

namespace PunchNCrunch.GameStates
{
    public class IntroductionScreen : IGameState
    {
        #region vars
        private Game game;
		private Boxer boxer;
		private GameMode gameMode;

        Device Device { get { return Device.Instance; } }

        private ActionManager actionManager = new ActionManager();
		/// <summary>
		/// Seconds added up from deltaTime since rendering began; OnMouse also reads it.
		/// </summary>
		float totalTime = 0f;

        /// <summary>
        /// Makes Switch run its body only once, although OnRender keeps calling it every frame
        /// after one second.
        /// </summary>
        private bool switched = false;
			
        #endregion

        public IntroductionScreen(Game game, Boxer boxer, GameMode gameMode)
        {
            this.game = game;
			this.boxer = boxer;
			this.gameMode = gameMode;
        }

        #region IGameState Members

        public void OnInit()
        {
            GuiManager manager = GuiManager.Instance;
			IFileSystem fileSystem = Purple.Graphics.TextureManager.Instance.FileSystem;
			// For this one load, the file system is swapped for a plain Folder and auto-resize is
			// turned off. Both settings are restored after the image is added.
			Purple.Graphics.TextureManager.Instance.FileSystem = new Folder("");
			Purple.Graphics.TextureManager.Instance.AutoResize = false;
			manager.Add(new Purple.Graphics.Gui.Image(boxer.Path + GameData.Language + "/Introduction.jpg"));
			Purple.Graphics.TextureManager.Instance.AutoResize = true;
			Purple.Graphics.TextureManager.Instance.FileSystem = fileSystem;
        }

		public void OnRender(float deltaTime)
		{
			actionManager.Update(deltaTime);

			GuiManager.Instance.OnRender(deltaTime);

			totalTime += deltaTime;
			if(totalTime > 1f)
			{
				Switch();
			}
		}
		
		private void Switch()
		{
            if (!switched)
            {
				game.CurrentEnemy = boxer;
                game.SwitchState(new FightState(game, gameMode));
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
			// Presses in the first half second are ignored; later presses end the intro early.
			if(pressed && totalTime > 0.5f)
			{
				Switch();
			}
        }

        public void OnClose()
        {
            actionManager.Finish();
            GuiManager.Instance.Clear();
        }

        #endregion
    }
}
