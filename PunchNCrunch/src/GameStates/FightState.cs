/*
 * Runs one boxing round between the current player and enemy as a game state. OnInit loads
 * graphics, builds the scene, GUI and score box, and wires scene and GUI events to the handlers
 * here; Restart then queues an intro that moves the shared state field from Start to Fight.
 * OnRender advances the round clock, starts a knockdown when a boxer's health reaches zero, spawns
 * extras and picks a winner when time runs out. Knockdowns move the state to Recover, where
 * countdowns and the recover gesture element decide between standing up and a KO. Win moves the
 * state to End, the score box then counts up each bonus, and hiding it chooses the next game
 * state.
 */
using System;
using System.Collections;
using System.Drawing;

using Purple;
using Purple.Actions;
using Purple.AI;
using Purple.Graphics;
using Purple.Graphics.Core;
using Purple.Graphics.Gui;
using Purple.Graphics.TwoD;
using Purple.Input;
using Purple.Math;
using Purple.Serialization;
using Purple.Sound;

using Action = Purple.Actions.Action;
using Color = Purple.Graphics.Color;

namespace PunchNCrunch.GameStates
{
	public partial class FightState : IGameState
	{
		private Device Device { get { return Device.Instance; } }

		private Scene scene;
		private Extras extras = null;
		private GameGui gameGui;
		private GameMode gameMode;
		private Matrix4[] views;

		/// <summary>
		/// Selects which parts of OnRender and the input handlers run: Start until the console has
		/// faded in, Fight, Recover after a knockdown, and End once Win has run; Win checks for
		/// End, so a result is applied only once.
		/// </summary>
		private GameState state = GameState.Start;
		/// <summary>
		/// Holds the views loaded from the file plus every view captured with the M key; the whole
		/// list is written out again on each capture.
		/// </summary>
		private ArrayList matrices = new ArrayList();
		private GuiManager front = new GuiManager();
		/// <summary>
		/// The intro timeline; ShowScoreBox removes it from the action manager so it stops if it is
		/// still running.
		/// </summary>
		private ActionScheduler scheduler;

		/// <summary>
		/// Timed effect of the last exploded extra; it is finished early on a knockdown, on a win
		/// and when another extra replaces it.
		/// </summary>
		private Action specialAction;
		private Game game;

		private IImage imageWelcome;
		private IImage imageReady;
		private IImage imageGo;
		private IImage textSpecial;
		private GuiGroup scoreBox;
		/// <summary>
		/// Indexed [column, row]: column 0 shows the achieved value, column 1 the points per unit
		/// and column 2 the points earned, with one row per entry in boni.
		/// </summary>
		private GuiText[,] scores;
		private GuiText totalBonus;

		/// <summary>
		/// Last digit a countdown displayed; -1 makes the next update show and play the first
		/// digit.
		/// </summary>
		private int lastCountdownNumber;
		/// <summary>
		/// currentTime counts up only during Fight and is clamped to GameData.RoundTime; timeLeft
		/// is the remainder and also feeds the winner's time bonus.
		/// </summary>
		private float timeLeft;
		private float currentTime;
		private Countdown countdown;
		private Countdown countdownEnemy;

		/// <summary>
		/// Points per achieved unit for each score row, multiplied by 1 + SkillMode; indices match
		/// achieved and the rows of scores.
		/// </summary>
		private int[] boni = new int[] { 150, 50, 50, 50, 50, 500, 1000, 50, 200 };
		/// <summary>
		/// Starting values only; CalcAchieved overwrites every entry before the score chain counts
		/// them.
		/// </summary>
		private int[] achieved = new int[] { 10, 20, 30, 40, 50, 60, 70, 80, 90 };
		private ActionChain scoreChain;

		/// <summary>
		/// Seconds until the next extra bubble; it only counts down during Fight.
		/// </summary>
		private float nextExtra = 0;

		/// <summary>
		/// 0 when the player won, 1 when the enemy won, -1 while undecided.
		/// </summary>
		private int wonIndex = -1;
		
		public FightState(Game game, GameMode gameMode)
		{
			this.game = game;
			this.gameMode = gameMode;
			// Also published through GameData so other code sees the current mode.
			GameData.GameMode = gameMode;
		}
		
