/*
 * Runs the boxer selection screen. OnInit loads the screen graphics and each boxer's portrait,
 * stats and newspaper, and builds a scroll list of faces padded with two empty slots on each side.
 * Changing the selection cross-fades the matching big portrait, shows its stats and spins in its
 * newspaper. In single mode it also rebuilds the opponent list from the remaining unlocked boxers.
 * Selecting a boxer runs a short action chain that loads its fight, fades the portrait into the 3D
 * model and, after a wait, switches to the next game state; mouse strokes are also read as letter
 * gestures for a hidden sequence.
 */
using System;
using System.Collections;
using Purple;
using Purple.IO;
using Purple.Math;
using Purple.Input;
using Purple.Actions;
using Purple.Graphics;
using Purple.Graphics.TwoD;
using Purple.Graphics.Effect;
using Purple.Graphics.Core;
using Purple.Graphics.Gui;
using Purple.Graphics.States;
using Purple.Graphics.Particles;
using System.Windows.Forms;
using Purple.AI;
using Purple.Serialization;
using Action = Purple.Actions.Action;

namespace PunchNCrunch.GameStates
{
	public class SelectionState : IGameState
	{
		Game game;
		private Device Device
		{
			get { return Device.Instance; }
		}
		ActionManager actionManager = new ActionManager();
		/// <summary>
		/// Indexed by boxer folder position, not by selection index; subtract selection.Min to
		/// convert.
		/// </summary>
		IImage[] boxerImages;
		/// <summary>
		/// Two empty slots come before and after the boxers, so boxer i sits at i + 2; e.g. with 5
		/// boxers, slots 2..6 hold faces and slots 0, 1, 7 and 8 are empty.
		/// </summary>
		ITexture2d[] faces;
		ITexture2d[] facesSelected;
		IImage[] stats;
		IImage[] newsPapers;
		/// <summary>
		/// The latest portrait fade-in; kept so the next selection change can fade that same
		/// portrait out.
		/// </summary>
		Action fadeIn;
		Action newsPaperIn;
		ActionChain start;

		GuiManager front = new GuiManager();
		GuiManager back = new GuiManager();
		Boxer boxer;

		GuiScrollList selection;

		IButton backButton;
		IButton left, right;
		IButton select;

		Camera camera;
		ICameraController controller;

		/// <summary>
		/// Number of locked boxers, counted in OnInit and used to size the opponent list.
		/// </summary>
		int lockedCount = 0;

		GameMode gameMode;

		GuiScrollList scrollList;
		GuiGroup opponent;

		int opponentIndex = 0;
		/// <summary>
		/// Maps each opponent scroll-list position to a boxer index; e.g. with 4 unlocked boxers
		/// and boxer 1 selected it is {0, 2, 3}.
		/// </summary>
		int[] opponentIndices;
		GestureBuilder gestureBuilder = new GestureBuilder(500);
		Gesture gesture = new Gesture(16);

		Gestures letters = new Gestures();

		/// <summary>
		/// Position of the next expected letter in cheat; it returns to 0 on any wrong letter.
		/// </summary>
		int cheatIndex = 0;
		string cheat = "foolscap";

		public SelectionState(Game game, GameMode gameMode)
		{
			this.game = game;
			this.gameMode = gameMode;
		}

		/// <summary>
		/// Boxers beyond the end of GameData.Locked count as unlocked.
		/// </summary>
		bool IsLocked(int index)
		{
			return index < GameData.Locked.Length && GameData.Locked[index];
		}

		protected void LoadGestures(string path)
		{
			Gesture[] data = (Gesture[])XmlSerializeCodec.Load(path);
			letters.AddRange(data);
		}

