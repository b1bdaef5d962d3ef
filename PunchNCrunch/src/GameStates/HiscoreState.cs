/*
 * Shows the hiscore screen after a game. It ranks the last score into a ten-row local list for the
 * game mode, lets the player type a name or draw letters with the mouse, and saves the list in
 * encrypted form on exit. The Internet button starts a two-step web-service exchange. Connecting
 * sends a fresh RSA public key, and the reply carries a Triple DES key and IV that only the
 * matching private key can decrypt. The player then enters a four-letter code, and SendingHiscore
 * sends the encrypted score and shows the server's list in place of the local one. Service
 * completions only queue an AsyncItem, and OnRender runs its callback, so GUI and action state
 * change only inside the render pass.
 */
using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Purple;
using Purple.IO;
using Purple.AI;
using Purple.Input;
using Purple.Math;
using Purple.Actions;
using Purple.Serialization;
using Purple.Tools;
using Purple.Graphics;
using Purple.Graphics.Gui;
using Purple.Graphics.Core;
using Purple.Graphics.Particles;
using Purple.Graphics.Effect;
using Purple.Graphics.States;
using Foolscap.GameService;
using Font = System.Drawing.Font;


namespace PunchNCrunch.GameStates
{
	/// <summary>
	/// Hiscore screen.
	/// </summary>
	public partial class HiscoreState : IGameState
	{
		#region member_variables
		
		/// <summary>
		/// The device rendering 3D.
		/// </summary>
		Device Device { get { return Device.Instance; } }

        /// <summary>
        /// Guid for hi score communication doenloaden.
        /// </summary>
        Guid guid = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Webservice object for hiscore communication.
        /// </summary>
        Service highscoreService = null;
        
        /// <summary>
        /// Queue for the asynchronous calls.
        /// </summary>
        Queue highscoreQueue = Queue.Synchronized(new Queue());

		/// <summary>
		/// Game. 
		/// </summary>
		Game game;

		/// <summary>
		/// The action manager.
		/// </summary>
		ActionManager actionManager = new ActionManager();

		/// <summary>
		/// List with hiscores.
		/// </summary>
		ArrayList entries = new ArrayList();

		/// <summary>
		/// Placement on hiscore of current player.
		/// </summary>
		int placement = -1;

		/// <summary>
		/// Current Hiscore entry for the player.
		/// </summary>
		HiscoreEntry currentEntry;

		/// <summary>
		/// Textbox with name for current hiscore.
		/// </summary>
		GuiTextBox currentName = null;

		/// <summary>
		/// Text with score for current hiscore.
		/// </summary>
		GuiText currentScore = null;

		/// <summary>
		/// Text with score for current game.
		/// </summary>
		GuiText yourScore = null;

		/// <summary>
		/// Score of the current game.
		/// </summary>
		int score = 0;

		/// <summary>
		/// Game mode of the current game.
		/// </summary>
		string gameMode;

		/// <summary>
		/// Exit button.
		/// </summary>
		IButton exit = null;
		
		/// <summary>
		/// Internet button.
		/// </summary>
		IButton internet= null;
		
		/// <summary>
		/// Image with alphabet.
		/// </summary>
		IImage alphabet = null;

		/// <summary>
		/// The texts.
		/// </summary>
		GuiGroup textGroup = new GuiGroup();

		/// <summary>
		/// Message box for internet connection (progress bar, code).
		/// </summary>
		MessageBox messageBox = null;
		
		/// <summary>
		/// Message for entering code.
		/// </summary>
		IImage messageCode = null;

		/// <summary>
		/// Message for making gestures.
		/// </summary>
		IImage messageGestures = null;

		/// <summary>
		/// Image showing the shift state.
		/// </summary>
		IImage shiftImage = null;
		
		/// <summary>
		/// Progress bar' animation frames.
		/// </summary>
		AnimatedImage connectingAnimation;

		/// <summary>
		/// If we are connected to highscore server.
		/// </summary>
		bool online = false;
		
		/// <summary>
		/// Action for connecting to the hi score server.
		/// </summary>
		Purple.Actions.Action connecting = null;
		
		/// <summary>
		/// New action for showing that hiscore is being sent...
		/// </summary>
		Purple.Actions.Action sendingHiscore = null;

		/// <summary>
		/// The entered code for retrieving help from opponents.
		/// </summary>
		string enteredCode = "";
		

		/// <summary>
		/// File where the hi scores come from.
		/// </summary>
		string hiscoreFile;
		
		/// <summary>
		/// The letters used for IP code.
		/// </summary>
		Gestures letters;
		
		/// <summary>
		/// The current gesture.
		/// </summary>
		Gesture gesture = new Gesture(16);

		/// <summary>
		/// The gesture builder.
		/// </summary>
		GestureBuilder gestureBuilder = new GestureBuilder(500);
		
		/// <summary>
		/// System for drawing gestures to the screen.
		/// </summary>
		ParticleSystem2d particleSystem;

		/// <summary>
		/// Emitter for drawing a line during gesture recognition.
		/// </summary>
		LineEmitter lineEmitter;
		
		/// <summary>
		/// If player shall enter code.
		/// </summary>
		bool enterCode = false;
		
		/// <summary>
		/// RSA Key for encrypting the communication over the internet.
		/// </summary>
		RSACryptoServiceProvider rsa;
		
		/// <summary>
		/// Encrypt key to be used for message 2 encrypting data with RSA (server->client).
		/// </summary>
		byte[] key;

		/// <summary>
		/// Init vector for the Triple DES key.
		/// </summary>
		byte[] iv;