		public void OnInit()
		{
			// Everything fetched with GetImage and GetTexture depends on this package, which
			// OnClose unloads.
			Graphics.Load("data/gfxFight.pr");

            Device.StateManager.Changes = StateChanges.Instance;
			Device.Transformations.World = Matrix4.Identity;
			scene = new Scene(game.CurrentPlayer, game.CurrentEnemy);
			scene.MatrixCameraFinished += new VoidEventHandler(matrixCamera_Finished);
			scene.ExhaustedLight += new FloatEventHandler(scene_ExhaustedLight);
			scene.Defend += new VoidEventHandler(scene_Defend);
			scene.GestureFinished += new GestureHandler(scene_GestureFinished);

			extras = new Extras(game.CurrentPlayer);
			extras.OnExplode += new ExplodeHandler(extraExploded);
			game.Score = 0;
			
			gameGui = new GameGui(game, scene.Player, scene.Enemy);
			gameGui.Back.Clicked += new GuiEventHandler(ExitButton_Click);
			gameGui.RecoverElement.GestureSucceeded += new RecoverEvent(RecoverElement_GestureSucceeded);
			gameGui.RecoverElement.GestureFailed += new RecoverEvent(RecoverElement_GestureFailed);
			gameGui.RecoverElement.Finished += new VoidEventHandler(RecoverElement_Finished);

			imageWelcome = Graphics.GetImage("Welcome");
			imageReady = Graphics.GetImage("Ready");
			imageGo = Graphics.GetImage("Go");
			
			IImage imageScoreBox = Graphics.GetImage("ScoreBox");
			scoreBox = new GuiGroup(imageScoreBox.Size);
			scoreBox.Add(imageScoreBox);
			
			// Score rows sit 40 pixels apart from y = 220 and columns 118 pixels apart from x =
			// 505, so row 2, column 1 is placed at (623, 300); column 2 uses the larger font and
			// its own color.
			scores = new GuiText[3, 9];
			Font fontNormal = new Font("Arial", 16, FontStyle.Bold);
			Font fontBig = new Font("Arial", 21, FontStyle.Bold);
			
			Font[] fonts = new Font[3] { fontNormal, fontNormal, fontBig };
			int[] colors = new int[3] {
				Color.White,
				Color.White,
				Color.From(255,171,224,255)
			};
			int[] textX = new int[3] { 113, 113, 152 };
			for (int y = 0; y < scores.GetLength(1); y++)
			{
				for (int x = 0; x < scores.GetLength(0); x++)
				{
					scores[x, y] = new GuiText(textX[x], 30, fonts[x], colors[x]);
					scores[x, y].Position = QuadManager.Instance.PixelToUnit(505 + x * 118, 220 + y * 40);
					scores[x, y].TextAnchor = Anchor.Centered;
					scoreBox.Add(scores[x, y]);
				}
			}
			// The box starts invisible, and OnMouse routes input to the fight only while its alpha
			// is about zero.
			scoreBox.Alpha = 0;
			totalBonus = new GuiText(textX[2], 35, 
				new Font("Arial", 24, FontStyle.Bold), 
				Color.From(255,245,149,37));
			totalBonus.Position = QuadManager.Instance.PixelToUnit(741, 585);
			totalBonus.TextAnchor = Anchor.Centered;
			totalBonus.OutlineColor = Color.Black;
			scoreBox.Add(totalBonus);
			
			// Column 1 shows each fixed rate once; with SkillMode 1 the factor is 2, so row 5
			// shows 500 * 2 = 1000.
			for (int i = 0; i < boni.Length; i++)
			{
				int bonusFactor = 1+(int)GameData.SkillMode;
				scores[1,i].Text = (boni[i]*bonusFactor).ToString();
				scores[1,i].Update(Color.Empty);
			}

			this.textSpecial = Graphics.GetImage("Text_Special");

			front.Add(imageWelcome);
			front.Add(imageReady);
			front.Add(imageGo);
			if (extras != null)
			{
				front.Add(extras);
			}
			front.Add(gameGui);
			front.Add(textSpecial);
			front.Add(scoreBox);

			// The camera starts on the last stored view, and the intro later sweeps through all of
			// them.
			LoadViews("data/matrices.xml");
			Device.Transformations.View = views[views.Length - 1];
            			
			scene.Init();
			scene.SetRenderStates();
			// Restart needs the scene initialised and the message images and gameGui created, so
			// it comes after them.
			Restart();

			// Both countdowns share the digit display; they differ only in their finish handlers,
			// which decide a KO for the player or the enemy.
			this.countdown = new Countdown(15, scene.ActionManager,
				new SimpleActionUpdateHandler(countDown_OnSimpleUpdate),
				new SimpleActionHandler(countDown_SimpleFinished));
			this.countdownEnemy = new Countdown(10, scene.ActionManager,
				new SimpleActionUpdateHandler(countDown_OnSimpleUpdate),
				new SimpleActionHandler(countDownEnemy_SimpleFinished));
			
			scene.CameraBase = views[0];
		    Log.Spam("Difficulty:" + GameData.GetDifficultyFactor());
		}

