/*
 * Runs the rhythm mode, in which four looping music tracks play together and each instrument's
 * beat list, read from an encrypted song file, drops gesture icons into that instrument's column.
 * OnInit loads the GUI, the scene, the icons and the song, then takes the first step. OnRender
 * advances song time, drops icons on beats it has passed, drains the four bars and checks for
 * knock-outs. A gesture drawn in the scene, or a defend, comes back through ActionTriggered, which
 * judges the first matching icon still in play against the trigger window and passes it to
 * IconFinished, which moves the bar. Every incStepTime seconds IncStep raises the speed, the icon
 * variety and the drop rate, and the final pointer value becomes the hiscore.
 */
using System;
using System.IO;
using System.Xml;

using Purple;
using Purple.Actions;
using Purple.AI;
using Purple.Graphics;
using Purple.Graphics.Gui;
using Purple.Graphics.TwoD;
using Purple.Input;
using Purple.IO;
using Purple.Math;
using Purple.Scripting;
using Purple.Serialization;
using Purple.Sound;
using Purple.Tools;

namespace PunchNCrunch.GameStates
{
	public class GrooveState : IGameState
	{
		/// <summary>
		/// Seconds an icon needs to fall from dropStartPosition to triggerPosition, set in OnInit.
		/// Beat times are moved earlier by this much so icons reach the line on the beat.
		/// </summary>
		float triggerTime;
		int currentStep;
		/// <summary>
		/// Seconds a full drop takes, from dropStartPosition down to dropEndPosition.
		/// </summary>
		float dropIconTime = 12f;
		float dropStartPosition = 0.1f;
		float triggerPosition = 0.775f;
		float dropEndPosition = 0.9f;
		/// <summary>
		/// Half-width of the hit window around triggerPosition: 0.725 to 0.825 with these values.
		/// </summary>
		float triggerRange = 0.05f;
		float totalTime;
		float pipeDecSpeedMin = 0.01f;
		float pipeDecSpeedMax = 0.03f;
		float pipeDecSpeed;
		/// <summary>
		/// Success scales the bar gain per matched icon in IconFinished; Failure is subtracted
		/// outright for a missed one.
		/// </summary>
		float Success = 0.035f;
		float Failure = 0.2f;
		float Probability = 1f;
		/// <summary>
		/// Seconds of scaled play per step; step n ends once totalTime passes n times this.
		/// </summary>
		float incStepTime = 24.803f;
		/// <summary>
		/// Seconds a bar may stay empty before GameOver.
		/// </summary>
		float knockOutTime = 9.9f;
		float lastIcon = float.MaxValue;
		bool helpFaded = false;
		bool running = false;
		GuiGroup help;
		GuiText helpText;
		Game game;
		IImage pointer;
		IGuiProgressBar[] bars;
		ISampleObject[] soundSlots;
		bool[] knockOuts;
		float[] knockOutTimes;
		float[] barValues;
		GuiText[] koTexts;
		Scene scene;
		GuiGroup iconGroup;
		Icon[] icons;
		Instrument[] instruments = new Instrument[4];
		IButton exit;
		MessageBox messageBox;
		/// <summary>
		/// Only icons[0] to icons[maxIcon-1] can drop; IncMaxIcon widens this by one each step, up
		/// to icons.Length.
		/// </summary>
		int maxIcon = 6;
		int loopCounter = 0;
		float lastPosition = 0f;
		/// <summary>
		/// Updated with the unscaled deltaTime, so the message box keeps working after GameOver
		/// sets the scene's TimeFactor to 0.
		/// </summary>
		ActionManager messageBoxAM = new ActionManager();

		Device Device
		{
			get 
			{
				return Device.Instance;
			}
		}

		/// <summary>
		/// Sets the scene's time factor and resamples every music slot to match, e.g. 1.2 plays at
		/// (int)(44100*1.2) = 52920 Hz. soundSlots must be loaded before this is set.
		/// </summary>
		public float Speed
		{
			get
			{
				return scene.TimeFactor;
			}
			set
			{
				scene.TimeFactor = value;

				for (int i = 0; i < soundSlots.Length; i++)
				{
					soundSlots[i].Frequency = (int)(44100 * value);
				}
			}
		}

		public GrooveState(Game game)
		{
			this.game = game;
		}