		/// <summary>
		/// If a shift is done in gesture recognition.
		/// </summary>
		bool shift = true;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="HiscoreState"/> class.
		/// </summary>
		/// <param name="game">
		/// The game. <see cref="Game"/>
		/// </param>
		/// <param name="score">
		/// The score of the last game. <see cref="System.Int32"/>
		/// </param>
		/// <param name="gameMode"> The game mode. </param>
		///  <see cref="GameMode"/>
		public HiscoreState(Game game, int score, GameMode gameMode)
		{
			// Kept for OnInit, which builds the player's entry and the GUI that shows it.
			this.game = game;
			this.score = score;
			this.online = false;
            // The mode string goes into every local entry and into both server packets.
            this.gameMode = gameMode.ToString();
            // A mode whose ToString is Arcade gives data/Hiscore-Arcade.xml. LoadHiscore and
            // SaveHiscore add .enc to this name.
            this.hiscoreFile = "data/Hiscore-" + gameMode.ToString() + ".xml";
		}

		/// <summary>
		/// Loads the screen, enters the score into the hiscore list and shows the list.
		/// </summary>
		public void OnInit()
		{
			GuiManager manager = GuiManager.Instance;
			// Must come first: every Graphics.Get* call below looks its element up by name in this
			// resource file, and OnClose unloads the same file.
			Graphics.Load("data/gfxHiscore.pr");

			// The set of letter gestures that OnMouse matches finished strokes against;
			// messageCancel_Clicked rebuilds it in the same way.
			letters = new Gestures();
			LoadGestures("data/letters.gestures");

			manager.Add(Graphics.GetImage("HiscoreScreen"));

			exit = Graphics.GetButton("Exit");
			exit.Clicked += new GuiEventHandler(exit_Clicked);
			manager.Add(exit);

			internet = Graphics.GetButton("Internet");
			internet.Clicked += new GuiEventHandler(internet_Clicked);
			manager.Add(internet);

			// The message box is drawn and fed with the mouse by this state, not by the manager.
			messageBox = (MessageBox)Graphics.Get("MessageGroup");
			messageBox.Visible = false;
			// Ok either sends the entered code or retries the connection; Cancel closes the box
			// and leaves code entry.
			messageBox.Ok.Clicked += new GuiEventHandler(messageOk_Clicked);
			messageBox.Cancel.Clicked += new GuiEventHandler(messageCancel_Clicked);
			messageCode = Graphics.GetImage("MessageCode");
			messageGestures = Graphics.GetImage("MessageGestures");
			connectingAnimation = (AnimatedImage)Graphics.Get("Connecting");

			// Letters drawn with the mouse leave a line of particles.
			particleSystem = new ParticleSystem2d(GameData.GestureParticles);
			particleSystem.Affectors.Add(new FadeAffector());
			particleSystem.Texture = Graphics.GetTexture("Particle");

			Particle2d lineEmitterParticle = new Particle2d();
			lineEmitterParticle.LifeTime = 1f;
			lineEmitter = new LineEmitter(lineEmitterParticle);
			lineEmitter.ParticleCount = GameData.GestureEmitterCount;
			lineEmitter.TimeBased = true;
			// Stays off until OnRender has seen a drag with at least two accepted points, so a
			// plain click draws no line.
			lineEmitter.Enabled = false;
			particleSystem.Emitters.Add(lineEmitter);

			// The DateTime.Now stamp, together with the score, is what InitHiscore uses to pick
			// out the player's row and draw it in bold orange.
			currentEntry = new HiscoreEntry(GameData.PlayerName, score, DateTime.Now);
			currentEntry.GameMode = gameMode;
			// Param1 carries the player path; InitHiscore uses it to fetch the row's player icon.
			currentEntry.Param1 = game.CurrentPlayer.Path;

			// The order matters. LoadHiscore fills and pads the list, AddHiscore inserts the entry
			// and gives the row index (or -1), and InitHiscore needs that index to focus the name
			// box.
			LoadHiscore();
			placement = AddHiscore(currentEntry);
			InitHiscore();
			manager.Add(textGroup);
		}

		/// <summary>
		/// Loads the gestures.
		/// </summary>
		/// <param name="path">
		/// The path in the stickman file system. <see cref="System.String"/>
		/// </param>
		protected void LoadGestures(string path)
		{
			// The file must deserialize to a Gesture array; any other content makes this cast
			// throw.
			Gesture[] letterArray = (Gesture[])XmlSerializeCodec.Load(path);
			letters.AddRange(letterArray);
		}

		/// <summary>
		/// Calculates the 2d.
		/// </summary>
		/// <returns>
		/// The 2d. <see cref="Vector2"/>
		/// </returns>
		/// <param name="vec">
		/// Vector. <see cref="Vector2"/>
		/// </param>
		/// <param name="offset">
		/// Offset. <see cref="Vector2"/>
		/// </param>
		private Vector2 Calc2d(Vector2 vec, Vector2 offset)
		{
			// Maps a 0..1 position to -1..1 with Y flipped for the particle space. For example,
			// (0.75, 0.25) with a zero offset gives ((0.25)*2, -(-0.25)*2) = (0.5, 0.5).
			return new Vector2((vec.X + offset.X - 0.5f) * 2f, -(vec.Y + offset.Y - 0.5f) * 2f);
		}