		public void OnInit()
		{
			LoadGestures("data/letters.gestures");

			Graphics.Load("data/gfxSelectionScreen.pr");

			camera = new Camera();
			controller = new MayaCameraController(camera);

			CullModeState.Apply(CullMode.None);
			ZBufferState.Apply(false, Compare.Always, false);

			CullModeState.Apply(CullMode.CounterClockwise);
			TextureFilterState.Apply(0, TextureFilter.Linear, TextureFilter.Linear, TextureFilter.Linear);

			ZBufferState.Apply(true, Compare.Always, true);

			backButton = Graphics.GetButton("BackButton");
			backButton.Clicked += backButton_Clicked;

			right = Graphics.GetButton("Right");
			left = Graphics.GetButton("Left");

			select = Graphics.GetButton("Select");
			select.Clicked += select_Clicked;

			string[] boxers = Boxer.GetBoxerFolders();
			boxerImages = new IImage[boxers.Length];
			stats = new IImage[boxers.Length];
			newsPapers = new IImage[boxers.Length];
			faces = new ITexture2d[boxers.Length + 4];
			facesSelected = new ITexture2d[boxers.Length + 4];
			faces[0] = Graphics.GetTexture("Empty");
			facesSelected[0] = Graphics.GetTexture("Empty");
			faces[1] = Graphics.GetTexture("Empty");
			facesSelected[1] = Graphics.GetTexture("Empty");

			TextureManager mgr = TextureManager.Instance;
			// Per-boxer textures load from the boxer's own folder without resizing; the previous
			// file system and AutoResize are restored after the loop.
			mgr.AutoResize = false;

			IFileSystem fs = mgr.FileSystem;
			for (int i = 0; i < boxers.Length; i++)
			{
				Log.Warning(boxers[i]);
				mgr.FileSystem = new Folder(boxers[i] + "/");
				// Locked boxers get shared placeholder graphics instead of their own files.
				if (IsLocked(i))
				{
					faces[2 + i] = Graphics.GetTexture("Hidden");
					facesSelected[2 + i] = Graphics.GetTexture("Hidden");

					newsPapers[i] = new Image(Graphics.GetTexture("Newspaper"));
					boxerImages[i] = new Image(Graphics.GetTexture("SelectionBig"));
					stats[i] = new Image(Graphics.GetTexture("Stats"));
					lockedCount++;
				}
				else
				{
					faces[2 + i] = mgr.Load("selection_u.png");
					facesSelected[2 + i] = mgr.Load("selection_o.png");

					newsPapers[i] = new Image(mgr.Load(GameData.Language + "/newspaper.png"));
					boxerImages[i] = new Image(mgr.Load("Selection_Big.png"));
					stats[i] = new Image(mgr.Load("Stats.png"));
				}

				// Everything starts invisible; selection_SelectedIndexChanged fades the chosen
				// boxer's images in.
				newsPapers[i].Alpha = 0;
				newsPapers[i].Anchor = Anchor.Centered;
				newsPapers[i].Position = new Vector2(0.83f, 0.3f);

				boxerImages[i].Anchor = Anchor.Centered;
				boxerImages[i].Position = new Vector2(0.5f, 0.38f);
				boxerImages[i].Alpha = 0;

				stats[i].Position = new Vector2(0.01f, 0.26f);
				stats[i].Alpha = 0;
			}
			mgr.FileSystem = fs;
			mgr.AutoResize = true;

			faces[boxers.Length + 2] = Graphics.GetTexture("Empty");
			facesSelected[boxers.Length + 2] = Graphics.GetTexture("Empty");
			faces[boxers.Length + 3] = Graphics.GetTexture("Empty");
			facesSelected[boxers.Length + 3] = Graphics.GetTexture("Empty");

			// Setup opponent rollup
			opponent = new GuiGroup(Vector2.One);
			scrollList = Graphics.GetScrollList("ScrollList");
			opponent.Add(Graphics.GetImage("OpponentSelector"));
			opponent.Add(scrollList);
			opponent.Add(Graphics.GetButton("LeftOpponent"));
			opponent.Add(Graphics.GetButton("RightOpponent"));
			// The opponent picker is shown and usable only in single mode; scrollList.Enabled
			// later decides whether it is rebuilt.
			opponent.Visible = (gameMode == GameMode.Single);
			opponent.Enabled = (gameMode == GameMode.Single);

			selection = (GuiScrollList)Graphics.Get("Selection");
			selection.Init(Image.From(faces));
			selection.Left = left;
			selection.Right = right;
			selection.SetSize(new Vector2(1, selection.Size.Y));
			selection.SelectedIndexChanged += selection_SelectedIndexChanged;
			// Limits scrolling to the real boxers, skipping the padding slots.
			selection.Min = 2;
			selection.Max = selection.Min + boxers.Length - 1;

			// Starting opponent position, drawn within the size of the opponent list, which holds
			// all boxers minus the selected one and the locked ones.
			opponentIndex = GameData.Random.Next(boxers.Length - 1 - lockedCount);
			SelectRandom();

			back.Add(Graphics.GetImage("Stadion"));

			for (int i = 0; i < boxerImages.Length; i++)
			{
				if (boxerImages[i] != null)
					front.Add(boxerImages[i]);
			}
			front.Add(Graphics.GetImage("Background"));
			front.Add(selection);
			front.Add(backButton);
			front.Add(right);
			front.Add(left);
			front.Add(select);
			front.Add(Graphics.GetImage("Magnifier"));
			front.Add(stats);
			front.Add(newsPapers);
			front.Add(opponent);

			Device.Instance.Transformations.View = Matrix4.Identity;
		}