		public void OnRender(float deltaTime)
		{
			bool idle = scene.Player.StateMachine.IsA("Idle");
			// OnRender1 may return a changed delta, which the rest of the frame uses; the player
			// acts during Fight, or during Recover once back in Idle.
			deltaTime = scene.OnRender1(deltaTime, state == GameState.Fight || (state == GameState.Recover && idle));
			// Without a player model the rest of the frame, the overlay included, is skipped.
			if (game.CurrentPlayer.Model == null) 
			{
				return;
			}

			if (state == GameState.Fight)
			{
				// Clamping keeps timeLeft from going negative: with RoundTime 180, currentTime
				// 179.99 and delta 0.05, currentTime becomes 180 and timeLeft 0.
				currentTime = Math.Min(GameData.RoundTime, currentTime + deltaTime); 
				timeLeft = GameData.RoundTime - currentTime;
				gameGui.GameTime = timeLeft;
				if (currentTime >= GameData.RoundTime - float.Epsilon)
				{
					if (countdownEnemy != null)
					{
						countdownEnemy.Finish();
					}
					gameGui.RecoverElement.Hide();
					
					if (state != GameState.End)
					{
						Sounds.Get("BoxBell").Play();
						// Knockdowns decide first, and the boxer knocked down less often wins. On
						// equal counts the health ratios decide, and a tie goes to the player:
						// enemy 40/100 = 0.4 against player 30/60 = 0.5 gives Win(0).
						if (scene.Enemy.KnockdownCount > scene.Player.KnockdownCount )
						{
							Win(0, false);
						}
						else if (scene.Enemy.KnockdownCount < scene.Player.KnockdownCount)
						{
							Win(1, false);
						}
						else if ((this.scene.Enemy.Health / this.scene.Enemy.MaxHealth) >
							     (this.scene.Player.Health / this.scene.Player.MaxHealth))
						{
							Win(1, false);
						}
						else if ((this.scene.Enemy.Health / this.scene.Enemy.MaxHealth) <=
							     (this.scene.Player.Health / this.scene.Player.MaxHealth))
						{
							Win(0, false);
						}
					}					
					// Returning skips the knockdown checks and the overlay for this frame; after
					// Win the state is End, so the clock stops.
					return;
				}

			}

			if (state != GameState.End)
			{
				// Index 1 means the player is down. Skipping this in Recover stops a knockdown
				// from being triggered again every frame while health is still zero.
				if (scene.Player.Health <= 0 && state != GameState.Recover)
				{
					this.KnockDown(1);
				}

				if (scene.Enemy.Health <= 0 && state != GameState.Recover)
				{
					this.KnockDown(0);							
				}
				
				// The interval is added to the timer instead of replacing it, so any overshoot
				// carries into the next wait, which is drawn uniformly between MinExtra and
				// MaxExtra.
				if (extras != null && GameData.ShowBubbles && state == GameState.Fight)
				{
					nextExtra -= deltaTime;
					if (nextExtra <= 0)
					{
						extras.AddExtra();
						nextExtra += GameData.MinExtra + (float)GameData.Random.NextDouble()*(GameData.MaxExtra - GameData.MinExtra);
					}
				}
			}
			gameGui.Score = scene.Player.Score;
            bool idleEnemy = scene.Enemy.StateMachine.IsA("Idle");
			// The enemy's activity uses its own Idle check, just as OnRender1 uses the player's.
			scene.OnRender2(deltaTime, state == GameState.Fight || (state == GameState.Recover && idleEnemy), game.Mouse);
            front.OnRender(deltaTime);
		}

		public void OnKey(Key key, bool pressed)
		{
			Log.Spam("Key: " + key.ToString());
			scene.OnKey(key, pressed);

			// Debug keys: M stores the current view, W skips to a win against the last enemy, K
			// spawns an extra, E toggles the AI, Z shows the score box and the number keys make
			// the enemy attack.
			if (key == Key.M)
			{
                if (pressed)
                {
                    matrices.Add(Device.Instance.Transformations.View);
                    XmlSerializeCodec.Save(matrices.ToArray(typeof(Matrix4)), "data/matricesNew.xml");
                }
			}

			if (key == Key.W)
			{
				if (pressed)
				{
					// Removes every enemy but the last; with an empty list the loop does nothing.
					int total = GameData.Enemies.Count;
					for (int i=0;i<total-1;i++)
					{
						GameData.Enemies.RemoveAt(0);						
					}
					this.Win(0, false);										
				}
			}
 
			if (key == Key.K)
			{
				if (pressed)
				{
					extras.AddExtra();
				}
			}

			if (key == Key.E)
			{
				if (pressed)
				{
					GameData.EnableAI = !(GameData.EnableAI);
				}
			}
			
			if (key == Key.Z)
			{
				if (pressed)
				{
					this.ShowScoreBox();
				}
			}

			// Covers the keys from D1 through D0 in enum order; the icon index is clamped, so D3
			// selects icon 2 and keys beyond the icon count reuse the last icon.
			if (pressed && key >= Key.D1 && key <= Key.D0)
			{
				int index = Math.Min((int)key-(int)Key.D1, this.scene.Enemy.Icons.Length-1);
				String gesture = scene.Enemy.Icons[index].Name;
				scene.Enemy.DoCommand(gesture);
				Log.Spam("Attack: " + gesture);
			}
		}

		public void OnChar(char keyChar)
		{
		}

		public void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
			// While the score box is hidden, input goes to the fight, and the pointer's Z value
			// sets punch pressure only while the left button is down and the player is active.
			if (scoreBox.Alpha <= float.Epsilon)
			{
                bool idle = scene.Enemy.StateMachine.IsA("Idle");
                bool playerActive = state == GameState.Fight || (state == GameState.Recover && idle);

				scene.OnMouse(position, button, pressed, playerActive);
				if (playerActive && game.Mouse.IsDown(MouseButton.Left))
				{
					gameGui.SetPressure(position.Z);
				}
				gameGui.OnMouse(position, button, pressed);
			}
			else if (pressed && scoreBox.Alpha >= 1)
			{
				// Once the box is fully visible, a first press skips the counting and a later
				// press hides it; presses during a fade are ignored.
				if (scoreChain != null && !scoreChain.IsFinished)
				{
					scoreChain.Finish();
				}
				else
				{
					this.HideScoreBox(); 
				}
			}
		}