		/// <summary>
		/// Called when this state is redrawn.
		/// </summary>
		/// <param name="deltaTime">
		/// Time elapsed since previous state. <see cref="System.Single"/>
		/// </param>
		public void OnRender(float deltaTime)
		{
            // Check if we have an async operation and if it is completed.
            while (highscoreQueue.Count != 0)
            {
                // Callbacks queued by asyncFinished run here, one after another, so they change
                // the GUI and the actions only during the render pass.
                AsyncItem item = (AsyncItem)highscoreQueue.Dequeue();
                item.Callback(item.Result);
            }

			// Be sure to render messagebox last , because we don't want the highscores to blink...
			if (messageBox.Visible)
				messageBox.OnRender(deltaTime);

			if (currentName != null)
			{
				// Pulses the player's row between alpha 0.5 and 1.0. With TotalTime at 100 the
				// sine is sin(0.5π) = 1, so k = 1. At 300 it is sin(1.5π) = -1, so k = 0.5.
				float k = (float)(0.75f + 0.25f * Math.Sin(Engine.Instance.TotalTime * 5 * Math.PI / 1000));
				// Once the server list is shown, the row stops pulsing.
				if (online) k = 1f;
				currentName.Alpha = k;
				currentScore.Alpha = k;
			}

			// Check if we made a gesture.
			IMouse mouse = game.Mouse;
			// While the left button is held, each point the builder accepts moves the emitter
			// segment forward, from the previous point to the new one.
			if (mouse.IsDown(MouseButton.Left))
			{
				Vector2 point = mouse.Position.Vector2;
				if (gestureBuilder.AddPoint(point, deltaTime))
				{
					lineEmitter.Start = lineEmitter.End;
					lineEmitter.End = new Vector3(Calc2d(point, Vector2.Zero));
					// Needs at least two points, so the first segment is never drawn from the
					// emitter's earlier end position; a zero-length segment is also skipped.
					lineEmitter.Enabled = (gestureBuilder.Count > 1 && lineEmitter.Start != lineEmitter.End);
				}
			}
			else
			{
				lineEmitter.Enabled = false;
			}

			// Advancing the actions can fire the 20-unit connecting or sending action's
			// SimpleFinished, which reports a failed connection.
			actionManager.Update(deltaTime);

			// Render states are set after the GUI draws, so that the particle line draws over it
			// without depth testing or culling and blends by source alpha.
			Device.Clear(ClearFlags.Target);
			GuiManager.Instance.OnRender(deltaTime);
			Purple.Graphics.States.CullModeState.Apply(CullMode.None);
			Purple.Graphics.States.ZBufferState.Apply(false, Compare.Always, false);
			Purple.Graphics.States.TextureFilterState.Apply(0, TextureFilter.Linear, TextureFilter.Linear, TextureFilter.Linear);
			Purple.Graphics.States.AlphaState.Apply(true, Blend.SourceAlpha, Blend.InverseSourceAlpha);

			// The particle system is updated here every frame, so the line keeps fading even after
			// the button is released.
			particleSystem.Update(deltaTime);
			Effect.Render(particleSystem.Effect, particleSystem);
		}

		/// <summary>
		/// Called when a key stroke is being made.
		/// </summary>
		/// <param name="key">
		/// The key. <see cref="Key"/>
		/// </param>
		/// <param name="pressed">
		/// If pressed. <see cref="System.Boolean"/>
		/// </param>
		public void OnKey(Key key, bool pressed)
		{
		}

		/// <summary>
		/// Called when a character is being 'typed':D
		/// </summary>
		/// <param name="keyChar">
		/// The key that was stroke:D
		/// </param>
		public void OnChar(char keyChar)
		{
			// With the box hidden, characters only reach the GUI when the player has a ranked row,
			// that is, when currentName was set.
			if (!messageBox.Visible)
			{
				if (currentName != null)
				{
					// Can only remove current text
					if ((keyChar == (char)Keys.Back && currentName.Text.Equals(GameData.PlayerName) && !online))
					{
						// The first Backspace on the stored default name clears it whole rather
						// than removing one letter. It applies only offline and only while the
						// text still equals GameData.PlayerName.
						currentName.Text = "";
						currentName.Update(Color.Empty);
						return;
					}
					GuiManager.Instance.OnChar(keyChar);
				}
			}
			else if (enterCode)
			{
				// In code mode, enteredCode and the end of the message text are edited together.
				// The code is appended after the ConnectingSucceeded line, so trimming the last
				// text character removes the last code character.
				if (keyChar == (char)Keys.Back)
				{
					if (enteredCode.Length > 0)
					{
						enteredCode = enteredCode.Substring(0, enteredCode.Length - 1);
						messageBox.Text.Text = messageBox.Text.Text.Substring(0, messageBox.Text.Text.Length - 1);
					}
				}
				else if (enteredCode.Length < 4)
				{
					enteredCode += keyChar;
					messageBox.Text.Text += keyChar;
				}
				messageBox.Text.Update(Color.Empty);

				// Only Ok if all letters entered is true
				if (messageCode.Visible)
				{
					// Ok is offered only while the code prompt is shown and exactly four
					// characters are entered; deleting one hides it again.
					messageBox.Ok.Visible = (enteredCode.Length == 4);
					messageBox.Ok.Enabled = (enteredCode.Length == 4);
				}
			}
		}

		/// <summary>
		/// Called when a mouse event happens.
		/// </summary>
		/// <remarks>
		/// Position(0.0 - 1.0)
		/// </remarks>
		/// <param name="position">
		/// The position. <see cref="Vector3"/>
		/// </param>
		/// <param name="button">
		/// The button. <see cref="MouseButton"/>
		/// </param>
		/// <param name="pressed">
		/// If pressed. <see cref="System.Boolean"/>
		/// </param>
		public void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
			// If clicked with left mouse button then start recording the gestures.
			if (button == MouseButton.Left && pressed == true)
				gestureBuilder.Reset();
			else if (button == MouseButton.Left && pressed == false && gestureBuilder.PathLength > 0.015f)
			{
				// A release counts as a gesture only after a path longer than 0.015 in 0..1 screen
				// units, so ordinary button clicks are not read as letters.
				gestureBuilder.Fill(gesture);
				Gesture letter = letters.Match(gesture);
				// The gesture names Back and Shift are commands; any other non-empty name is typed
				// as its first character.
				if (letter.Name == "Back")
					OnChar((char)Keys.Back);
				else if (letter.Name == "Shift")
				{
					// Shift starts true, so a gesture's first character is used as it is; after a
					// toggle it is lowered with Char.ToLower.
					shift = !shift;
					if (shiftImage != null)
						shiftImage.Visible = shift;
				}
				else if (letter.Name != "")
				{
					char keyChar = letter.Name[0];
					if (!shift)
						keyChar = Char.ToLower(keyChar);
					// Sent through OnChar, so drawn letters follow the same name-editing and
					// code-entry rules as typed ones.
					OnChar(keyChar);
				}
			}