		public void OnInit()
		{
			// Example: (0.775-0.1)*12/(0.9-0.1) = 10.125 seconds to fall to the trigger line.
			triggerTime = (triggerPosition-dropStartPosition)*dropIconTime/(dropEndPosition-dropStartPosition);

			Variables variables = Graphics.Load("data/gfxGrooveScreen.pr");

			GuiManager manager = GuiManager.Instance;

			// Only loaded entries that are GUI elements go to the manager; the rest are looked up
			// by name below.
			foreach (System.Collections.DictionaryEntry de in variables)
			{
				if (de.Value is IGuiElement)
					manager.Add(de.Value as IGuiElement);
			}

			messageBox = (MessageBox)Graphics.Get("MessageGroup");
			pointer = Graphics.GetImage("Pointer");
			iconGroup = (GuiGroup)Graphics.Get("IconGroup");

			exit = Graphics.GetButton("ExitButton");
			exit.Clicked += new GuiEventHandler(exit_Clicked);
			
			bars = new IGuiProgressBar[]{ 
				Graphics.GetProgressBar("Drums"), 
				Graphics.GetProgressBar("Bass"), 
				Graphics.GetProgressBar("Guitar"), 
				Graphics.GetProgressBar("Keyboard")};
			barValues = new float[]{1, 1, 1, 1};
			knockOuts = new bool[4];
			knockOutTimes = new float[4];
			koTexts = new GuiText[4];

			// Four countdown labels, one per bar, each placed KOOffset further on from KOPosition.
			for (int i = 0; i < 4; i++)
			{
				koTexts[i] = new GuiText(
					Graphics.GetInt("KOWidth"), 
					Graphics.GetInt("KOWidth"), 
					(System.Drawing.Font) Graphics.Get("KOFont"), 
					Graphics.GetInt("KOColor"));

				koTexts[i].Anchor = Anchor.Centered;
				koTexts[i].TextAnchor = Anchor.Centered;
				koTexts[i].Position = Graphics.GetVector2("KOPosition") + Graphics.GetVector2("KOOffset")*i;	
				manager.Add(koTexts[i]);
			}

			// The scene's gesture and defend events are how player moves reach ActionTriggered.
			scene = new Scene(game.CurrentPlayer, game.StickMan);
			scene.GestureFinished+=new GestureHandler(scene_GestureFinished);
			scene.Defend+=new VoidEventHandler(scene_Defend);
			scene.Init();
			scene.Reset();
			scene.SetRenderStates();
			// The camera matrix is read in the same XML format that the F7 key writes.
			scene.CameraBase = (Matrix4) XmlSerializeCodec.Load("data/graphics/groovescreen/matrix.xml");

			// LoadIcons must run before IncStep, since IncMaxIcon reads icons.Length. LoadSong
			// must run before any speed change, since Speed writes to soundSlots.
			LoadIcons();
			LoadSong();
			Sounds.FadeOut("MenuMusic");

			// Rookie players get the help overlay and others have it hidden; help stays null in
			// that case, which HideHelp checks for.
			bool helpOn = GameData.SkillMode == SkillMode.Rookie;

			if (helpOn)
			{
				help = (GuiGroup)Graphics.Get("GrooveHelp");
				help.Visible = true;

				helpText = help["infoText"] as GuiText;

				if (helpText != null)
				{
					if (Texts.Instance.Contains("GrooveHelp"))
					{
						helpText.Text = Texts.Instance["GrooveHelp"];
					}
					else
					{
						helpText.Text = "Try to draw the gesture when the icons are within the frame!";
					}
					helpText.Update(Color.Empty);
				}

				(help["hand"] as Button).Clicked += new GuiEventHandler(HideHelp_Clicked);
				(help["infoBubble"] as Button).Clicked += new GuiEventHandler(HideHelp_Clicked);
			}
			else
			{
				((GuiGroup) Graphics.Get("GrooveHelp")).Visible = false;
			}
		
			game.CurrentPlayer.NoDamageMode = true;
			game.StickMan.NoDamageMode = true;
			game.CurrentPlayer.NoPowerMode = true;
			game.StickMan.NoPowerMode = true;

			// The first IncStep takes currentStep from 0 to 1, giving Probability 0.2,
			// pipeDecSpeed about 0.0118, and maxIcon 7 when enough icons exist.
			IncStep();
			running = true;
		}