		private void ShowGesture(Gesture gest)
		{
			gameGui.ShowGesture(gest.Name);
		}

		public void OnClose()
		{
			// Stops the music, ends the scene and clears the overlay before the graphics are
			// unloaded.
			Sounds.FadeOut("InGameMusic");
			scene.Finish();
			front.Clear();
			Graphics.Unload("data/gfxFight.pr");
		}

		public void Restart()
		{
			// Resetting the digit and hiding all three messages lets the intro play from a clean
			// start.
			lastCountdownNumber = -1;
			state = GameState.Start;

			imageWelcome.Alpha = 0f;
			imageReady.Alpha = 0f;
			imageGo.Alpha = 0f;
			
			FadeInInGame();
			
			// Clearing first removes any running actions before the short startIntro delay is
			// queued.
			scene.ActionManager.Clear();
			Action action = new Action("startIntro", 0.01f);
			action.Finished += startIntro_Finished;
			scene.ActionManager.Add(action);

			scene.Reset();
			// Both boxers report a completed recovery to the same handler.
			scene.Player.Recovered += boxer_Recovered;
			scene.Enemy.Recovered += boxer_Recovered;
			
			gameGui.Reset();
			
			extras.Visible = GameData.ShowBubbles;
		}

		private void FadeInInGame()
		{
			Sounds.FadeOut(GameData.CurrentMusic);
			// Uses the enemy's own track if it has one, otherwise the default music;
			// RecoverElement_Finished calls this too.
			if (scene.Enemy.Music != null)
			{
				Sounds.FadeIn(this.scene.Enemy.Music);				
			}
			else
			{
				Sounds.FadeIn("InGameMusic");				
			}			
		}
		
		protected void LoadViews(string path)
		{
			// The file holds a serialized Matrix4 array; copying it into matrices makes captured
			// views append after it.
			views = (Matrix4[])XmlSerializeCodec.Load(path);
			matrices.AddRange(views);
		}

		private void ExitButton_Click(IGuiElement element)
		{
			// Leaving mid-fight goes straight to the hiscore state with the current score.
			game.SwitchState(new HiscoreState(this.game, scene.Player.Score, this.gameMode));
		}
		
		private void startIntro_Finished(IAction action)
		{
			// The camera sweeps through the views while Welcome and Ready are shown. Go comes with
			// the console fading in, and the fight starts once the console is in.
			scheduler = new ActionScheduler("intro");

			// Start offsets put the intro sweep at 0, Welcome at 0, Ready at 2, Go at 4 and the
			// console fade at 4.
			Action intro = new Action("intro", 4);
			intro.OnSimpleUpdate += intro_OnUpdate;
			intro.Finished += intro_Finished;
			scheduler.Add(0, intro);

			IImage[] messages = new IImage[] { imageWelcome, imageReady, imageGo };
			for (int i = 0; i < messages.Length; i++)
			{
				Action fadeMessage = new Action("fadeMessage", 2, messages[i]);
				fadeMessage.OnUpdate += fadeMessage_OnUpdate;
				scheduler.Add(i * 2, fadeMessage);
			}

			Action fadeInConsole = new Action("fadeInConsole", 1);
			fadeInConsole.Started += fadeInConsole_Started;
			fadeInConsole.OnSimpleUpdate += fadeInConsole_OnUpdate;
			fadeInConsole.Finished += fadeInConsole_Finished;
			scheduler.Add(4, fadeInConsole);

			scene.ActionManager.Add(scheduler);
		}

		private void intro_OnUpdate(float t)
		{
            // Scaling by 0.99 keeps val below views.Length, so val1 stays a valid index. With 5
            // views and t = 0.5, val = 2.475, the keys are views 1, 2, 3 and 4, and the blend
            // fraction is 0.475; neighbours are clamped at both ends.
            float val = views.Length * t * 0.99f;
            int val1 = (int)val;

            int index1 = Math.Min(val1 + 1, views.Length - 1);
            int index0 = Math.Max(0, val1 - 1);
            int index2 = Math.Min(val1 + 2, views.Length - 1);
            scene.CameraBase = Matrix4.Squad(views[index0], views[val1], views[index1], views[index2], val - val1);
		}
		
		private void intro_Finished(IAction action)
		{
		}
		
		private void fadeInConsole_Finished(IAction action)
		{
			// The fight begins here: the first extra timer is drawn, the camera controller is
			// reset and the bell rings.
			state = GameState.Fight;
			nextExtra = GameData.MinExtra + (float)GameData.Random.NextDouble()*(GameData.MaxExtra - GameData.MinExtra);
			scene.Controller.Reset(scene.Camera);
			Sounds.Get("BoxBell").Play();
		}

		private void fadeInConsole_OnUpdate(float t)
		{
			gameGui.SetIconsAlpha(t);
		}

		private void fadeInConsole_Started(IAction action)
		{
			// The greetings start as the console begins to fade in.
			scene.Player.Greeting();
			scene.Enemy.Greeting();
		}