			// While the message box is visible it takes all mouse input, so the buttons behind it
			// cannot be clicked.
			if (messageBox.Visible)
				messageBox.OnMouse(position, button, pressed);
			else
				GuiManager.Instance.OnMouse(position, button, pressed);
		}

		/// <summary>
		/// Called before state is closed. 
		/// </summary>
		public void OnClose()
		{
            // Dropping the service and any queued results means no callback runs after this state
            // has closed.
            if (highscoreService != null)
            {
                highscoreService.Dispose();
                highscoreQueue.Clear();
            }
            highscoreService = null;

            // Forget all the hi scores.
            Graphics.Unload("data/gfxHiscore.pr");
            // Also removes the text group and the buttons that OnInit added to the shared manager.
            GuiManager.Instance.Clear();
            highscoreQueue.Clear();
		}

		#region hiscore_xml

		/// <summary>
		/// Loads hiscore.
		/// </summary>
		private void LoadHiscore()
		{
			entries.Clear();

			// The encrypted file lives on the write file system and is opened through
			// GameData.OpenEncrypted, the counterpart of GameData.SaveSecure in SaveHiscore.
			if (GameData.WriteFileSystem.Exists(hiscoreFile + ".enc"))
			{
				using (Stream hiscoreStream = GameData.OpenEncrypted(GameData.WriteFileSystem, hiscoreFile + ".enc"))
				{
					HiscoreEntry[] hiscore = (HiscoreEntry[])XmlSerializeCodec.Load(hiscoreStream);
					for (int i = 0; i < hiscore.Length; i++)
						entries.Add(hiscore[i]);
				}
			}

			// Pads the list to ten rows with score-0 dummies. Their DateTime ticks equal their
			// index: with 7 loaded entries the dummies get ticks 7, 8 and 9. A longer list is kept
			// as it is.
			while (entries.Count < 10)
			{
				HiscoreEntry entry = new HiscoreEntry(Texts.Instance["Dummy"], 0, new DateTime(entries.Count));
				// An empty Param1 keeps InitHiscore from looking up an icon for dummy rows.
				entry.Param1 = "";
				entries.Add(entry);
			}
		}

		/// <summary>
		/// Loads a hiscore XML from a string.
		/// </summary>
		/// <param name="hiscore">The XML as a serialized byte array.</param>
		private void LoadHiscoreString(string hiscore)
		{
			entries.Clear();
			// The server's Hiscore attribute is Base64 text of an XML-serialized HiscoreEntry
			// array; malformed input throws from here to the caller.
			MemoryStream stream = new MemoryStream(Convert.FromBase64String(hiscore));
			XmlSerializer serializer = new XmlSerializer(typeof(HiscoreEntry[]));
			HiscoreEntry[] array = (HiscoreEntry[])serializer.Deserialize(stream);
			for (int i = 0; i < array.Length; i++)
				entries.Add(array[i]);

			// Pads the list the same way as LoadHiscore, so the screen always has at least ten
			// rows.
			while (entries.Count < 10)
			{
				HiscoreEntry entry = new HiscoreEntry(Texts.Instance["Dummy"], 0, new DateTime(entries.Count));
				entry.Param1 = "";
				entries.Add(entry);
			}
		}

		/// <summary>
		/// Save Hiscore from the list of available hiscores.
		/// </summary>
		private void SaveHiscore()
		{
			try
			{
				// Copied into a typed array because LoadHiscore casts the loaded data back to
				// HiscoreEntry[].
				HiscoreEntry[] est = new HiscoreEntry[entries.Count];
				entries.CopyTo(est, 0);

				MemoryStream output = new MemoryStream();
				XmlSerializeCodec.Save(est, output);
				// Written with a .enc suffix, which LoadHiscore checks for and opens with
				// GameData.OpenEncrypted.
				GameData.SaveSecure(hiscoreFile + ".enc", output);
			}
			catch (Exception e)
			{
				// A failed save is only logged, and leaving the screen goes on.
				Log.Warning("Couldn't save Hiscore: " + hiscoreFile + Environment.NewLine + e.ToString());
			}
		}

		/// <summary>
		/// Add an entry to the hiscore list.
		/// </summary>
		/// <param name="entry">Entry to be added.</param>
		/// <returns>placement of the hi score..</returns>
		private int AddHiscore(HiscoreEntry entry)
		{
			// The StickMan player never enters the list; -1 means no editable row and no alphabet
			// help.
			if (game.CurrentPlayer == game.StickMan)
				return -1;

			// Insert and then drop the last row keeps the length unchanged. With scores 900, 700,
			// 500 and so on, a new 600 gets rank 2 and pushes 500 down.
			int rank = GetRank(entry);
			if (rank != -1)
			{
				entries.Insert(rank, entry);
				entries.RemoveAt(entries.Count - 1);
			}

			return rank;
		}