		private void SelectRandom()
		{
			// Max is inclusive, so the upper bound passed to Next is Max + 1.
			int index = GameData.Random.Next(selection.Min, selection.Max + 1);
			// Rerolls until the chosen boxer is unlocked.
			while (IsLocked(index - selection.Min))
				index = GameData.Random.Next(selection.Min, selection.Max + 1);

			selection.SetIndex(index, true);
		}

		public void OnRender(float deltaTime)
		{
			// Records the cursor path while the left button is held; OnMouse resets and evaluates
			// it.
			if (InputEngine.Instance.Mouse.IsDown(MouseButton.Left))
			{
				Vector2 point = new Vector2(InputEngine.Instance.Mouse.Position.X,
					InputEngine.Instance.Mouse.Position.Y);
				gestureBuilder.AddPoint(point, deltaTime);
			}

			// Debug-only free camera while LeftControl is held.
			if (InputEngine.Instance.Keyboard.IsDown(Key.LeftControl) && GameData.EnableDebug)
			{
				camera.View = controller.Update(deltaTime);
			}

			camera.Apply();

			// Once a boxer is chosen its model is drawn, so depth is cleared each frame before
			// drawing.
			if (boxer != null)
			{
				Device.Clear(ClearFlags.ZBuffer);
			}

			// Draw order is the background GUI, then the 3D boxer with depth testing, then the
			// foreground GUI on top.
			back.OnRender(deltaTime);

			ZBufferState.Apply(true, Compare.LessEqual, true);
			CullModeState.Apply(CullMode.CounterClockwise);
			TextureAddressState.Apply(0, TextureAddress.Clamp);
			if (boxer != null && boxer.Model != null)
			{
				boxer.OnRender(deltaTime);
				// With skinning enabled, the model is updated after the boxer's own render step
				// and before it is drawn.
				if (GameData.UseSkinning)
					boxer.Model.Update();

				Effect.Render(boxer.Model.Effect, boxer.Model);
			}

			front.OnRender(deltaTime);
			actionManager.Update(deltaTime);
		}

		public void OnKey(Key key, bool pressed)
		{
		}

		public void OnChar(char keyChar)
		{
		}

		public void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
			front.OnMouse(position, button, pressed);

			// A new press starts a fresh stroke.
			if (button == MouseButton.Left)
			{
				if (pressed)
					gestureBuilder.Reset();
			}

			if (button == MouseButton.Left && !pressed)
			{
				// Very short strokes such as clicks are ignored and do not change cheat progress.
				if (gestureBuilder.PathLength < 0.02f)
					return;

				gestureBuilder.Fill(gesture);

				Gesture match = letters.Match(gesture);

				// The recognised letter must equal the next character of cheat; e.g. after two
				// correct letters cheatIndex is 2 and the third character is expected.
				if (match.Name.ToLower() == cheat[cheatIndex].ToString())
				{
					cheatIndex++;
					Sounds.Get("Heartbeat").Play();
				}
				else
				{
					cheatIndex = 0;
				}

				// With all letters entered in order, progress resets and the StickMan boxer is
				// selected, except in Groove mode.
				if (cheatIndex == cheat.Length)
				{
					cheatIndex = 0;
					Log.Spam("Cheat activated!");

					if (gameMode != GameMode.Groove && game.StickMan != null)
						SelectBoxer(game.StickMan);
				}
			}
		}

		public void OnClose()
		{
			// Pending actions are finished before the GUI is cleared and the screen graphics are
			// unloaded.
			actionManager.Finish();
			front.Clear();
			back.Clear();

			Graphics.Unload("data/gfxSelectionScreen.pr");
		}