		private void IncStep()
		{
			currentStep++;

			// Speed stays 1 through step 5, then grows by 0.2 per step: step 6 is 1.2 and step 11
			// is 2.2.
			if (currentStep > 5)
			{
				Speed = 1f + (currentStep - 5)*0.2f;
			}

			IncMaxIcon();
			// The drop probability goes 0.2, 0.3 and so on, reaching about 1 at step 9 and capped
			// at 1 after that.
			Probability = Math.Min(1, 0.1f + currentStep*0.1f);

			// Drain per second climbs from 0.01 by 0.02/11 each step and hits the 0.03 cap at step
			// 11.
			pipeDecSpeed = Math.Min(pipeDecSpeedMax, pipeDecSpeedMin + currentStep*(pipeDecSpeedMax-pipeDecSpeedMin)/(12f-1));
		}

		private void LoadIcons()
		{
			// The four dodge and defend icons come first, then the player's own icons; DropIcon
			// draws only from the first maxIcon of them.
			icons = new Icon[scene.Player.Icons.Length + 4];

			icons[0] = new Icon("Dodge.Begin.Left", Graphics.GetTexture("DodgeLeft"));
			icons[1] = new Icon("Dodge.Begin.Right", Graphics.GetTexture("DodgeRight"));
			icons[2] = new Icon("Dodge.Begin.Back", Graphics.GetTexture("DodgeBack"));
			icons[3] = new Icon("Defend.Begin", Graphics.GetTexture("Defend"));

			for (int i = 0 ; i < scene.Player.Icons.Length; i++)
				icons[4 + i] = scene.Player.Icons[i];
		}

		private float ParseFloat(XmlElement element, string attribute)
		{
			// Invariant culture makes attribute values like 0.5 parse the same under every system
			// locale.
			return float.Parse(element.GetAttribute(attribute), System.Globalization.CultureInfo.InvariantCulture);
		}

		private void LoadSong()
		{
			XmlDocument doc = new XmlDocument();
			using (Stream stream = GameData.OpenEncrypted(Engine.Instance.FileSystem, "data/graphics/GrooveScreen/groove.xml.enc"))
			{
				doc.Load(stream);
			}

			// Each of the first four children of GrooveSong describes one track: a file attribute,
			// a probability, and one child per beat with time and volume.
			XmlElement element = (XmlElement)(doc.GetElementsByTagName("GrooveSong")[0]);

			soundSlots = new ISampleObject[4];

			// The sound engine's file system is replaced by the engine's while the tracks load,
			// and put back afterwards.
			IFileSystem fileSystem = SoundEngine.Instance.FileSystem;
			SoundEngine.Instance.FileSystem = Engine.Instance.FileSystem;

			for (int i = 0; i < soundSlots.Length; i++)
			{
				XmlElement node = (XmlElement)element.ChildNodes[i];

				using (Stream stream = Engine.Instance.FileSystem.Open("data/graphics/GrooveScreen/" + node.GetAttribute("file")))
				{
					soundSlots[i] = SoundEngine.Instance["Music"].Load(stream, node.GetAttribute("file"));
				}

				instruments[i] = new Instrument(node.ChildNodes.Count, ParseFloat(node, "probability"));

				for (int j = 0; j < instruments[i].Beats.Length; j++)
				{
					XmlElement e = node.ChildNodes[j] as XmlElement;

					float t = ParseFloat(e, "time");
					// Moves each beat back by triggerTime, wrapped within the first track's
					// length. With length 20, t 15 gives (15+20-10.125)%20 = 4.875, and t 5 gives
					// 14.875.
					instruments[i].Beats[j] = (t + soundSlots[0].Length - triggerTime) % soundSlots[0].Length;
					float v = ParseFloat(e, "volume");
					instruments[i].Volumes[j] = v;

					// TotalVolume is the expected number of drops per loop when both probabilities
					// are 1; IconFinished uses it.
					instruments[i].TotalVolume += v;
				}

				// Beats are sorted, each keeping its volume, after the shift because the wrap can
				// move late beats ahead of early ones.
				System.Array.Sort(instruments[i].Beats, instruments[i].Volumes);
			}

			SoundEngine.Instance.FileSystem = fileSystem;

			for (int i = 0; i < soundSlots.Length; i++)
			{
				soundSlots[i].Looping = true;
			}

			for (int i = 0; i < soundSlots.Length; i++)
			{
				Sounds.FadeIn(soundSlots[i]);
			}
		}