		/// <summary>
		/// Gets the rank/placement of entry.
		/// </summary>
		/// <returns>Placement of the hi score compated to the other hi scores.</returns>
		/// <param name='entry'>
		/// Entry to be in hiscore list.
		/// </param>
		private int GetRank(HiscoreEntry entry)
		{
			// Expects the list in descending order. A strict comparison puts a new score after
			// equal ones, and a score that beats no row returns -1.
			for (int i = 0; i < entries.Count; i++)
			{
				if (((HiscoreEntry)entries[i]).Score < entry.Score)
					return i;
			}

			return -1;
		}

		#endregion hiscore_xml

		/// <summary>
		/// Initializes the hiscore. And add a GuiText/ GuiTextBox etc to textGroup.
		/// </summary>
		private void InitHiscore()
		{
			// Rebuilds all rows from scratch; requestHighscoreCallback calls this again after
			// loading the server list.
			textGroup.Clear();
			int color = Color.Red;

			// Create new textboxes and texts for graphically displaying the hiscores.
			Font font = new Font("Arial", 22), font2 = new Font("Arial", 22), font3 = new Font("Arial", 22);
			Font fontlowerCase = new Font("Arial", 22), font2lowerCase = new Font("Arial", 22), font3lowerCase = new Font("Arial", 22);
			Font fontYou = new Font("Arial", 22, System.Drawing.FontStyle.Bold), font2You = new Font("Arial", 22, System.Drawing.FontStyle.Bold),
				font3You = new Font("Arial", 22, System.Drawing.FontStyle.Bold);

			float distH = 0.078f;
			float distV = 0.13f;
			for (int i = 0; i < entries.Count; i++)
			{
				HiscoreEntry entry = (HiscoreEntry)entries[i];

				// Select fonts based on if hi score or own score.
				font = fontlowerCase;
				font2 = font2lowerCase;
				color = Color.Red;

				if (entry.Score == currentEntry.Score && entry.timeValue == currentEntry.timeValue)
				{
					font = fontYou;
					font2 = font2You;
					color = Color.From(255, 255, 128, 0);
				}

				// Position.
				GuiTextBox name = new GuiTextBox(256, 40, font, color);
				// Names are limited to 10 characters.
				name.MaxLength = 10;
				// Rows start at 0.13 and step by 0.078, so the tenth row (i = 9) sits at 0.832.
				name.Position = new Vector2(0.155f, distV + i * distH);
				name.Text = entry.Name;
				name.OutlineColor = Color.Black;
				name.Update(Color.Empty);
				textGroup.Add(name);

				// Position.
				GuiText score = new GuiText(256, 32, font2, color);
				score.Position = new Vector2(0.372f, distV + i * distH);
				score.Text = entry.Score.ToString();
				score.OutlineColor = Color.Black;
				score.Update(Color.Empty);
				textGroup.Add(score);

				// Only the placement row is kept and focused, so typed characters go to that name
				// box and its pulse is driven by OnRender.
				if (this.placement == i)
				{
					currentName = name;
					currentScore = score;
					GuiManager.Instance.FocusElement = currentName;
				}

				if (entry.Param1 != "")
				{
            		// Only rows with a player path get an icon, and only if GetPlayerIcon finds
            		// one.
            		ITexture2d icon = Boxer.GetPlayerIcon(entry.Param1.ToString());
					if (icon != null)
					{
						Purple.Graphics.Gui.Image image = new Purple.Graphics.Gui.Image(icon);
						// Position.
						image.Position = new Vector2(0.578f, distV + i * distH);
						textGroup.Add(image);
					}
				}
			}

			yourScore = new GuiText(256, 64, new Font("Arial", 24, System.Drawing.FontStyle.Bold), Color.Black);
			yourScore.TextAnchor = Anchor.Centered;
			yourScore.Position = new Vector2(0.69f, 0.55f);
			// Shows currentEntry's score; once online, that is the server's entry whenever the
			// player's row was found.
			yourScore.Text = currentEntry.Score.ToString();
			yourScore.Update();
			textGroup.Add(yourScore);

			// The alphabet and shift help images appear only for a ranked offline entry; OnMouse
			// toggles shiftImage.
			if (placement != -1 && !online)
			{
				alphabet = Graphics.GetImage("Alphabet");
				textGroup.Add(alphabet);

				shiftImage = Graphics.GetImage("Shift");
				textGroup.Add(shiftImage);
			}
		}

		/// <summary>
		/// Exit_s the clicked.
		/// </summary>
		/// <param name="element">
		/// The sender. <see cref="IGuiElement"/>
		/// </param>
		private void exit_Clicked(IGuiElement element)
		{
			// Save runs before the state switch, so the typed name is written to the list before
			// the screen is left.
			Save();
			game.SwitchState(new MenuState(game));
		}
		
		/// <summary>
		/// Saves the current entry into heisco file.
		/// </summary>
		private void Save()
		{
			// Save new name and heisocre.
			if (placement != -1 && !online)
			{
				// Reads the name from the textbox, since the player may have changed it after the
				// entry was inserted; the name is also kept as the new default.
				GameData.PlayerName = currentName.Text;
				HiscoreEntry entry = currentEntry;
				entry.Name = currentName.Text;
				// Writes the named entry into its row, and then the whole list goes to disk.
				entries[placement] = entry;
				SaveHiscore();
			}
		}

		/// <summary>
		/// Internet_s the clicked.
		/// </summary>
		/// <param name="source">
		/// A <see cref="IGuiElement"/>
		/// </param>
		private void internet_Clicked(IGuiElement source)
		{
			// The same button opens the box and starts connecting, or closes it and drops the
			// connection.
			if (!messageBox.Visible)
				ShowMessageBox();
			else
				HideMessageBox();
		}

		/// <summary>
		/// Shows the message box.
		/// </summary>
		public void ShowMessageBox()
		{
			messageBox.Show(actionManager);
			// Both code prompts stay hidden until connectCallback reports success.
			messageCode.Visible = false;
			messageGestures.Visible = false;
			Connecting();
		}