        /// <summary>
        /// Index 1 knocks down the player and 0 the enemy; the other boxer goes idle and gains a
        /// quarter of its max health, for example 25 with a max of 100.
        /// </summary>
        public void KnockDown(int index)
        {
            Sounds.Get("KnockDown").Play();
            if (specialAction != null && !specialAction.IsFinished)
            {
                specialAction.Finish();
            }

            if (state != GameState.End)
            {
                // A knockdown after the result never leaves End.
                state = GameState.Recover;
            }

            if (index == 1)
            {
                scene.Player.KnockDown();
                scene.Enemy.DoCommand("Idle");
                scene.Enemy.Health += scene.Enemy.MaxHealth / 4;
            }
            else
            {
                scene.Enemy.KnockDown();
                scene.Player.DoCommand("Idle");
                scene.Player.Health += scene.Player.MaxHealth / 4;
            }
        }

        /// <summary>
        /// Index 0 means the player won; ko chooses the KO banner over the regular win banner.
        /// After a 2-second action the score box opens in both cases.
        /// </summary>
        public void Win(int index, bool ko)
        {
            if (state != GameState.End)
            {
                scene.Enemy.DoCommand("Idle");
                scene.Player.DoCommand("Idle");
                if (specialAction != null && !specialAction.IsFinished)
                {
                    specialAction.Finish();
                }
                wonIndex = index;
                if (index == 0)
                {
                    if (ko)
                    {
                        gameGui.SetCenter(Graphics.GetTexture("PlayerKO"));
                    }
                    else
                    {
                        gameGui.SetCenter(Graphics.GetTexture("PlayerWon"));
                    }

                    scene.Player.Won();
                    scene.Enemy.Lost();

                    Action action = new Action("playerWon", 2);
                    action.Finished += won_Finished;
                    scene.ActionManager.Add(action);
                    Sounds.Get("Wow").Play();
                }
                else
                {
                    if (ko)
                    {
                        gameGui.SetCenter(Graphics.GetTexture("PlayerKO"));
                    }
                    else
                    {
                        gameGui.SetCenter(Graphics.GetTexture("EnemyWon"));
                    }
                    scene.Enemy.Won();
                    scene.Player.Lost();

                    Action action = new Action("enemyWon", 2);
                    action.Finished += lost_Finished;
                    scene.ActionManager.Add(action);
                    Sounds.Get("Lost").Play();
                }
                Sounds.Get("ApplauseHeavy").Play();

                state = GameState.End;
            }
        }

		private void won_Finished(IAction action)
		{
			// Beating an enemy unlocks it before the scores are shown.
			game.Unlock(game.CurrentEnemy);
			ShowScoreBox();
		}

		private void NextEnemy()
		{
			bool playerWon = this.wonIndex == 0;

			// In Challenge mode, a win with enemies left raises the round and takes the first
			// remaining enemy off the list for the next introduction; a win with none left goes to
			// WonState; every other case goes to the hiscore state.
			if (gameMode == GameMode.Challenge && 
				GameData.Enemies.Count > 0)
			{
				if (playerWon)
				{
					GameData.Round = GameData.Round+1;
					game.CurrentEnemy = (Boxer)GameData.Enemies[0];
					GameData.Enemies.Remove(game.CurrentEnemy);
					game.SwitchState(new IntroductionScreen(game, game.CurrentEnemy, this.gameMode));					
					return;
				}
			}
			if (gameMode == GameMode.Challenge)
			{
				if (playerWon)
				{
					game.SwitchState(new WonState(game, game.CurrentPlayer, this.gameGui.Score, this.gameMode));
					return;
				}
			}
            game.SwitchState(new HiscoreState(game, this.gameGui.Score, this.gameMode));
		}
		
		private void lost_Finished(IAction action)
		{
			ShowScoreBox();
		}

		public void ShowScoreBox()
		{
			// A new chain starts only when none exists, or the last one is finished and the box is
			// hidden again, so repeated calls don't stack chains. It waits 1.5 s, fades in over 1
			// s and then counts each row for 0.5 s.
			scene.ActionManager.Remove(scheduler);
			if (scoreChain == null ||
				(scoreChain.IsFinished && scoreBox.Alpha < float.Epsilon))
			{
				// Index 0 is the history slot that scene_GestureFinished records the player's
				// accuracy under.
				CalcAchieved(0);
				scoreChain = new ActionChain("scoreChain");
				scoreChain.Add(new Action("wait", 1.5f, null));

				Action fadeInScore = new Action("fadeInScore", 1);
				fadeInScore.OnSimpleUpdate += fadeInScore_OnSimpleUpdate;
				fadeInScore.Finished += fadeInScore_Finished;
				scoreChain.Add(fadeInScore);

				for (int i = 0; i < boni.Length; i++)
				{
					Action count = new Action("countScore", 0.5f, i);
					count.OnUpdate += countScore_OnUpdate;
					scoreChain.Add(count);
				}
				scoreChain.Finished += chain_Finished;
				scene.ActionManager.Add(scoreChain);
			}
		}

		public void HideScoreBox()
		{
			// Hiding only starts once counting is done and the box is fully shown; when the fade
			// ends, NextEnemy picks the following state.
			if (scoreChain.IsFinished && 
				scoreBox.Alpha >= 1)
			{
				Action hide = new Action("hideScoreBox", 1);
				hide.OnSimpleUpdate += hideScoreBox_OnSimpleUpdate;
				hide.SimpleFinished += hideScoreBox_SimpleFinished;
				scene.ActionManager.Add(hide);
			}
		}
		