		/// <summary>
		/// Called when the switchFight action ends. It resets the scores, schedules the fade to 3D
		/// and a 3 s wait before leaving the screen, and fixes the player, the enemy and the
		/// remaining enemy list for the run.
		/// </summary>
		private void SwitchFight(IImage big)
		{
			game.Score = 0;
			Sounds.Get("SwitchFight").Play();

			start = new ActionChain("startGame");
			// Over 1 s this fades the portrait out while the model's shader alpha fades in; when
			// it finishes, the boxer's animation starts.
			Action action = new Action("fadeTo3d", 1, big);
			action.OnUpdate += action_OnUpdate;
			action.Finished += action_Finished;

			start.Add(action);

			Action wait = new Action("wait", 3, null);
			wait.Finished += wait_Finished;
			start.Add(wait);
			actionManager.Add(start);

			game.CurrentPlayer = boxer;
			game.CurrentPlayer.Score = 0;

			// Holds everyone except the player; outside single mode the first of these becomes the
			// enemy.
			ArrayList list = new ArrayList(game.Boxers);
			list.Remove(game.CurrentPlayer);

			if (gameMode == GameMode.Single)
			{
				// Translates the opponent list position into a boxer index through
				// opponentIndices.
				int i = opponentIndices[scrollList.Index];
				game.CurrentEnemy = game.Boxers[i];
			}
			else
			{
				game.CurrentEnemy = (Boxer)list[0];
			}

			GameData.Round = 0;
			// The enemy list for later rounds leaves out the current enemy and the player;
			// StickMan is added unless it is the player.
			GameData.FillEnemies(game.Boxers);

			if (game.StickMan != null && game.CurrentPlayer != game.StickMan)
				GameData.Enemies.Add(game.StickMan);

			GameData.Enemies.Remove(game.CurrentEnemy);
			GameData.Enemies.Remove(game.CurrentPlayer);
		}

		/// <summary>
		/// Cross-fade: at t = 0.25 the portrait alpha is 0.75 and vAlpha is 0.25.
		/// </summary>
		void action_OnUpdate(IAction action, float t)
		{
			((IGuiAlpha)(action.Object as IImage)).Alpha = 1 - t;
			ShaderConstants.Instance["vAlpha"].Set(new Vector4(1, 1, 1, t));
		}

		void action_Finished(IAction action)
		{
			boxer.AnimationPlayer.Play();
		}

		/// <summary>
		/// Runs after the 3 s wait; Groove mode goes to GrooveState, and other modes go to the
		/// introduction of the chosen enemy.
		/// </summary>
		void wait_Finished(IAction action)
		{
			if (gameMode == GameMode.Groove)
			{
				game.SwitchState(new GrooveState(game));
			}
			else
			{
				game.SwitchState(new IntroductionScreen(game, game.CurrentEnemy, gameMode));
			}
		}

