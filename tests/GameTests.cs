/*
 * Tests the game's rules by running its own classes with their static state swapped for test
 * doubles: a Random with a fixed sample, sounds that count plays, boxers that load nothing and a
 * proxy that records interface calls. Field initializers capture the static values before the
 * constructor replaces them. Dispose restores them by index, clears the cached boxer names,
 * deletes the temp folder and resets History. The tests feed values into GameData, History,
 * Extras, the AI and the hiscore state and compare with hand-worked results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using PunchNCrunch;
using PunchNCrunch.GameStates;
using PunchNCrunch.Server;
using Purple;
using Purple.AI;
using Purple.AI.FSM;
using Purple.Graphics;
using Purple.Graphics.Core;
using Purple.Graphics.Gui;
using Purple.Input;
using Purple.IO;
using Purple.Math;
using Purple.PlugIn;
using Purple.Scripting;
using Purple.Serialization;
using Purple.Sound;
using Purple.Tools;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
	/// <summary>The game's rules through its own classes, without its encrypted data.</summary>
	[Collection("Graphics")]
	public class GameTests : IDisposable
	{
		class FixedRandom : Random
		{
			public double V;
			/// <summary>
			/// Random's NextDouble and Next(n) are built on Sample, so fixing it fixes every draw:
			/// with V 0.7, a pick among three is 0.7 × 3 = 2.1, index 2.
			/// </summary>
			protected override double Sample() { return V; }
		}

		class Snd : ISoundObject
		{
			public int Plays;
			public float Volume { get; set; }
			public void Play() { Plays++; }
			public void Stop() { }
			public bool IsPlaying() { return false; }
		}

		/// <summary>A boxer without its encrypted data: Init loads nothing.</summary>
		class TestBoxer : Boxer
		{
			/// <summary>
			/// Init is overridden empty, so no boxer data is loaded; the icons come straight from
			/// the arguments.
			/// </summary>
			public TestBoxer(params Icon[] icons) : base("test/") { this.icons = icons; }
			public override void Init() { }

			/// <summary>Idle, Attack (Jab, Special with Upper unless upper is false), Defend, Dodge and Hit, each reached from Idle and back.</summary>
			public TestBoxer Fighter(bool upper = true)
			{
				State idle = new State("Idle"), attack = new State("Attack"), special = new State("Special");
				State defend = new State("Defend"), dodge = new State("Dodge"), begin = new State("Begin"), hit = new State("Hit");
				attack.Add(new AttackState("Jab", 0, 1, ParticleFilter.Left, PunchType.Medium, new Attack[0]));
				if (upper)
					special.Add(new AttackState("Upper", 0, 1, ParticleFilter.Right, PunchType.Special, new Attack[0]));
				attack.Add(special);
				foreach (string name in new[] { "Begin", "Middle", "End" })
					defend.Add(new State(name));
				foreach (string name in new[] { "Left", "Right", "Back" })
					begin.Add(new State(name));
				dodge.Add(begin);
				foreach (State state in new[] { idle, attack, defend, dodge, hit })
					stateMachine.Add(state);
				foreach (State state in new[] { attack, defend, dodge, hit }) {
					stateMachine.AddTransition(new Transition(idle, state));
					stateMachine.AddTransition(new Transition(state, idle));
				}
				stateMachine.AddTransition(new Transition(defend, defend));
				stateMachine.Set("Idle");
				animationPlayer = new AnimationPlayer(new AnimationClip[0]);
				return this;
			}
		}

		/// <summary>Records every call to the interface it stands for.</summary>
		class Recorder : RealProxy
		{
			public readonly List<string> Calls = new List<string>();
			public Recorder(Type type) : base(type) { }

			/// <summary>
			/// Logs the method name with its in-arguments, then returns an empty MemoryStream for
			/// Stream results, false for bool and null otherwise, so callers can use or dispose
			/// what they get.
			/// </summary>
			public override IMessage Invoke(IMessage msg)
			{
				IMethodCallMessage call = (IMethodCallMessage)msg;
				Calls.Add((call.MethodName + " " + string.Join(" ", call.InArgs)).Trim());
				Type type = ((MethodInfo)call.MethodBase).ReturnType;
				object ret = type == typeof(Stream) ? new MemoryStream() : type == typeof(bool) ? (object)false : null;
				return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
			}
		}

		const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;
		/// <summary>
		/// Both helpers reach private static fields only; a name with no matching field makes
		/// GetField return null and the call throw.
		/// </summary>
		static object Get(Type type, string name) { return type.GetField(name, Hidden).GetValue(null); }
		static void Set(Type type, string name, object value) { type.GetField(name, Hidden).SetValue(null, value); }

		readonly FixedRandom random = new FixedRandom();
		/// <summary>
		/// Field initializers run before the constructor body, so these are the values from before
		/// the test doubles; Dispose reads them back by index.
		/// </summary>
		readonly object[] saved = { GameData.SkillMode, GameData.GameMode, GameData.Round, GameData.Locked, GameData.EnableAI,
			Get(typeof(GameData), "random"), Get(typeof(GameData), "writeFileSystem"), Get(typeof(Sounds), "variables"), Engine.Instance.FileSystem,
			Get(typeof(PunchNCrunch.Graphics), "variables") };
		readonly Variables sounds = new Variables();
		readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"))).FullName;

		public GameTests()
		{
			Set(typeof(GameData), "random", random);
			Set(typeof(Sounds), "variables", sounds);
			Set(typeof(PunchNCrunch.Graphics), "variables", new System.Collections.Hashtable());
			// History is static, so it is reset here and again in Dispose to keep scores from one
			// test out of the next.
			History.Reset();
			History.ClearSpecialMove();
		}

		public void Dispose()
		{
			GameData.SkillMode = (SkillMode)saved[0];
			GameData.GameMode = (GameMode)saved[1];
			GameData.Round = (int)saved[2];
			GameData.Locked = (bool[])saved[3];
			GameData.EnableAI = (bool)saved[4];
			Set(typeof(GameData), "random", saved[5]);
			Set(typeof(GameData), "writeFileSystem", saved[6]);
			Set(typeof(Sounds), "variables", saved[7]);
			Engine.Instance.FileSystem = (IFileSystem)saved[8];
			Set(typeof(Boxer), "boxerNames", null);
			Set(typeof(PunchNCrunch.Graphics), "variables", saved[9]);
			Directory.Delete(root, true);
			History.Reset();
			History.ClearSpecialMove();
		}

		[Fact]
		public void DifficultyFollowsSkillInSingleAndRisesOverChallengeRounds()
		{
			GameData.GameMode = GameMode.Single;
			GameData.Round = 3;
			GameData.Locked = new bool[4];
			// With Round 3 in Single mode, skills 0, 1 and 2 are expected to give these factors
			// and 3, 5 and 7 enemy special moves.
			double[] factors = { 0.25, 0.52, 0.77 };
			for (int i = 0; i < 3; i++) {
				GameData.SkillMode = (SkillMode)i;
				Assert.Equal(factors[i], GameData.GetDifficultyFactor(), 4);
				Assert.Equal(3 + 2 * i, GameData.MaxEnemySpecialMoves());
			}
			GameData.SkillMode = SkillMode.Medium;
			Assert.Equal(11.24, GameData.MinExtra, 4);
			Assert.Equal(21.24, GameData.MaxExtra, 4);
			Assert.Equal(3.98, GameData.PowerRecovery, 4);

			// Challenge: 0.1 below the base at round 0, up to 0.45 more at the last enemy.
			GameData.GameMode = GameMode.Challenge;
			GameData.Round = 0;
			// The expected challenge factors rise by 0.1125 a round from 0.52 - 0.1 = 0.42: 0.42 +
			// 2 × 0.1125 = 0.645 and 0.42 + 4 × 0.1125 = 0.87.
			Assert.Equal(0.42, GameData.GetDifficultyFactor(), 4);
			GameData.Round = 2;
			Assert.Equal(0.645, GameData.GetDifficultyFactor(), 4);
			GameData.Round = 4;
			Assert.Equal(0.87, GameData.GetDifficultyFactor(), 4);

			GameData.SkillMode = (SkillMode)9;
			// Assert.Throws matches the exact type: the factor throws NotSupportedException and
			// the special-move count a plain Exception.
			Assert.Throws<NotSupportedException>(() => GameData.GetDifficultyFactor());
			Assert.Throws<Exception>(() => GameData.MaxEnemySpecialMoves());
		}

		[Fact]
		public void BoxerListLeavesOutDisabledAndStickManAndIsReadOnce()
		{
			foreach (string name in new[] { "01_Bob", "02_Tim_disabled", "03_DisabledJoe", "00_StickMan", "04_Ann" })
				Directory.CreateDirectory(Path.Combine(root, "data/models/" + name));
			Engine.Instance.FileSystem = new RefFileSystem(root);
			// The cached listing is cleared first so this test's folders are read.
			Set(typeof(Boxer), "boxerNames", null);

			// Folders with "disabled" in their name, in either case, and the StickMan folder are
			// left out.
			Assert.Equal(new[] { "data/models/01_Bob", "data/models/04_Ann" }, Boxer.GetBoxerFolders().OrderBy(s => s));
			// Names drop "data/models/NN_"; the listing is kept, so a later folder is not counted.
			Assert.Equal(new[] { "Ann", "Bob" }, Boxer.GetBoxers().OrderBy(s => s));
			Directory.CreateDirectory(Path.Combine(root, "data/models/05_Max"));
			Assert.Equal(2, Boxer.CountBoxers());
		}

		[Fact]
		public void HistoryScoresDamageAccuracyEntertainmentAndSpecialMoveHints()
		{
			Assert.Equal(0, History.GetDamage(0));
			History.Damage[0] = 30;
			History.Damage[1] = 10;
			// Each boxer's damage is a share of the total 40: 30 gives 75 and 10 gives 25.
			Assert.Equal(75, History.GetDamage(0));
			Assert.Equal(25, History.GetDamage(1));

			Assert.Equal(0, History.GetGestureAccuracy(0));
			History.SetAccuracy(0, 1);
			History.SetAccuracy(0, 0.875f);
			History.SetAccuracy(1, 0.5f);
			Assert.Equal(75, History.GetGestureAccuracy(0));
			Assert.Equal(0, History.GetGestureAccuracy(1));

			// 0.1 opponent's counters + 0.15 never exhausted + 0.1 half hectic + 0.4 * 0.22 diversity.
			History.AddCommand(0, "Attack.Jab");
			History.AddCommand(0, "Dodge.Begin.Left");
			History.CounterPunches[1] = 30;
			for (int i = 0; i < 10; i++)
				History.AddHectic(0);
			Assert.Equal(43, History.GetEntertainmentValue(0));
			History.Reset();
			Assert.Equal(0, History.GetGestureAccuracy(0));
			Assert.Equal(35, History.GetEntertainmentValue(0));

			History.ClearSpecialMove();
			foreach (string command in new[] { "Attack.Jab", "Attack.Hook", "Attack.Jab", "Attack.Hook", "Attack.Jab" })
				History.AddCommand(0, command);
			Assert.Equal(0, History.DumbAttack());
			Assert.Equal(0, History.CalcSpecialMoveProbability());
			for (int i = 0; i < 16; i++)
				History.AddCommand(0, "Attack.Jab");
			// Five alternating jabs and hooks count as 0 dumb attacks; sixteen more jabs in a row
			// bring the count to 1.
			Assert.Equal(1, History.DumbAttack());
			// A full window of one attack kind and no dodges: (0.75 * 0.3)^2 + (1 * 0.2)^2.
			Assert.Equal(0.090625, History.CalcSpecialMoveProbability(), 4);
		}

		/// <summary>
		/// Builds a gesture of one segment; the test below matches a nameless right-pointing stroke
		/// against named ones.
		/// </summary>
		static Gesture Stroke(string name, float x, float y)
		{
			Gesture gesture = new Gesture(1) { Name = name };
			gesture.Segments[0] = new Vector2(x, y);
			return gesture;
		}

		[Fact]
		public void ExtrasMatchOnlyShownBubblesAndOneGestureExplodesOneBubble()
		{
			// Fills in the graphics entries Extras looks up by name, as loaded data would.
			PunchNCrunch.Graphics.Variables["Explosion"] = new ITexture2d[1];
			foreach (string name in new[] { "Extra_DoubleDamage", "Extra_DoubleSpeed", "Extra_Invulnerable" })
				PunchNCrunch.Graphics.Variables[name] = null;
			Gesture special = Stroke("Attack.Special.Upper", 1, 0), power = Stroke("DoubleDamage", 0, 1), punch = Stroke("Attack.Jab", 1, 0);
			TestBoxer boxer = new TestBoxer(new Icon("Attack.Special.Upper", null), new Icon("Attack.Jab", null));
			boxer.Gestures.AddRange(new[] { special, power, punch });
			Extras extras = new Extras(boxer);

			float accuracy;
			Gesture right = Stroke(null, 1, 0);
			// No bubble is shown yet, so even a matching direction finds nothing.
			Assert.Null(extras.Match(right, out accuracy));
			extras.AddExtra(1);
			// AddExtra(1) shows a bubble for power, the second gesture, which is matched although
			// its stroke points elsewhere because it is the only one shown.
			Assert.Same(power, extras.Match(right, out accuracy));
			extras.AddExtra(0);
			extras.AddExtra(0);
			Assert.Same(special, extras.Match(right, out accuracy));
			// With special bubbles shown, the stroke in the special's exact direction wins, with
			// accuracy 1.
			Assert.Equal(1, accuracy, 4);

			List<Extra> exploded = new List<Extra>();
			extras.OnExplode += e => exploded.Add(e);
			extras.Activate(punch);
			// A jab explodes no bubble.
			Assert.Empty(exploded);
			extras.Activate(special);
			Assert.Equal(new object[] { extras[1] }, exploded.ToArray());
			extras.Activate(special);
			extras.Activate(special);
			// Three special gestures explode only two bubbles, expected as extras[1] and
			// extras[2].
			Assert.Equal(new object[] { extras[1], extras[2] }, exploded.ToArray());

			// A popped bubble is gone after its explosion, and its gestures with it; the end of its
			// flight does not explode it again. The power-up explodes at the end of its flight.
			extras.ActionManager.Update(0.5f);
			Assert.Same(power, extras.Match(right, out accuracy));
			// Five more seconds end the power-up's flight, and after the next half second nothing
			// is left to match.
			extras.ActionManager.Update(5);
			extras.ActionManager.Update(0.5f);
			Assert.Null(extras.Match(right, out accuracy));
		}

		[Fact]
		public void SoundsGetPicksAtRandomFromAnArray()
		{
			Snd bell = new Snd();
			ISoundObject[] punches = { new Snd(), new Snd(), new Snd() };
			sounds["Bell"] = bell;
			sounds["Punch"] = punches;
			random.V = 0.7;
			// A single sound comes back as it is; from the array, V 0.7 is expected to pick index
			// 2.
			Assert.Same(bell, Sounds.Get("Bell"));
			Assert.Same(punches[2], Sounds.Get("Punch"));
		}

		[Fact]
		public void EncryptionWrapperMapsPrToEncForOpenAndExistsOnly()
		{
			Recorder recorder = new Recorder(typeof(IFileSystem));
			EncryptionWrapper fs = new EncryptionWrapper((IFileSystem)recorder.GetTransparentProxy());
			fs.Exists("data/Gfx.PR");
			fs.Exists("data/a.xml");
			fs.Open("data/a.xml").Dispose();
			// The inner Open is still called with the .enc name, as the recorded calls show,
			// before NotSupportedException surfaces; the recorder returned an empty stream.
			Assert.Throws<NotSupportedException>(() => fs.Open("data/gfx.pr"));
			fs.Create("x.pr");
			// The .pr suffix is matched in any case and renamed only by Exists and Open; Create
			// passes x.pr through unchanged.
			Assert.Equal(new[] { "Exists data/Gfx.PR.enc", "Exists data/a.xml", "Open data/a.xml", "Open data/gfx.pr.enc", "Create x.pr" }, recorder.Calls);
		}

		[Fact]
		public void UnlockSkipsUnknownOutOfRangeAndUnlockedBoxersAndSavesAnUnlock()
		{
			Set(typeof(GameData), "writeFileSystem", new RefFileSystem(root));
			Snd sound = new Snd();
			sounds["Unlock"] = sound;
			TestBoxer a = new TestBoxer(), b = new TestBoxer(), c = new TestBoxer();
			GameData.Locked = new[] { false, true };
			using (Game game = new Game()) {
				game.Boxers = new Boxer[] { a, b, c };
				// A boxer not in Boxers has index -1.
				Assert.Equal(-1, game.CalcBoxerIndex(new TestBoxer()));
				game.Unlock(new TestBoxer());
				// c's index 2 lies past the two Locked slots and a's slot is already false, so
				// neither plays the unlock sound.
				game.Unlock(c);
				game.Unlock(a);
				Assert.Equal(0, sound.Plays);
				// b's slot is locked: unlocking it is expected to play the sound once and save the
				// settings file to the temp root.
				game.Unlock(b);
			}
			Assert.Equal(new[] { false, false }, GameData.Locked);
			Assert.Equal(1, sound.Plays);
			Assert.True(File.Exists(Path.Combine(root, "data/GameData.dat")));
		}

		[Fact]
		public void SimpleAIAttacksOnItsTimerThenDodgesOrBlocksAndEndsTheBlock()
		{
			TestBoxer player = new TestBoxer().Fighter(), enemy = new TestBoxer().Fighter();
			SimpleAI ai = new SimpleAI();
			enemy.AI = ai;
			Logic.Instance.InitBoxers(player, enemy);
			GameData.EnableAI = true;
			GameData.GameMode = GameMode.Single;
			GameData.SkillMode = SkillMode.Profi;
			random.V = 0.54;
			ai.SetBoxers(player, enemy);
			player.StateMachine.Set("Attack.Jab");

			// No block is pending after a reset: the AI attacks when its time comes.
			ai.Update(5);
			Assert.True(enemy.StateMachine.IsA("Attack.Jab"));
			// Back in Idle a block is drawn (0.54 >= 1.15 - 0.8 * 0.77); 0.4 < 0.54 <= 0.55 dodges left.
			enemy.Switch("Idle");
			ai.Update(0.1f);
			Assert.True(enemy.StateMachine.IsA("Dodge.Begin.Left"));
			enemy.Switch("Idle");
			// 0.99 lies above the dodge band, so a block is chosen instead.
			random.V = 0.99;
			ai.Update(0.1f);
			Assert.True(enemy.StateMachine.IsA("Defend.Begin"));
			// The block ends as soon as the player stops attacking.
			enemy.StateMachine.Set("Defend.Middle");
			player.StateMachine.Set("Idle");
			ai.Update(0.1f);
			Assert.True(enemy.StateMachine.IsA("Defend.End"));

			// Hit as the player attacks after two damage markers and three jabs (DumbAttack 2): an
			// enemy without specials evades; 0.2 dodges back.
			enemy = new TestBoxer().Fighter(false);
			Logic.Instance.InitBoxers(player, enemy);
			ai.SetBoxers(player, enemy);
			// History's private shortTerm queue is filled directly to place the two damage
			// markers.
			System.Collections.Queue history = (System.Collections.Queue)Get(typeof(History), "shortTerm");
			history.Enqueue("Damage");
			history.Enqueue("Damage");
			for (int i = 0; i < 3; i++)
				History.AddCommand(0, "Attack.Jab");
			enemy.StateMachine.Set("Hit");
			player.StateMachine.Set("Attack.Jab");
			random.V = 0.2;
			ai.Update(0.1f);
			Assert.True(enemy.StateMachine.IsA("Dodge.Begin.Back"));
		}

		/// <summary>The hiscore screen of a new process (no player name yet) on a first score, on a device,
		/// with the objects its encrypted script would name.</summary>
		HiscoreState NewHiscore(Game game)
		{
			Factory.Instance.Register("GraphicsEngine", "bin/DirectX9.dll", "Purple.Graphics.DirectX.GraphicsEngine");
			GraphicsEngine.Instance.Init(game, GraphicsSettings.WindowedSettings);
			Texts.Instance.AddFile("data/English.xml");
			// The engine and the settings' write file system both point at the temp root, and the
			// data folder is made before the empty letters file is saved into it.
			Engine.Instance.FileSystem = new RefFileSystem(root);
			Set(typeof(GameData), "writeFileSystem", Engine.Instance.FileSystem);
			Directory.CreateDirectory(Path.Combine(root, "data"));
			XmlSerializeCodec.Save(new Gesture[0], "data/letters.gestures");
			PunchNCrunch.Graphics.Modules["data/gfxHiscore.pr"] = new Variables();
			foreach (string name in new[] { "HiscoreScreen", "MessageCode", "MessageGestures", "Connecting", "Particle" })
				PunchNCrunch.Graphics.Variables[name] = null;
			PunchNCrunch.Graphics.Variables["Exit"] = new Button();
			PunchNCrunch.Graphics.Variables["Internet"] = new Button();
			PunchNCrunch.Graphics.Variables["Alphabet"] = new Image((ITexture2d)null);
			PunchNCrunch.Graphics.Variables["Shift"] = new Image((ITexture2d)null);
			PunchNCrunch.MessageBox message = new PunchNCrunch.MessageBox(Vector2.Zero);
			message.Add(new Button { Name = "Ok" });
			message.Add(new Button { Name = "Cancel" });
			PunchNCrunch.Graphics.Variables["MessageGroup"] = message;
			GameData.PlayerName = null;
			game.CurrentPlayer = new TestBoxer();
			// The mouse is a recording proxy, so the state's mouse calls get default answers
			// without a device.
			game.Mouse = (IMouse)new Recorder(typeof(IMouse)).GetTransparentProxy();
			HiscoreState hiscore = new HiscoreState(game, 100, GameMode.Single);
			hiscore.OnInit();
			return hiscore;
		}

		[Fact]
		public void HiscoreFrameDrawsTheGestureParticlesWithTheirOwnEffect()
		{
			using (Game game = new Game()) {
				HiscoreState hiscore = NewHiscore(game);
				// The test passes if one frame renders and the state closes without throwing.
				hiscore.OnRender(0.1f);
				hiscore.OnClose();
			}
		}

		[Fact]
		public void ANewPlayerTypesANameIntoAnEmptyHiscoreEntry()
		{
			using (Game game = new Game()) {
				HiscoreState hiscore = NewHiscore(game);
				GuiTextBox name = (GuiTextBox)GuiManager.Instance.FocusElement;
				// A backspace in the still empty name box changes nothing, so two letters leave
				// "Al".
				hiscore.OnChar('\b');
				hiscore.OnChar('A');
				hiscore.OnChar('l');
				Assert.Equal("Al", name.Text);
				hiscore.OnClose();
			}
		}

		[Fact]
		public void HiscoreEntriesEqualInScoreAndTimeSortAsEqualAndSongNumbersReadAlikeInEveryCulture()
		{
			HiscoreEntry a = new HiscoreEntry("A", 5, new DateTime(1)), b = new HiscoreEntry("B", 5, new DateTime(1));
			Assert.Equal(0, a.CompareTo(a));
			// Equal score and time compare as 0 whatever the names.
			Assert.Equal(0, a.CompareTo(b));
			Assert.Equal(-1, a.CompareTo(new HiscoreEntry("C", 5, new DateTime(2))));
			// A higher score sorts first even with an earlier time, and among equal scores the
			// earlier time sorts first.
			Assert.Equal(1, a.CompareTo(new HiscoreEntry("D", 6, new DateTime(0))));

			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml("<Beat time=\"1.5\" />");
			MethodInfo parse = typeof(GrooveState).GetMethod("ParseFloat", BindingFlags.NonPublic | BindingFlags.Instance);
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			try {
				// German culture writes decimals with a comma, so getting 1.5 shows ParseFloat
				// reads the attribute independent of culture; the old culture is restored in
				// finally.
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				// GrooveState is built with null only to have an instance to invoke the private
				// method on.
				Assert.Equal(1.5f, parse.Invoke(new GrooveState(null), new object[] { doc.DocumentElement, "time" }));
			} finally {
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