		private void CalcAchieved(int index)
		{
            // Rows 0 to 4 are shown as percentages; the rest are counts, remaining health
            // truncated to an int, and whole seconds left, for example 42 for 42.7, which only a
            // player win earns.
            achieved[0] = History.GetEntertainmentValue(index);										 
			achieved[1] = History.GetGestureAccuracy(index);
			achieved[2] = History.GetHitEfficiency(index);
            achieved[3] = History.GetParryEfficiency(index);
			achieved[4] = History.GetDamage(index);
            achieved[5] = History.CounterPunches[index];
			achieved[6] = scene.Enemy.KnockdownCount;

			achieved[7] = (int)scene.Player.Health;
			if (wonIndex == 0)
			{
				achieved[8] = (int)timeLeft;
			}
			else
			{
				achieved[8] = 0;
			}
		}

		private void fadeMessage_OnUpdate(IAction action, float t)
		{
			IImage image = action.Object as IImage;
			// 1.5t - 1.5t³ is 0 at both ends and peaks near 0.58 at t ≈ 0.58.
			image.Alpha = Basic.Clamp(t * 1.5f - t * t * t * 1.5f, 0, 1);
			
			// The image shrinks from scale 4 to 1 during the first fifth, holds, and shrinks to 0
			// during the last fifth; for example, t = 0.1 gives 2.5.
			float size = 1;
			if (t > 0.8f)
			{
				size = 1 - (t - 0.8f) * 5;					
			}
			else if (t < 0.2f)
			{
				size = 4 - (15) * t;
			}					
			image.Scale = new Vector2(size, size);
		}

		private void countDown_OnSimpleUpdate(float t)
		{
			ITexture2d[] textures = Graphics.Get("Numbers") as ITexture2d[];
			ISoundObject[] sounds = (ISoundObject[])Sounds.GetArray("Numbers");
			// t runs from 0 to 1, so the digit index goes 0 to 8: t = 0.35 shows index 3, and
			// index 8 holds from t = 0.8. The image and sound change only when the index does.
			int val = Math.Min(8, (int)(t*10));
			if (val != lastCountdownNumber)
			{
				this.gameGui.SetCenter(textures[val]);
				sounds[val].Play();
				lastCountdownNumber = val;
			}
		}
		
		private void countDown_SimpleFinished() 
		{
			lastCountdownNumber = -1;
			// The last number's sound is stopped because it can still be playing when the
			// countdown ends.
			Sounds.GetArray("Numbers")[8].Stop();
			if (state != GameState.End)
			{
				// A recover element that is still enabled when the count ends means the player
				// failed to rise, so the enemy wins by KO.
				if(this.gameGui.RecoverElement.Enabled)
				{
					this.scene.Player.KO();
					Win(1, true);
					this.gameGui.RecoverElement.Hide();
				}
				else
				{
					gameGui.SetCenter(null);
				}
			}
		}
		
		private void countDownEnemy_SimpleFinished() 
		{
			lastCountdownNumber = -1;
			Sounds.GetArray("Numbers")[8].Stop();
			if (state != GameState.End)
			{
				// An enemy neither idle nor standing up when the count ends is KO'd.
				if(!this.scene.Enemy.StateMachine.IsA("Idle") &&
				   !this.scene.Enemy.StateMachine.IsA("Standup"))
				{
					this.scene.Enemy.KO();
					Win(0, true);
				}
				else
				{
					gameGui.SetCenter(null);
				}
			}
		}
		
		private void RecoverElement_GestureSucceeded(RecoverElement element, bool timeUp)
		{
			Sounds.Get("RecoverSucceeded").Play();
			// Each success lowers the pulse less with every recovery: at RecoverCount 2 it drops
			// by 40 - 16 = 24.
			element.Pulse -= (40 - element.Boxer.RecoverCount*8);
			scene.Player.Health = Math.Min(scene.Player.MaxHealth, scene.Player.Health + 2.5f);

			// Successes move the animation on from Knockdown to StandupPre, then into Counted,
			// which restarts only near the start of its clip.
			if (scene.Player.StateMachine.IsA("Knockdown"))
			{
				scene.Player.DoCommand("StandupPre.Begin");
			}
			else if (scene.Player.StateMachine.IsA("StandupPre") ||
				(scene.Player.StateMachine.IsA("Counted") &&
				 scene.Player.AnimationPlayer.Time < 0.01f))
			{
				scene.Player.DoCommand("Counted");
			}
		}
		
		private void RecoverElement_GestureFailed(RecoverElement element, bool timeUp)
		{
			Sounds.Get("RecoverFailed").Play();
			if (timeUp)
			{
				// Only a timed-out attempt costs health, 4 points below the player's current
				// health and never below zero.
				element.Boxer.Health = Math.Max(0, scene.Player.Health - 4);
			}
		}
		