		/// <summary>
		/// Hides the message box.
		/// </summary>
		public void HideMessageBox()
		{
            // Disposing the service and clearing the queue keeps a late reply from being handled
            // after the box has closed.
            if (highscoreService != null)
            {
                highscoreService.Dispose();
                highscoreQueue.Clear();
            }
            highscoreService = null;
			// Removing the connecting action stops its timeout from reporting a failure later.
			actionManager.Remove(connecting);
			messageBox.Hide(actionManager);
		}

		/// <summary>
		/// Messages the cancel_s the clicked.
		/// </summary>
		/// <param name="source">
		/// A <see cref="IGuiElement"/>
		/// </param>
		private void messageCancel_Clicked(IGuiElement source)
		{
			// Leaves code mode, so characters go back to the name box.
			enterCode = false;
			HideMessageBox();
			letters = new Gestures();
			LoadGestures("data/letters.gestures");
		}

		/// <summary>
		/// Animates the connection progress.
		/// </summary>
		/// <param name="t">
		/// Time. <see cref="System.Single"/>
		/// </param>
		private void connecting_OnSimpleUpdate(float t)
		{
			// The action time is scaled by 80 to choose a frame, so t = 0.5 shows frame 40.
			connectingAnimation.Frame = (int)(t * 20 * 4);
		}

		/// <summary>
		/// Start retrieving of hi score.
		/// </summary>
		/// <param name="source">
		/// A <see cref="IGuiElement"/>
		/// </param>
		private void messageOk_Clicked(IGuiElement source)
		{
			// Ok and both prompts are hidden until the next step decides whether to show them
			// again.
			enterCode = false;
			messageBox.Ok.Visible = false;
			messageBox.Ok.Enabled = false;
			messageCode.Visible = false;
			messageGestures.Visible = false;

			// An empty code means Ok came from a failure message, so it starts a new connection
			// instead of sending.
			if (enteredCode == "")
			{
				Connecting();
				return;
			}
			SendingHiscore(true);
		}

		/// <summary>
		/// Retrieve hi scores.
		/// </summary>
		/// <param name="addScore">
		/// A <see cref="System.Boolean"/> 
		/// </param>
		private void SendingHiscore(bool addScore)
		{
			// The message box switches from the code prompt to the retrieving text.
			messageBox.Text.Text = Texts.Instance["ConnectingSucceeded"] + Environment.NewLine;
			messageBox.Text.Text += Texts.Instance["RetrievingHiscore"];
			messageBox.Text.Update(Color.Empty);
			string name = "";
			if (currentName != null)
				name = currentName.Text;

			// The same Player default is used in requestHighscoreCallback to find the player's row
			// in the server list, so the two must match.
			if (name == "")
				name = "Player";

			// With addScore false, the score field itself is set to 0 before the packet is built.
			if (!addScore)
				score = 0;

			// The packet carries score, name, player path, the four-letter code and mode. It is
			// Triple DES encrypted with the key and IV from connectCallback, so LoadPacket must
			// have run first.
			XmlElement packet = CreatePacket();
			packet.SetAttribute("Score", score.ToString());
			packet.SetAttribute("Name", name);
			packet.SetAttribute("Param1", game.CurrentPlayer.Path);
			packet.SetAttribute("Code", enteredCode);
			packet.SetAttribute("GameMode", gameMode);

			// The hiscore is sent and updated at the same time
			highscoreService.BeginRequestAndUpdateHighscore(guid, Encrypt(key, iv, packet.OuterXml), asyncFinished,
				new AsyncItem(requestHighscoreCallback, null));

			// Clearing the code means that an Ok after a failed send leads through
			// messageOk_Clicked to a fresh Connecting.
			enteredCode = "";

			// Remove connecting animation and add new one.
			if (actionManager.Contains(sendingHiscore))
				actionManager.Remove(sendingHiscore);

			// Replaces any earlier sending action. If no reply removes it first, its
			// SimpleFinished shows the sending-failed message.
			sendingHiscore = new Purple.Actions.Action("Connection", 20.0f);
			sendingHiscore.OnSimpleUpdate += new SimpleActionUpdateHandler(connecting_OnSimpleUpdate);
			sendingHiscore.SimpleFinished += new SimpleActionHandler(sendingHiscore_SimpleFinished);
			actionManager.Add(sendingHiscore);
		}

		/// <summary>
		/// Encrypt the data string.
		/// </summary>
		/// <param name='key'>
		/// The key for Triple DES encrypting.
		/// </param>
		/// <param name='iv'>
		/// The init vector for Triple DES encrypting.
		/// </param>
		/// <param name='xml'>
		/// The data string.
		/// </param>
		/// <returns>
		/// The Triple DES encrypted data.
		/// </returns>
		private byte[] Encrypt(byte[] key, byte[] iv, string xml)
		{
			// Uses the key and IV from LoadPacket with the provider's default settings.
			SymmetricAlgorithm crypt = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
			ICryptoTransform transform = crypt.CreateEncryptor(key, iv);
			// ASCII encoding turns any non-ASCII character, for example in the name, into a
			// question mark.
			byte[] data = new ASCIIEncoding().GetBytes(xml);
			return transform.TransformFinalBlock(data, 0, data.Length);
		}
		