		private void GameOver()
		{
			// The visible message box acts as the guard, so later calls do nothing while it is
			// shown.
			if (!messageBox.Visible)
			{
				running = false;

				for (int i = 0; i < 4; i++)
				{
					barValues[i] = 0f;	
				}

				// The speed is shown as PointerValue*220, e.g. 0.5 gives 110.00.
				messageBox.Text.Text = Texts.Instance["GameOver"]+Environment.NewLine+Texts.Instance["YourSpeed"]+(PointerValue*220f).ToString("0.00");
				messageBox.Text.TextAnchor = Anchor.Centered;
				messageBox.Text.Update(Color.Empty);
				messageBox.Cancel.Visible = false;
				messageBox.Cancel.Enabled = false;

				// Ok leads to the hiscore screen, the same as the exit button.
				messageBox.Ok.Clicked += new GuiEventHandler(Ok_Clicked);
				messageBox.Show(messageBoxAM);

				// Setting TimeFactor directly freezes the scene but leaves the music frequencies
				// as they are, unlike Speed.
				scene.TimeFactor = 0f;
			}
		}

		public void OnRender(float deltaTime)
		{
			// The song, the icons and the bars run on the game speed, like the music slots.
			float time = scene.OnRender1(deltaTime, false);

			if (running)
			{
				totalTime += time;
				// Step n ends after n*incStepTime seconds, about 24.8 s at step 1.
				if (totalTime > currentStep*incStepTime)
				{
					IncStep();
				}

				// A position smaller than the last one means the song has looped, so every
				// instrument starts again at its first beat.
				float position = totalTime % soundSlots[0].Length;
				if (position < lastPosition)
				{
					loopCounter++;
					for (int i = 0; i < instruments.Length; i++)
					{
						instruments[i].Index = 0;
					}
				}
				lastPosition = position;

				for (int i = 0; i < instruments.Length; i++)
				{
					// Each beat passed drops an icon into the instrument's slot with the chance of
					// its volume times both probabilities, e.g. volume 0.5 at probabilities 1 and
					// 0.6 gives 30%.
					Instrument instrument = instruments[i];
					// Every beat at or before the current position is handled, so one long frame
					// can drop several icons at once.
					while (instrument.Index < instrument.Beats.Length && instrument.Beats[instrument.Index] <= position)
					{
						if (GameData.Random.NextDouble() < instrument.Volumes[instrument.Index]*instrument.Probability*Probability)
						{
							DropIcon(i);
							// PlayedCounter records how many icons each beat has dropped.
							instrument.PlayedCounter[instrument.Index]++;
						}
						instrument.Index++;
					}

					// The bars drain all the time. An empty bar knocks its instrument out, and
					// the game is over unless the bar is filled again within knockOutTime.
					barValues[i] = Clamp(barValues[i] - pipeDecSpeed*time, 0, 1);
					// A bar above zero clears its knock-out at once, and the countdown restarts
					// from knockOutTime only when the bar next hits zero.
					if (barValues[i] > 0)
					{
						knockOuts[i] = false;
					}
					else if (!knockOuts[i])
					{
						knockOuts[i] = true;
						knockOutTimes[i] = knockOutTime;
					}
					else
					{
						knockOutTimes[i] -= time;
						if (knockOutTimes[i] <= 0)
						{
							GameOver();
						}
					}

					koTexts[i].Visible = knockOuts[i];
					// The label shows whole seconds left, e.g. 9.9 shows 9, and anything below
					// zero shows 0.
					koTexts[i].Text = ((int)Math.Max(0, knockOutTimes[i])).ToString();
					koTexts[i].Update(Color.Empty);
				}

				// The pointer shows the speed reached on a scale up to 2.2, the speed of step 11.
				PointerValue = Math.Min(1, Speed/2.2f);
				// Rotation runs from -PI/2 at PointerValue 0 to PI/2 at 1; speed 1 gives about
				// 0.455, just left of centre.
				pointer.Rotation = (PointerValue - 0.5f)*Basic.PI;
			}

			// Bars are copied to the GUI even after running stops, so the values zeroed by
			// GameOver show.
			for (int i = 0; i < bars.Length; i++)
			{
				bars[i].Current = barValues[i];
			}

			// The second half of the scene render gets the scaled time, while the message box and
			// the GUI get the raw deltaTime.
			scene.OnRender2(time, true, game.Mouse);
			messageBoxAM.Update(deltaTime);
			GuiManager.Instance.OnRender(deltaTime);
		}