		private void boxer_Recovered(Boxer boxer)
		{
			Log.Spam("Recovered!");
			boxer.StandUp();
			// Both countdowns end, since either boxer may be the one recovering.
			countdown.Finish();
			countdownEnemy.Finish();
			// Each recovery restores less: with a max of 100 and RecoverCount 1, the boxer gains
			// 100 / 3 ≈ 33.3.
			boxer.Health += boxer.MaxHealth / (2 + boxer.RecoverCount);
			// Fighting resumes only after the stand-up clip has played.
			Action action = new Action("standUpWait", boxer.AnimationPlayer.FindClip("Standup").Length, null);
			action.Finished += standUpWait_Finished;
			scene.ActionManager.Add(action);
		}
		
		private void fadeInScore_OnSimpleUpdate(float t)
		{
			scoreBox.Alpha = t;
		}

		private void countScore_OnUpdate(IAction action, float t)
		{
			int index = (int)action.Object;
			int bonusFactor = 1 + (int)GameData.SkillMode;
			// The row counts up with t. For achieved 80, rate 50, factor 1 and t = 0.5, it shows
			// 40% and 2000 points.
			int val = (int)(achieved[index] * boni[index] * bonusFactor * t);
			scores[0,index].Text = ((int)(achieved[index]*t)).ToString();
			if (index < 5)
			{
				scores[0,index].Text += "%";
			}
			scores[0,index].Update(Color.Empty);
			scores[2,index].Text = val.ToString();
			scores[2,index].Update(Color.Empty);
			
			// The total adds the finished rows in full to the current row's partial value, so it
			// reaches the grand total on the last row.
			int totalScore = 0;
			for (int i=0;i<index;i++)
			{
				totalScore += boni[i] * bonusFactor * achieved[i];
			}
			totalBonus.Text = (totalScore + val).ToString();
			totalBonus.Update(Color.Empty);
		}
		
		private void chain_Finished(IAction action)
		{
			int val = 0;
			int bonusFactor = 1+(int)GameData.SkillMode;
			
			// Credits the same grand total the score box counted to, then stops the counting sound
			// started when the box faded in.
			for (int i=0;i<achieved.Length;i++)
			{
				val += boni[i]*bonusFactor*achieved[i];
			}
            scene.Player.Score += val;
            Sounds.Get("Score").Stop();
		}
		
		private void hideScoreBox_SimpleFinished()
		{
			this.NextEnemy();				
		}
		
		private void hideScoreBox_OnSimpleUpdate(float t)
		{
			scoreBox.Alpha = 1 - t;
		}
		
		private void matrixCamera_Finished()
		{
			scene.Enemy.AttackManager.Clear();
			scene.Player.AttackManager.Clear();
			Action action;
			// The boxer with less health is the one down, and equal health counts as the enemy
			// going down. A downed player gets the recover music and gesture element with its
			// countdown; a downed enemy gets its countdown started with the knockdown clip's
			// length.
			if (this.scene.Player.Health < this.scene.Enemy.Health)
			{
				action = new Action("hitGroundTime", scene.Player.HitGroundTime);
				this.gameGui.Knockdown(this.scene.Player, this.scene.Enemy);
				if (state != GameState.End)
				{
					Sounds.FadeOut(GameData.CurrentMusic);
					Sounds.FadeIn("Recover");
					this.gameGui.RecoverElement.Show(scene.Player, countdown);
				}
			}
			else
			{
				this.gameGui.Knockdown(this.scene.Player, this.scene.Enemy);
				action = new Action("hitGroundTime", scene.Enemy.HitGroundTime);
				AnimationClip clip = scene.Enemy.AnimationPlayer.FindClip("Knockdown");
				if (state != GameState.End)
				{
					countdownEnemy.Start(clip.Length);
				}
			}
			// When the fall lands after HitGroundTime, the floor sound plays and the camera
			// wobbles.
			action.Finished += new ActionHandler(playKnockdown_Finished);
			scene.ActionManager.Add(action);
		}
		
		private void scene_ExhaustedLight(float val)
		{
			// 0.5 + 0.5·sin(4πv - π/2) is 0 at v = 0, 1 at v = 0.25 and 0 again at v = 0.5, giving
			// two pulses per unit of v.
			this.gameGui.Exhausted.Alpha = 0.5f + Trigonometry.Sin(Basic.PI * 4 * val -  Basic.PI/2) * 0.5f;
		}

		private void scene_Defend()
		{
			gameGui.ShowGesture("Defend.Begin");
			// A defend is both shown and sent to the server logic.
			Server.Logic.Instance.DoCommand(new PunchNCrunch.Server.Command("Defend.Begin", 0));
		}
		