		/// <summary>
		/// Drives all per-selection visuals; index is a scroll-list slot, so index - selection.Min
		/// is the boxer index.
		/// </summary>
		private void selection_SelectedIndexChanged(int index)
		{
			bool locked = IsLocked(index - selection.Min);
			select.Enabled = !locked;

			// Resets every face to its normal texture, then highlights only the selected slot.
			for (int i = 0; i < selection.Images.Length; i++)
			{
				selection.Images[i].Quad.Texture = faces[i];
			}

			selection.Images[index].Quad.Texture = facesSelected[index];

			// Fades out whichever portrait was faded in last.
			if (fadeIn != null)
			{
				Action fadeOut = new Action("fadeOutBoxerImage", 1, fadeIn.Object);
				fadeOut.OnUpdate += fadeOut_OnUpdate;
				actionManager.Add(fadeOut);
			}

			fadeIn = new Action("fadeInBoxerImage", 1, boxerImages[index - selection.Min]);
			fadeIn.OnUpdate += fadeIn_OnUpdate;
			actionManager.Add(fadeIn);

			// Stats switch instantly, without a fade.
			for (int i = 0; i < stats.Length; i++)
				stats[i].Alpha = 0.0f;

			stats[index - selection.Min].Alpha = 1.0f;

			// Ends the previous newspaper animation before all newspapers are hidden and the new
			// one spins in.
			if (newsPaperIn != null)
				newsPaperIn.Finish();

			for (int i = 0; i < newsPapers.Length; i++)
			{
				newsPapers[i].Alpha = 0.0f;
			}

			newsPaperIn = new Action("fadeInNewsPaper", 0.7f, newsPapers[index - selection.Min]);
			newsPaperIn.OnUpdate += newsPaperIn_OnUpdate;
			actionManager.Add(newsPaperIn);
			// Rebuilds the opponent list only for an unlocked pick, and only when the picker is
			// enabled (single mode).
			if (scrollList.Enabled && !locked)
			{
				string[] boxers = Boxer.GetBoxerFolders();
				// This local shadows the field of the same name and holds one thumbnail per
				// possible opponent: every boxer except the selected one and the locked ones.
				IImage[] boxerImages = new IImage[boxers.Length - 1 - lockedCount];
				opponentIndices = new int[boxerImages.Length];

				TextureManager mgr = TextureManager.Instance;
				mgr.AutoResize = false;
				int count = 0;

				IFileSystem fs = mgr.FileSystem;
				for (int i = 0; i < boxers.Length; i++)
				{
					mgr.FileSystem = new Folder(boxers[i] + "/");
					// Skips the selected boxer and the locked boxers; count tracks the next free
					// slot.
					if (index - selection.Min != i && !IsLocked(i))
					{
						boxerImages[count] = new Image("selection_u.png");
						opponentIndices[count] = i;
						count++;
					}
				}
				mgr.FileSystem = fs;
				mgr.AutoResize = true;

				// Keeps the current opponent position across rebuilds; on the first build the
				// random opponentIndex from OnInit is used.
				if (scrollList.Images.Length != 0)
					opponentIndex = scrollList.Index;
				scrollList.Init(boxerImages);
				scrollList.SetIndex(opponentIndex, false);
				scrollList.SetSize(boxerImages[0].Size);
				scrollList.Scale = new Vector2(0.4f, 0.4f);
			}

			// A locked pick plays a warning sound; otherwise the boxer announces its name.
			if (locked)
				Sounds.Get("Locked").Play();
			else
				game.Boxers[index - selection.Min].PlayName();
		}

		void fadeIn_OnUpdate(IAction action, float t)
		{
			IImage image = (IImage)action.Object;
			image.Alpha = t;
		}

		void fadeOut_OnUpdate(IAction action, float t)
		{
			IImage image = (IImage)action.Object;
			image.Alpha = 1 - t;
		}

		private void backButton_Clicked(IGuiElement element)
		{
			game.SwitchState(new MenuState(game));
		}

		private void select_Clicked(IGuiElement element)
		{
			// Converts the scroll slot back to a boxer index.
			SelectBoxer(game.Boxers[selection.Index - selection.Min]);
		}

		private void SelectBoxer(Boxer boxer)
		{
			// Only one boxer can be chosen, and not while the selection list is still scrolling.
			if (this.boxer != null || selection.IsMoving)
				return;

			this.boxer = boxer;

			if (newsPaperIn != null && !newsPaperIn.IsFinished)
				newsPaperIn.Finish();

			// Two short steps: after 0.02 s the boxer's fight data loads, and after another 0.02 s
			// SwitchFight starts with the chosen portrait.
			ActionChain chain = new ActionChain("switchChain");
			Action loadFight = new Action("loadFight", 0.02f);
			loadFight.SimpleFinished += boxer.LoadFight;

			chain.Add(loadFight);

			Action switchFight = new Action("switchFight", 0.02f, boxerImages[selection.Index - selection.Min]);
			switchFight.Finished += finished_switchFight;

			chain.Add(switchFight);
			actionManager.Add(chain);

			// Locks the navigation so the selection cannot change during the transition.
			select.Enabled = false;
			backButton.Enabled = false;
			left.Enabled = false;
			right.Enabled = false;
		}

		void finished_switchFight(IAction action)
		{
			SwitchFight(action.Object as IImage);
		}

		/// <summary>
		/// Newspaper spin-in: at t = 0 it is invisible, scaled 5x and rotated -0.3 rad; at t = 1 it
		/// is opaque at scale 1, after four full turns ending at the same -0.3 rad tilt.
		/// </summary>
		void newsPaperIn_OnUpdate(IAction action, float t)
		{
			float tt = 1 - t;
			IImage image = (IImage)action.Object;
			image.Alpha = t;
			image.Rotation = ((t * Basic.PI) * 8) - 0.3f;
			image.Scale = new Vector2(1 + 4 * tt, 1 + 4 * tt);
		}
	}
}