		/// <summary>
		/// Loads the packet from the ConnectPacket either from message 1 or message 2 from the game server.
		/// </summary>
		/// <returns>
		/// The data from the server. Null on error.
		/// </returns>
		/// <param name='cp'>
		/// packet from the server. 
		/// </param>
		private XmlElement LoadPacket(ConnectPacket cp)
		{
			// A reply with no Key yields null, which connectCallback handles in the same way as a
			// timeout.
			if (cp.Key == null)
				return null;
			byte[] encryptedKey = Convert.FromBase64String(cp.Key);
			byte[] encryptedIv = Convert.FromBase64String(cp.IV);

			// Decrypts with the private half of the RSA key made in Connecting; false selects
			// PKCS#1 v1.5 padding. The key and IV are kept in fields for the later Encrypt and
			// Decrypt calls.
			key = rsa.Decrypt(encryptedKey, false);
			iv = rsa.Decrypt(encryptedIv, false);
			return Decrypt(cp.Packet);
		}
		
		/// <summary>
		/// Decrypt the data using Triple DES.
		/// </summary>
		/// <param name='data'>
		/// data to be decrypted(encrypted with Triple DES before hand).
		/// </param>
		/// <returns>
		/// The decrypted data.
		/// </returns>
		private XmlElement Decrypt(byte[] data)
		{
			// Null data yields null, which requestHighscoreCallback reports as a failed send.
			if (data == null)
				return null;
			SymmetricAlgorithm crypt = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
			ICryptoTransform transform = crypt.CreateDecryptor(key, iv);
			byte[] decrypted = transform.TransformFinalBlock(data, 0, data.Length);
			// The decrypted bytes are read as ASCII XML and parsed by LoadPacket(string).
			string str = new ASCIIEncoding().GetString(decrypted);
			return LoadPacket(str);
		}
		
		/// <summary>
		/// Loads the XML from string and find the packet parent.
		/// </summary>
		/// <returns>
		/// The packet.
		/// </returns>
		/// <param name='incoming'>
		/// Incoming string to parse as XML.
		/// </param>
		private XmlElement LoadPacket(string incoming)
		{
			// An empty string yields null rather than a parse error.
			if (incoming == "")
				return null;
			XmlDocument doc = new XmlDocument();
			// With no resolver, the parser fetches no external DTDs or entities.
			doc.XmlResolver = null;
			doc.LoadXml(incoming);
			// Returns the root Packet element, or null if the root has another name.
			return doc["Packet"];
		}
		
		/// <summary>
		/// Creates the packet that should be sent to the server.
		/// </summary>
		/// <returns>
		/// The packet.
		/// </returns>
		private XmlElement CreatePacket()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement packet = doc.CreateElement("Packet");
			// The element becomes the document root, so its OuterXml is a complete Packet element.
			doc.AppendChild(packet);