		public void OnKey(Key key, bool pressed)
		{
			// The scene sees every key before the groove screen handles it.
			scene.OnKey(key, pressed);

			if (key == Key.F7)
			{
				// F7 writes the current view matrix to matrix.xml, the format OnInit reads the
				// camera from.
				if (pressed)
					XmlSerializeCodec.Save(Device.Transformations.View, "matrix.xml");
			}

			// D1 to D4 raise the matching bar by a quarter, clamped to 1.
			if (key == Key.D1)
			{
				barValues[0] = Clamp(barValues[0] + 0.25f, 0, 1);
			}

			if (key == Key.D2)
			{
				barValues[1] = Clamp(barValues[1] + 0.25f, 0, 1);
			}

			if (key == Key.D3)
			{
				barValues[2] = Clamp(barValues[2] + 0.25f, 0, 1);
			}

			if (key == Key.D4)
			{
				barValues[3] = Clamp(barValues[3] + 0.25f, 0, 1);
			}

			// F11 jumps a step, F ends the game, and keypad plus and minus change Speed by 0.1 for
			// each press.
			if (key == Key.F11)
			{
				if (pressed)
					IncStep();
			}

			if (key == Key.F)
			{
				if (pressed)
					GameOver();
			}

			if (key == Key.Add)
			{
				if (pressed)
					Speed += 0.1f;
			}

			if (key == Key.Subtract)
			{
				if (pressed)
					Speed -= 0.1f;
			}
		}

		public void OnChar(char keyChar)
		{
		}

		public void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
			// While the game-over box is shown, it alone gets the mouse.
			if (messageBox.Visible)
			{
				messageBox.OnMouse(position, button, pressed);
				return;
			}

			scene.OnMouse(position, button, pressed, true);

			GuiManager.Instance.OnMouse(position, button, pressed);
		}

		/// <summary>
		/// Undoes OnInit: it ends the scene, unloads the screen's graphics, empties the GUI and
		/// swaps the music back.
		/// </summary>
		public void OnClose()
		{
			scene.Finish();
			Graphics.Unload("data/gfxGrooveScreen.pr");
			GuiManager.Instance.Clear();
			Sounds.FadeIn("MenuMusic");

			for (int i = 0; i < soundSlots.Length; i++)
			{
				Sounds.FadeOut(soundSlots[i]);
			}
		}
		
		public void IncMaxIcon()
		{
			// Grows the pool of droppable icons by one, never past the number loaded.
			maxIcon = Math.Min(maxIcon+1, icons.Length);
		}

		public void DropIcon(int slot)
		{
			// Get a random icon from a list of icons
			int iconId = GameData.Random.Next(maxIcon);
			IImage im = new Image(icons[iconId].Texture);
			FallingIcon fi = new FallingIcon(icons[iconId].Name, im, slot);
			fi.Anchor = Anchor.Centered;
			fi.Scale = new Vector2(0.7f, 0.7f);
			iconGroup.Add(fi);
  
			// Add an action for dropping
			Purple.Actions.Action drop = new Purple.Actions.Action("dropIcon", dropIconTime, fi);
			drop.OnUpdate+=new ActionUpdateHandler(dropIcon_OnUpdate);
			drop.Finished+=new ActionHandler(dropIcon_Finished);
			scene.ActionManager.Add(drop);
		}

		void dropIcon_OnUpdate(IAction action, float t)
		{
			FallingIcon gi = (FallingIcon) action.Object;
			// The column x is 0.035 plus 0.055 per slot (slot 3 sits at 0.2); y moves linearly
			// from 0.1 to 0.9 over the drop.
			gi.Position = new Vector2(0.035f + gi.Slot*0.055f, dropStartPosition + t*(dropEndPosition-dropStartPosition));

			// Passing 0.825, the bottom of the hit window, without a verdict fails the icon;
			// OverlayVisible marks it as judged so this fires once.
			if (gi.Position.Y > triggerPosition + triggerRange && !gi.OverlayVisible)
			{
				// Icon was not matched in reach
				gi.Succeeded = false;
				gi.OverlayVisible = true;
				IconFinished(gi);
			}
		}

		void dropIcon_Finished(IAction action)
		{
			FallingIcon gi = (FallingIcon) action.Object;

			// The icon leaves the group only when the whole drop ends, so a judged icon keeps
			// falling with its overlay shown.
			iconGroup.Remove(gi);
		}