		private void scene_GestureFinished(Gesture gesture)
		{
			this.gameGui.EndPressure();
			// While the recover element is enabled, every gesture goes to it; while it is merely
			// visible, gestures are ignored.
			if(this.gameGui.RecoverElement.Enabled)
			{
				this.gameGui.RecoverElement.Match(gesture);
			}
			else if (!gameGui.RecoverElement.Visible)
			{
				float accuracy;
				Gesture gest = scene.Player.Gestures.Match(gesture, out accuracy);
				float extraAccuracy = 0;
				Gesture extraGesture = null;
				if (extras != null)
				{
					extraGesture = extras.Match(gesture, out extraAccuracy);
				}

				// An extra wins ties against a regular gesture.
				if (extras != null && extraAccuracy >= accuracy)
				{
					extras.Activate(extraGesture);
					History.SetAccuracy(0, extraAccuracy);
				}
				else if (gest != null)
				{
					ShowGesture(gest);
					History.SetAccuracy(0, accuracy);

					AttackState attackState = scene.Player.StateMachine[gest.Name] as AttackState;
					// Matching the punch's pressure band counts as perfect accuracy, adds 100
					// points and sets speed to 1.2, unless a DoubleSpeed value of 2 is active.
					if (attackState != null && this.IsPunchType(attackState.PunchType, this.gameGui.AveragePressure))
					{
						History.SetAccuracy(0, 1);
						if (scene.Player.Speed < 1.98f)
						{
							scene.Player.Speed = 1.2f;
						}
						scene.Player.Score += 100;
						Sounds.Get("RecoverSucceeded").Play();
					}				 
					Server.Logic.Instance.DoCommand(new PunchNCrunch.Server.Command(gest.Name, 0));
				}
			}
		}
		
		public bool IsPunchType(PunchType punchType, float pressure)
		{
			// The bands leave gaps: a pressure of 0.32 or 0.72 matches no type, and 0.5 matches
			// only Medium.
			if ((punchType == PunchType.Light) && pressure < 0.3f && pressure > 0.01f)
			{
				return true;
			}
			else if (punchType == PunchType.Medium && pressure < 0.7f && pressure > 0.35f)
			{
				return true;
			}
			else if (punchType == PunchType.Heavy && pressure >= 0.75f)
			{
				return true;
			}
			return false;
		}

		private void extraExploded(Extra extra)
		{
			// Each type applies its effect at once, and DoSpecialText times it, 5 seconds for
			// SpecialMove and 10 for the others; an unknown type throws.
			switch(extra.Template.ExtraType)
			{
				case ExtraType.SpecialMove:
					Sounds.Get("SpecialMove").Play();
					scene.Player.DoCommand(extra.Template.Gestures[0].Name);
					this.DoSpecialText(Graphics.GetTexture("Text_SpecialMove"), extra.Template.ExtraType, 5);
					break;
				case ExtraType.DoubleDamage:
					scene.Player.DamageModifier = 2;
					Sounds.Get("DoubleDamage").Play();
					this.DoSpecialText(Graphics.GetTexture("Text_DoubleDamage"), extra.Template.ExtraType, 10);
					break;
				case ExtraType.DoubleSpeed:
					scene.Player.Speed = 2;
					Sounds.Get("DoubleSpeed").Play();
					this.DoSpecialText(Graphics.GetTexture("Text_DoubleSpeed"), extra.Template.ExtraType, 10);
					break;
				case ExtraType.Invulnerable:
					scene.Player.NoDamageMode = true;
					Sounds.Get("Invulnerable").Play();
					this.DoSpecialText(Graphics.GetTexture("Text_Shield"), extra.Template.ExtraType, 10);
					break;
				default:
					throw new Exception("ExtraType: " + extra.Template.ExtraType);
			}
		}
		
		private void DoSpecialText(ITexture2d texture, ExtraType extraType, float time)
		{
			// Any running special is ended before the new one replaces it.
			if (specialAction != null && !specialAction.IsFinished)
			{
				specialAction.Finish();
			}
			specialAction = new Action("specialAction" ,time, extraType);
			specialAction.OnSimpleUpdate += new SimpleActionUpdateHandler(specialAction_OnSimpleUpdate);
			specialAction.Finished += new ActionHandler(specialAction_Finished);
			scene.ActionManager.Add(specialAction);
			
			textSpecial.Quad.Texture = texture;
			// The quad takes the new texture's own size, because the texts differ in size.
			textSpecial.Quad.Size = textSpecial.Quad.TextureSize;
		}

		private void specialAction_OnSimpleUpdate(float t)
		{
			float fade = 1 - t;
			// sin(32πt) gives 16 flickers over the effect, with alpha between 0.2 and 1.0 scaled
			// down by the fade, which reaches 0 at the end.
			textSpecial.Alpha = (0.6f + (float)Math.Sin(t * Math.PI * 32) * 0.4f) * fade;
		}
		
		private void specialAction_Finished(IAction action)
		{
			textSpecial.Alpha = 0;
			// The stored ExtraType decides which effect to undo; SpecialMove has none.
			if ((ExtraType)action.Object == ExtraType.DoubleDamage)
			{
				scene.Player.DamageModifier = 1;
			}
			else if ((ExtraType)action.Object == ExtraType.Invulnerable)
			{
				scene.Player.NoDamageMode = false;
			}
			else if ((ExtraType)action.Object == ExtraType.DoubleSpeed)
			{
				scene.Player.Speed = 1;
			}
		}

		private void RecoverElement_Finished()
		{
			FadeInInGame();
		}

		private void fadeInScore_Finished(IAction action)
		{
			Sounds.Get("Score").Play();
		}
		
		private void standUpWait_Finished(IAction action)
		{
			// Runs once the stand-up clip has played and returns the round to Fight.
			state = GameState.Fight;
		}
		
		private void playKnockdown_Finished(IAction action)
		{
			Sounds.Get("HitFloor").Play();
			scene.CameraWobble(1);
		}
	}
}