			return packet;
		}

		/// <summary>
		/// Connecting this instance.
		/// </summary>
		/// <remarks>
		/// Starts the web service connection and sends the RSA client key together with
		/// version, signature, language and game mode to the server.
		/// </remarks>
		private void Connecting()
		{
			// Ok stays hidden while connecting; only a failure message shows it again.
			messageBox.Ok.Enabled = false;
			messageBox.Ok.Visible = false;

			messageBox.Text.Text = Texts.Instance["Connecting"];
			messageBox.Text.Update(Color.Empty);

			// Restarts the connecting action so that its timeout counts from this attempt.
			if (actionManager.Contains(connecting))
				actionManager.Remove(connecting);

			connecting = new Purple.Actions.Action("Connection", 20.0f);
			connecting.OnSimpleUpdate += new SimpleActionUpdateHandler(connecting_OnSimpleUpdate);
			connecting.SimpleFinished += new SimpleActionHandler(connecting_SimpleFinished);
			actionManager.Add(connecting);
			
			// Making connection.
			// Create RSA key.
			rsa = new RSACryptoServiceProvider();
			// Send client key on string form, to server
			string clientKey = rsa.ToXmlString(false);

			// Connect packet.
			XmlElement packet = CreatePacket();
			// Only the public key goes out (ToXmlString(false)); the private key stays in rsa for
			// LoadPacket.
			packet.SetAttribute("ClientKey", clientKey);
			packet.SetAttribute("Version", GameData.Version.ToString());
			// The signature is the Base64 public key token of the running assembly.
			packet.SetAttribute("Signature", Convert.ToBase64String(System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken()));
			packet.SetAttribute("Language", GameData.Language);
			packet.SetAttribute("GameMode", gameMode);
			packet.SetAttribute("PacketGuid", GameData.PackageGuid.ToString());
            
            // Any earlier service is disposed and its queued results dropped, so an old reply
            // cannot be taken as the answer to this attempt.
            if (highscoreService != null)
            {
                highscoreService.Dispose();
                highscoreQueue.Clear();
                highscoreService = null;
            }

            // Create new connection.
			highscoreService = new Service();
            // Completion goes through asyncFinished, and connectCallback then runs from OnRender.
            highscoreService.BeginConnect(packet.OuterXml, asyncFinished, new AsyncItem(connectCallback, null));
		}

        private void asyncFinished(IAsyncResult result)
        {
            // May run on whatever thread completes the call, so it only records the result and
            // queues the item for OnRender.
            if (result.IsCompleted)
            {
                AsyncItem item = (AsyncItem)result.AsyncState;
                item.Result = result;
                highscoreQueue.Enqueue(item);
            }
        }

        /// <summary>
        /// Called when the connection to the hiscore server is done.
        /// </summary>
        /// <remarks>
        /// Takes the Triple DES key from the server's answer and lets the player enter the code.
        /// </remarks>
        private void connectCallback(IAsyncResult result)
        {
            // The action is removed first, so its timeout cannot report a failure after a reply
            // has arrived.
            if (result.IsCompleted)
            {
                XmlElement serviceData = null;

                if (actionManager.Contains(connecting))
                    actionManager.Remove(connecting);

                try
                {
                    // Exceptions from EndConnect, decoding or parsing are only logged and lead to
                    // the same failure path as a null packet.
                    serviceData = LoadPacket(highscoreService.EndConnect(result));
                }
                catch (Exception ex)
                {
                    Log.Spam(ex.ToString());
                }

                if (serviceData == null)
                {
                    // Shows the generic failure text with Ok enabled, so the player can retry.
                    connecting_SimpleFinished();
                    return;
                }

                if (serviceData.HasAttribute("ErrorMessage"))
                {
                    // A server error is shown without Ok, so the player can only cancel.
                    ConnectingFailed(serviceData.GetAttribute("ErrorMessage"), false);
                    return;
                }

                // The typed code is appended to the text; Ok sends the score once it is complete.
                enterCode = true;
                // Starts the code empty, so OnChar appends it directly after the success line.
                enteredCode = "";
                messageBox.Text.Text = Texts.Instance["ConnectingSucceeded"] + Environment.NewLine;
                messageBox.Text.Update(Color.Empty);
                messageCode.Visible = true;
                messageGestures.Visible = true;
            }
        }

        /// <summary>
        /// Called when the hiscore request is done.
        /// </summary>
        /// <remarks>
        /// Shows the online hiscore list returned by the server.
        /// </remarks>
        private void requestHighscoreCallback(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                XmlElement serviceData = null;

                // As in connectCallback, the reply cancels the pending timeout before it is
                // handled.
                if (actionManager.Contains(sendingHiscore))
                    actionManager.Remove(sendingHiscore);

                try
                {
                    // Decrypt uses the key and IV from the connect step; any failure is logged and
                    // treated as a failed send.
                    serviceData = Decrypt(highscoreService.EndRequestAndUpdateHighscore(result));
                }
                catch (Exception ex)
                {
                    Log.Spam(ex.ToString());
                }

                if (serviceData == null)
                {
                    sendingHiscore_SimpleFinished();
                    return;
                }

                if (serviceData.HasAttribute("ErrorMessage"))
                {
                    ConnectingFailed(serviceData.GetAttribute("ErrorMessage"), false);
                    return;
                }

                actionManager.Remove(sendingHiscore);

                // The attribute is read before HideMessageBox disposes the service.
                string hiscore = serviceData.GetAttribute("Hiscore");
                HideMessageBox();
                // Save must come before online is set, because it only writes while offline; the
                // local list is stored with the typed name before it is replaced.
                Save();

                // From here on, Save stops writing, the name row stops pulsing, the Backspace
                // clear is off, and InitHiscore adds no alphabet help.
                online = true;
                Graphics.GetImage("HiscoreScreen").Quad.Texture = Graphics.GetTexture("OnlineScreen");
                internet.Visible = false;
                internet.Enabled = false;

                if (alphabet != null)
                    alphabet.Visible = false;

                // The server list replaces the local one in memory only; nothing here saves it to
                // disk.
                LoadHiscoreString(hiscore);

                // Get placement in hiscore.
                string name = "";
                if (currentName != null)
                    name = currentName.Text;

                if (name == "")
                    name = "Player";

                // Finds the player's row by name and score; the loop does not stop, so the last
                // match wins.
                placement = -1;
                for (int i = 0; i < entries.Count; i++)
                {
                    HiscoreEntry entry = (HiscoreEntry)entries[i];
                    if (entry.Name == name && entry.Score == score)
                        placement = i;
                }

                // Adopting the server's entry lets InitHiscore match its timeValue and highlight
                // that row.
                if (placement != -1)
                    currentEntry = (HiscoreEntry)entries[placement];

                InitHiscore();
                // Undoes the focus that InitHiscore gave the player's row, so typing no longer
                // edits names.
                GuiManager.Instance.FocusElement = null;
            }
		}

		/// <summary>
		/// Connecting have failed.
		/// </summary>
		/// <param name="text">
		/// Text to be shown in messagebox.
		/// </param>
		/// <param name="enableOk">
		/// If ok button should be enabled.
		/// </param>
		private void ConnectingFailed(string text, bool enableOk)
		{
			// Aborts the pending call before showing the text.
			highscoreService.Abort();
			messageBox.Text.Text = text;

			// Ok appears only when a retry makes sense; it is hidden for server-sent error
			// messages.
			if (enableOk)
			{
				messageBox.Ok.Enabled = true;
				messageBox.Ok.Visible = true;
			}

			messageBox.Text.Update(Color.Empty);
			// The progress animation switches to the failure image.
			connectingAnimation.Quad.Texture = Graphics.GetTexture("Connection_Failed");
		}

		/// <summary>
		/// Connection failed. Show messagebox.
		/// </summary>
		private void connecting_SimpleFinished()
		{
			// Runs both as the connecting action's timeout and for an empty reply in
			// connectCallback; Ok with an empty code then reconnects.
			ConnectingFailed(Texts.Instance["ConnectingFailed"] + Environment.NewLine +
				Texts.Instance["ConnectingServerFailed"] + Environment.NewLine +
				Texts.Instance["TryAgain"], true);
		}
		
		/// <summary>
		/// Sending hi score is done....
		/// </summary>
		private void sendingHiscore_SimpleFinished()
		{
			// Runs on the sending action's timeout or on an undecodable reply; the pending call is
			// aborted first.
			highscoreService.Abort();

			messageBox.Text.Text = Texts.Instance["ConnectingSucceeded"] + Environment.NewLine + Texts.Instance["SendingHiscoreFailed"] +
				Environment.NewLine + Texts.Instance["TryAgain"];
			messageBox.Ok.Enabled = true;
			messageBox.Ok.Visible = true;
			messageBox.Text.Update(Color.Empty);
			connectingAnimation.Quad.Texture = Graphics.GetTexture("Connection_Failed");

			// The code prompts are hidden because the code was already cleared in SendingHiscore;
			// Ok now leads to a new connection.
			messageGestures.Visible = false;
			messageCode.Visible = false;
		}
	}
}