		void scene_GestureFinished(Gesture gesture)
		{
			float p;
			// The drawn gesture is replaced by its match from the player's gesture set; the score
			// p is not used.
			gesture = scene.Player.Gestures.Match(gesture, out p);

			ActionTriggered(gesture.Name);
		}

		void IconFinished(FallingIcon fi)
		{
			if (fi.Succeeded)
			{
				Sounds.Get("GrooveSucceeded").Play();

				Instrument instrument = instruments[fi.Slot];
				// The gain is Success divided by the expected icons per second, so hitting every
				// icon adds about 0.035 a second. With TotalVolume 10, probabilities 1 and 0.5 and
				// length 20 s, the rate is 10*0.5/20 = 0.25 per second and the gain is 0.14.
				float barValue = Success / (instrument.TotalVolume*instrument.Probability*Probability/soundSlots[fi.Slot].Length);
				barValues[fi.Slot] = Clamp(barValues[fi.Slot] + barValue, 0, 1);

				// Idle is sent first, then the icon's own name, so the player performs that move.
				scene.Player.DoCommand("Idle");
				scene.Player.DoCommand(fi.Name);
			}
			else
			{
				// A miss costs a flat 0.2.
				barValues[fi.Slot] = Clamp(barValues[fi.Slot] - Failure, 0, 1);
				Sounds.Get("GrooveFailed").Play();
				scene.Player.DoCommand("Idle");
				scene.Player.DoCommand("Gesture.Missed");
			}
		}

		private float Clamp(float val, float min, float max)
		{
			if (val < min)
				val = min;
			if (val > max)
				val = max;

			return val;
		}
 
		void scene_Defend()
		{
			ActionTriggered("Defend.Begin");
		}

		void ActionTriggered(string name)
		{
			// Only the first unjudged icon with this gesture's name counts, in group order.
			for (int i = 0; i < iconGroup.Count; i++)
			{
				FallingIcon gi = iconGroup[i] as FallingIcon;

				if ((gi.Name == name) 
					&& !gi.OverlayVisible)
				{
					// An icon above the window (Y below 0.725) counts as too early: the failure
					// plays, but the icon keeps falling and can still be matched.
					bool ok = gi.Position.Y >= triggerPosition - triggerRange;
					if (ok)
					{
						// Icon was matched in reach
						gi.Succeeded = ok;
						gi.OverlayVisible = true;
						IconFinished(gi);
						// The first success hides the rookie help.
						HideHelp();
					}
					else
					{
						Sounds.Get("GrooveFailed").Play();
						scene.Player.DoCommand("Idle");
						scene.Player.DoCommand("Gesture.Missed");
					}

					return;
				}
			}

			//  Wrong gesture
			Sounds.Get("GrooveFailed").Play();
			scene.Player.DoCommand("Idle");
			scene.Player.DoCommand("Gesture.Missed");
		}

		void exit_Clicked(IGuiElement source)
		{
			// The score is PointerValue*22000 rounded, e.g. 0.5 gives 11000, so a speed of 2.2 or
			// more scores 22000.
			game.SwitchState(new HiscoreState(game, (int)(PointerValue*22000+0.5f), GameMode.Groove));
		}

		void Ok_Clicked(IGuiElement source)
		{
			game.SwitchState(new HiscoreState(game, (int)(PointerValue*22000+0.5f), GameMode.Groove));
		}

		void HideHelp_Clicked(IGuiElement source)
		{
			HideHelp();
		}

		private float pointerValue = 0f;
		public float PointerValue
		{
			get { return pointerValue; }
			set { pointerValue = value; }
		}

		void HideHelp()
		{
			// helpFaded lets the fade happen only once; help is null outside rookie mode.
			if (!helpFaded)
			{
				if (help != null)
				{
					help.Alpha = 0f;
				}

				helpFaded = true;

				// A 3 second action with no target object drives fadeOut_OnSimpleUpdate, taking
				// alpha from 1 down to 0.
				Purple.Actions.Action fadeOut = new Purple.Actions.Action("fadeOut", 3f, null);
				fadeOut.OnSimpleUpdate+=new SimpleActionUpdateHandler(fadeOut_OnSimpleUpdate);
				if (scene.ActionManager != null)
					scene.ActionManager.Add(fadeOut);
			}
		}

		void fadeOut_OnSimpleUpdate(float t)
		{
			if (help != null)
			{
				help.Alpha = 1-t;
			}
		}
	}
}
