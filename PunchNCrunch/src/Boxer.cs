namespace PunchNCrunch
{
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Xml;
	using Purple;
	using Purple.AI;
	using Purple.AI.FSM;
	using Purple.Graphics;
	using Purple.Graphics.Core;
	using Purple.Graphics.Effect;
	using Purple.Graphics.Geometry;
	using Purple.Graphics.Geometry.Importer;
	using Purple.Graphics.Particles;
	using Purple.IO;
	using Purple.Math;
	using Purple.Serialization;
	using Purple.Sound;
	using Textures = Purple.Graphics.Textures;

	/// <summary>
	/// The boxers, all the boxer are created through this class and it contains all the data
	/// that belongs to a boxer, the hp, the power, the texture, ai and state of the boxer.
	/// </summary>
	public partial class Boxer
	{
		/// <summary>
		///       The max dodge time, after that the boxer automactically ducks down.
		/// </summary>
		private const Single maxDodgeTime = 1.55f;

		/// <summary>
		///       The max defend time, after that the boxer automactically recovers.
		/// </summary>
		private const Single maxDefendTime = 3f;

		/// <summary>
		///       The current dodge time.
		/// </summary>
		private Single dodgeTime;

		/// <summary>
		///       The current defend time.
		/// </summary>
		private Single defendTime;

		/// <summary>
		///       The boxer is initialized.
		/// </summary>
		private Boolean initialized;

		/// <summary>
		///       The next command to excute, if the current command isn't finished.
		/// </summary>
		private String nextCommand;

		/// <summary>
		///       The game is over.
		/// </summary>
		private Boolean gameOver;

		/// <summary>
		///       The particle systems for the scene.
		/// </summary>
		private ParticleSystem hitParticleSystem;

		/// <summary>
		///       The joints to animate.
		/// </summary>
		private Int32[] joints;

		/// <summary>
		///       Indicates if it's an player.
		/// </summary>
		private Boolean isPlayer;

		/// <summary>
		///       The sound message when exhausted.
		/// </summary>
		private ISoundObject[] exhausted;

		/// <summary>
		///       The sound when the name is requested.
		/// </summary>
		private ISoundObject[] nameSnd;

		/// <summary>
		///       The sound message when the stopping the fight cause you're KO.
		/// </summary>
		private ISoundObject[] whining;

		/// <summary>
		///       The sound message that plays when the boxer wins.
		/// </summary>
		private ISoundObject[] winner;

		/// <summary>
		///       Different texture after each knock down.
		/// </summary>
		private ITexture2d[] textures;

		/// <summary>
		///       The damage modifier of the boxer.
		/// </summary>
		public Single DamageModifier;

		/// <summary>
		///       The greetings string when called.
		/// </summary>
		private String greeting;

		/// <summary>
		///       The frame when the boxers is in selection mode.
		/// </summary>
		private Int32 selectionFrame;

		/// <summary>
		///       The time before resting after a knock down.
		/// </summary>
		public Single HitGroundTime;

		/// <summary>
		///       The music of the player.
		/// </summary>
		private ISoundObject music;

		/// <summary>
		///       The speed of the animations of the boxer.
		/// </summary>
		private Single speed;

		/// <summary>
		///       The invincible cheat code is enabled.
		/// </summary>
		private Boolean noDamageMode;

		/// <summary>
		///       The unlimited power cheat code is enabled.
		/// </summary>
		private Boolean noPowerMode;

		/// <summary>
		///       The path to the boxer.
		/// </summary>
		private String path;

		/// <summary>
		///       If an attack has started.
		/// </summary>
		private AttackHandler attackStarted;

		/// <summary>
		///       If an attack is finished.
		/// </summary>
		private AttackFinished attackFinished;

		/// <summary>
		///       Invoked when the boxer returns to idle.
		/// </summary>
		private BoxStateHandler returnToIdle;

		/// <summary>
		///       When the player is damaged.
		/// </summary>
		private DamageHandler onDamage;

		/// <summary>
		///       When the player is exhausted.
		/// </summary>
		private VoidEventHandler onExhausted;

		/// <summary>
		///       When the player recovered.
		/// </summary>
		private RecoverHandler recovered;

		/// <summary>
		///       The left heads up display for the player.
		/// </summary>
		protected ITexture2d leftHud;

		/// <summary>
		///       The right heads up display for the player.
		/// </summary>
		protected ITexture2d rightHud;

		/// <summary>
		///       The name of the player.
		/// </summary>
		protected ITexture2d name;

		/// <summary>
		///       The icons for the boxers special attacks.
		/// </summary>
		protected Icon[] icons;
		
		/// <summary>
		///       Current score.
		/// </summary>
		private Int32 score;

		/// <summary>
		///       The number of times the boxer has been knocked down.
		/// </summary>
		public Int32 KnockdownCount;

		/// <summary>
		///       The current health.
		/// </summary>
		protected float health;

		/// <summary>
		///       The maximum health.
		/// </summary>
		protected float maxHealth;

		/// <summary>
		///       The current power of the boxer.
		/// </summary>
		protected float power;

		/// <summary>
		///       Lines indicating movement.
		/// </summary>
		protected LineParticleSystem[] particleSystems;

		/// <summary>
		///       The maximum possible power of the boxer.
		/// </summary>
		protected float maxPower;

		/// <summary>
		///       Transforms the boxer.
		/// </summary>
		private Matrix4 matrix;

		/// <summary>
		///       The alpha value, when the boxers disappears.
		/// </summary>
		private Single alpha;

		/// <summary>
		///       Boxer state.
		/// </summary>
		protected StateMachine stateMachine;

		/// <summary>
		///       Gestures for the fight.
		/// </summary>
		private Gestures gestures;

		/// <summary>
		///       The ai to control the boxer.
		/// </summary>
		private AI ai;

		/// <summary>
		///       The melee attack manager.
		/// </summary>
		private Purple.Actions.ActionManager attackManager;

		// Model
		/// <summary>
		///       The animation player.
		/// </summary>
		protected AnimationPlayer animationPlayer;

		/// <summary>
		///       The 3D model of the player.
		/// </summary>
		protected Model model;

		/// <summary>
		///       Gets the music for this boxer.
		/// </summary>
		public ISoundObject Music
		{
			get { return this.music; }
		}

		/// <summary>
		///       Gets or sets the speed of the boxer.
		/// </summary>
		public Single Speed
		{
			get { return this.speed; }
			set { this.speed = value; }
		}

		/// <summary>
		///       Gets or sets the invincible cheat code has been enabled.
		/// </summary>
		public Boolean NoDamageMode
		{
			get { return this.noDamageMode; }
			set { this.noDamageMode = value; }
		}

		/// <summary>
		///       Gets or sets the unlimited power cheat code has been enabled.
		/// </summary>
		public Boolean NoPowerMode
		{
			get { return this.noPowerMode; }
			set { this.noPowerMode = value; }
		}

		/// <summary>
		///       Gets the folder to the boxer.
		/// </summary>
		public String Path
		{
			get { return this.path; }
		}

		/// <summary>
		///       Invoked when an attack has started.
		/// </summary>
		public event AttackHandler AttackStarted
		{
			add { this.attackStarted = this.attackStarted + value; }

			remove { this.attackStarted = this.attackStarted - value; }
		}

		/// <summary>
		///       Invoked when an attack has finished.
		/// </summary>
		public event AttackFinished AttackFinished
		{
			add { this.attackFinished = this.attackFinished + value; }

			remove { this.attackFinished = this.attackFinished - value; }
		}

		/// <summary>
		///       Invoked when the boxer has returned to idle.
		/// </summary>
		public event BoxStateHandler ReturnToIdle
		{
			add { this.returnToIdle = this.returnToIdle + value; }

			remove { this.returnToIdle = this.returnToIdle - value; }
		}

		/// <summary>
		///       Invoked when the player has been damaged.
		/// </summary>
		public event DamageHandler OnDamage
		{
			add { this.onDamage = this.onDamage + value; }

			remove { this.onDamage = this.onDamage - value; }
		}

		/// <summary>
		///       Invoked when the player is exhausted.
		/// </summary>
		public event VoidEventHandler OnExhausted
		{
			add { this.onExhausted = this.onExhausted + value; }

			remove { this.onExhausted = this.onExhausted - value; }
		}

		/// <summary>
		///       Invoked when the player has recovered.
		/// </summary>
		public event RecoverHandler Recovered
		{
			add { this.recovered = this.recovered + value; }

			remove { this.recovered = this.recovered - value; }
		}

		/// <summary>
		///       Gets the left heads up display for the player.
		/// </summary>
		public ITexture2d LeftHud
		{
			get { return this.leftHud; }
		}

		/// <summary>
		///       Gets the right heads up display for the player.
		/// </summary>
		public ITexture2d RightHud
		{
			get { return this.rightHud; }
		}

		/// <summary>
		///       Gets the name texture of the player.
		/// </summary>
		public ITexture2d Name
		{
			get { return this.name; }
		}

		/// <summary>
		///       Gets the icons for the boxers special attacks.
		/// </summary>
		public Icon[] Icons
		{
			get { return this.icons; }
		}

		/// <summary>
		///       Gets or sets the current score.
		/// </summary>
		public Int32 Score
		{
			get { return this.score; }
			set { this.score = value; }
		}

		/// <summary>
		///       Gets the number of times the boxer has been restored.
		/// </summary>
		public Int32 RecoverCount
		{
			// One less than the knockdown count, so it is -1 before the first knockdown.
			get { return this.KnockdownCount - 1; }
		}

		/// <summary>
		///       Gets or sets the current health.
		/// </summary>
		public Single Health
		{
			get { return this.health; }
			set { this.health = value; }
		}

		/// <summary>
		///       Gets the maximum health.
		/// </summary>
		public float MaxHealth
		{
			get { return this.maxHealth; }
		}

		/// <summary>
		///       Gets or sets the current power.
		/// </summary>
		public Single Power
		{
			get { return this.power; }
			set { this.power = value; }
		}

		/// <summary>
		///       Gets the particle systems for moving.
		/// </summary>
		public LineParticleSystem[] ParticleSystems
		{
			get { return this.particleSystems; }
		}

		/// <summary>
		///       Gets the maximum power.
		/// </summary>
		public float MaxPower
		{
			get { return this.maxPower; }
		}

		/// <summary>
		///       Gets the world matrix for the boxer.
		/// </summary>
		public Matrix4 Matrix
		{
			get { return this.matrix; }
		}

		/// <summary>
		///       Gets or sets the alpha value of the boxer.
		/// </summary>
		public Single Alpha
		{
			get { return this.alpha; }
			set { this.alpha = value; }
		}

		/// <summary>
		///       Gets the state machine for the boxer.
		/// </summary>
		public StateMachine StateMachine
		{
			get { return this.stateMachine; }
		}

		/// <summary>
		///       Gets the gestures.
		/// </summary>
		public Gestures Gestures
		{
			get { return this.gestures; }
		}

		/// <summary>
		///       Gets or sets the ai that controls the boxer.
		/// </summary>
		public AI AI
		{
			get { return this.ai; }
			set { this.ai = value; }
		}

		/// <summary>
		///       Gets the attack manager that runs attacks.
		/// </summary>
		public Purple.Actions.ActionManager AttackManager
		{
			get { return this.attackManager; }
		}

		/// <summary>
		///       Gets the animation player for the boxer.
		/// </summary>
		public AnimationPlayer AnimationPlayer
		{
			get { return this.animationPlayer; }
		}

		/// <summary>
		///       Gets the 3D-model of the boxer.
		/// </summary>
		public Model Model
		{
			get { return this.model; }
		}

		/// <summary>
		///       Creates a boxer and loads it from its folder.
		/// </summary>
		/// <param name = "path">
		///       The folder of the boxer, ending with a slash.
		/// </param>
		public Boxer(String path)
		{
			this.path = path;
			this.stateMachine = new StateMachine();
			this.gestures = new Gestures();
			this.attackManager = new Purple.Actions.ActionManager();
			// Selection and fight load the model and run the boxer before the first Reset, so the
			// data must be loaded here.
			this.Init();
		}

		/// <summary>
		///       Loads the boxer, always call this method first.
		/// </summary>
		public virtual void Init()
		{
			// Reads the stats from the encrypted player sheet; maxHealth, maxPower and
			// selectionFrame are required and a missing or malformed value throws.
			var xmlDoc = new XmlDocument();

			using (Stream stream = GameData.OpenEncrypted(Engine.Instance.FileSystem, this.Path + "player.xml.enc"))
				xmlDoc.Load(stream);

			var playerXml = (XmlElement)xmlDoc.GetElementsByTagName("Player")[0];

			this.maxHealth = Single.Parse(playerXml.GetAttribute("maxHealth"), CultureInfo.InvariantCulture);
			this.maxPower = Single.Parse(playerXml.GetAttribute("maxPower"), CultureInfo.InvariantCulture);
			this.greeting = playerXml.GetAttribute("greeting");
			this.selectionFrame = Int32.Parse(playerXml.GetAttribute("selectionFrame"));

			// hitGroundTime is optional; a missing or unparsable value falls back to 3 seconds.
			try
			{
				this.HitGroundTime = Single.Parse(playerXml.GetAttribute("hitGroundTime"), CultureInfo.InvariantCulture);
			}
			catch
			{
				this.HitGroundTime = 3.0f;
			}

			// The clips must be loaded before InitStateMachine, which looks up every state's clip
			// index and throws for any clip that is not found.
			using (Stream stream = GameData.OpenEncrypted(Engine.Instance.FileSystem, this.Path + "player.clips.enc"))
				this.animationPlayer = new AnimationPlayer((AnimationClip[])XmlSerializeCodec.Load(stream));

			this.LoadGestures(this.path + "player.gestures.enc");

			// The sound engine's file system is swapped only for these loads and restored
			// afterwards, so other sound loading keeps its own root.
			IFileSystem oldFs = SoundEngine.Instance.FileSystem;
			SoundEngine.Instance.FileSystem = Engine.Instance.FileSystem;
			this.nameSnd = SoundEngine.Instance["Sound"].LoadAll(this.Path + "name_.ogg");
			SoundEngine.Instance.FileSystem = oldFs;

			this.InitStateMachine(playerXml);

			// Marks the boxer loaded so Reset only calls Init once.
			this.initialized = true;
		}

		/// <summary>
		///       Inits the lines, when the boxers is moving.
		/// </summary>
		/// <param name = "jointNames">
		///       The joints to make lines.
		/// </param>
		/// <param name = "speedLines">
		///       The line texture.
		/// </param>
		/// <exception cref = "Exception">
		///       Couldn't find the joints names.
		/// </exception>
		protected void InitParticleSystems(String[] jointNames, ITexture2d[] speedLines)
		{
			// One speed-line system and one joint index per name, kept in the same order so bit i
			// of an attack's ParticleFilter and attack.Joint refer to the same joint.
			this.particleSystems = new LineParticleSystem[jointNames.Length];
			this.joints = new Int32[jointNames.Length];

			for (var i = 0; i < jointNames.Length; i++)
			{
				this.joints[i] = this.model.Skeleton.FindJoint(jointNames[i]);
				// A missing joint fails the load at once rather than leaving an emitter on index
				// -1.
				if (this.joints[i] == -1)
					throw new Exception("Can't find Joint: " + jointNames[i]);

				this.particleSystems[i] = new LineParticleSystem(GameData.LineParticles);
				this.particleSystems[i].Affectors.Add(new FadeAffector());
				this.particleSystems[i].Texture = speedLines[i];
				this.particleSystems[i].Emitters.Add(new JointEmitter(this.model, this.joints[i], new LineParticle()));
			}
		}

		/// <summary>
		///       Resets the boxes to the start state.
		/// </summary>
		public virtual void Reset()
		{
			// Reset loads the boxer on first use, so it can be called on a fresh instance.
			if (!this.initialized)
				this.Init();

			// All event subscribers are dropped, so listeners from an earlier fight must subscribe
			// again after every reset.
			this.returnToIdle = null;
			this.attackFinished = null;
			this.onDamage = null;
			this.onExhausted = null;
			this.recovered = null;
			this.attackStarted = null;

			this.DamageModifier = 1f;

			this.health = this.MaxHealth;
			this.power = this.MaxPower;
			this.gameOver = false;

			this.Speed = 1f;

			this.noPowerMode = false;
			this.noDamageMode = false;
			this.dodgeTime = 0f;
			this.defendTime = 0f;

			// The state is forced to Idle without a transition and the idle clip started directly,
			// since the previous fight may have ended in any state.
			this.stateMachine.Set("Idle");
			this.AnimationPlayer.SetClip(((BoxState)this.stateMachine.Current).ClipIndex);
			this.AnimationPlayer.Play();

			this.attackManager.Clear();

			if (this.ai != null)
				this.ai.Reset();

			this.KnockdownCount = 0;
			// A knockdown count of 0 selects the first, unmarked texture.
			this.ChangeTexture(this.KnockdownCount);
		}

		/// <summary>
		///       Gets the scale for the boxers texture depending on the texture quality.
		/// </summary>
		/// <returns>
		///       The scale value.
		/// </returns>
		private Single GetScale()
		{
			// The player's texture is loaded at twice the size the opponent gets at the same
			// quality, e.g. quality 0.5 gives 0.5 × 2 = 1.0 for the player and 0.5 for the
			// opponent; quality 0.99 and above always gives 1.
			Single val = 2.0f;

			if (!this.isPlayer)
				val = 1.0f;

			if (GameData.TextureQuality >= 0.99f)
				return 1f;

			if (GameData.TextureQuality >= 0.5f)
				return 0.5f * val;

			if (GameData.TextureQuality >= 0.25f)
				return 0.25f * val;

			return 0.125f * val;
		}

		/// <summary>
		///       Loads the model and the texture.
		/// </summary>
		/// <returns>
		///       The 3D model.
		/// </returns>
		protected Model LoadModel()
		{
			var textureManager = TextureManager.Instance;
			IModelImporter modelImporter = new BinaryModelImporter();
			modelImporter.Import(this.Path + "player.mesh");
			Model model = modelImporter.Model;

			model.Mesh.Textures.Add(new Textures("color", null));
			Single scale = this.GetScale();
			// At scale 0.25 this requests 256 × 256 pixels.
			var width = (Int32)(1024 * scale);
			var height = (Int32)(1024 * scale);
			// Either one texture is used for every knockdown or all three variants are expected; a
			// player2.jpg without player3.jpg makes this load fail.
			if (!textureManager.FileSystem.Exists("player2.jpg"))
				this.textures = new[] { textureManager.Load("player.jpg", width, height) };
			else
				this.textures = new[]
										{
											textureManager.Load("player.jpg", width, height),
											textureManager.Load("player2.jpg", width, height),
											textureManager.Load("player3.jpg", width, height)
										};

			IAnimationImporter animationImporter = new BinaryAnimationImporter();
			animationImporter.Import(this.Path + "player.anim");
			// Only the first channel is driven by the boxer's animation player.
			animationImporter.Channels[0].Player = this.animationPlayer;
			model.Skeleton.Channels = animationImporter.Channels;

			return model;
		}

		/// <summary>
		///       Loads the gestures for the player.
		/// </summary>
		/// <param name = "path">
		///       The path of the gestures.
		/// </param>
		protected void LoadGestures(String path)
		{
			using (Stream stream = GameData.OpenEncrypted(Engine.Instance.FileSystem, path))
			{
				var gestures = (Gesture[])XmlSerializeCodec.Load(stream);
				this.gestures.AddRange(gestures);
			}
		}

		/// <summary>
		///       Updates the lines, when the boxer is moving.
		/// </summary>
		/// <param name = "deltaTime">
		///       Elapsed time, in seconds, since the last call.
		/// </param>
		public void UpdateParticles(Single deltaTime)
		{
			// Null when the current state is not an attack, which switches every emitter off.
			var attackState = this.stateMachine.Current as AttackState;

			for (var i = 0; i < this.particleSystems.Length; i++)
			{
				// Bit i of the attack's ParticleFilter switches the speed lines of joint i, e.g. a
				// filter of 5 (binary 101) enables joints 0 and 2. Outside an attack state all
				// emitters are off.
				Int32 id = 1 << i;
				(this.particleSystems[i].Emitters[0] as IParticleEmitter).Enabled = attackState != null &&
																					((Int32)attackState.ParticleFilter & id) != 0;
				this.particleSystems[i].Update(deltaTime);
			}
		}

		/// <summary>
		///       Called when updating the frame.
		/// </summary>
		/// <param name = "deltaTime">
		///       Elapsed time, in seconds, since the last call.
		/// </param>
		public virtual void OnRender(Single deltaTime)
		{
			// Restore power.
			this.power = Math.Min(this.power + (deltaTime * GameData.PowerRecovery * this.MaxPower / 100), this.maxPower);
			// Recovery is a percentage of the maximum per second, e.g. HealthRecovery 2 with
			// MaxHealth 100 gives 2 health per second; while dodging only 60% of that is restored.
			Single health = deltaTime * GameData.HealthRecovery * this.MaxHealth / 100;

			if (this.StateMachine.IsA("Dodge"))
				health *= 0.6f;

			// Restore health.
			this.health = Math.Min(this.health + health, this.MaxHealth);
			// Power and health recover in real time, but attacks, state timers and animations
			// below run on the boxer's speed-scaled time, so this scaling must stay after the
			// recovery.
			deltaTime *= this.speed;

			// Update attacks.
			this.attackManager.Update(deltaTime);

			// Update states.
			if (this.stateMachine.IsA("Dodge.Begin") && this.ActionFinished())
				this.Switch(this.stateMachine.Current.FullName.Replace("Dodge.Begin", "Dodge.Middle"));
			else if (this.stateMachine.IsA("Dodge.Middle"))
			{
				this.dodgeTime += deltaTime;
				// A queued dodge in the same direction as the one already held is dropped, so it
				// keeps the boxer in the middle pose instead of ending the dodge.
				if (this.nextCommand != null && this.nextCommand.StartsWith("Dodge") &&
					this.nextCommand.EndsWith(this.stateMachine.Current.Name))
					this.nextCommand = null;

				// The middle pose is left either after maxDodgeTime seconds or as soon as another
				// command is queued, so a queued command cuts the hold short.
				if (this.dodgeTime > maxDodgeTime || this.nextCommand != null)
					this.Switch(this.stateMachine.Current.FullName.Replace("Dodge.Middle", "Dodge.End"));
			}
			else if (this.stateMachine.IsA("Defend.Begin") && this.ActionFinished())
				this.Switch(this.stateMachine.Current.FullName.Replace("Defend.Begin", "Defend.Middle"));
			else if (this.stateMachine.IsA("Defend.Middle"))
			{
				this.defendTime += deltaTime;
				// Any queued defend command is dropped while already defending, so only a
				// different command ends the guard early.
				if (this.nextCommand != null && this.nextCommand.StartsWith("Defend"))
					this.nextCommand = null;

				if (this.defendTime > maxDefendTime || this.nextCommand != null)
					this.Switch(this.stateMachine.Current.FullName.Replace("Defend.Middle", "Defend.End"));
			}
			else if (this.stateMachine.IsA("StandupPre.Begin") && this.ActionFinished())
				this.Switch("StandupPre.Hold");
			else if (this.stateMachine.IsA("Counted") && this.ActionFinished())
				this.Switch("StandupPre.Hold");
			else if (this.ActionFinished())
				this.Switch("Idle");
			else if (this.stateMachine.IsA("Idle") && this.nextCommand != null)
			{
				this.Switch(this.nextCommand);
				this.nextCommand = null;
			}

			// Update animations.
			this.AnimationPlayer.Update(deltaTime);
		}

		/// <summary>
		///       Checks if the current action is finished.
		/// </summary>
		/// <returns>
		///       True if the current action is finished, false otherwise.
		/// </returns>
		public Boolean ActionFinished()
		{
			// An action counts as finished once the remaining clip time is shorter than the
			// cross-fade time, so the next clip can fade in before this one stops.
			return this.AnimationPlayer.TimeLeft < this.AnimationPlayer.FadeTime;
		}

		/// <summary>
		///       Called when the boxer has been restored.
		/// </summary>
		public void FireRecover()
		{
			if (this.recovered != null)
				this.recovered(this);
		}

		/// <summary>
		///       Plays the won music and switches to won state.
		/// </summary>
		public void Won()
		{
			// The winner sound only plays for the AI-controlled boxer.
			if (this.ai != null)
				this.Play(this.winner);

			this.Switch("Won");
			this.gameOver = true;
		}

		/// <summary>
		///       Switches to knockdown state.
		/// </summary>
		public void KnockDown()
		{
			this.Switch("Knockdown");
			if (this.ai != null)
				this.ai.Knockdown();

			// The count is raised after the switch and picks the next texture, e.g. the first
			// knockdown shows texture 1.
			++this.KnockdownCount;
			this.ChangeTexture(this.KnockdownCount);
		}

		/// <summary>
		///       Changes the boxers texture.
		/// </summary>
		/// <param name = "index">
		///       The knockdown index.
		/// </param>
		private void ChangeTexture(Int32 index)
		{
			// Counts past the last texture keep showing the last one, e.g. with three textures a
			// fourth knockdown still uses index 2.
			ITexture2d texture = this.textures[Math.Min(index, this.textures.Length - 1)];
			this.model.Mesh.Textures[0] = new Textures("color", texture);
		}

		/// <summary>
		///       Switched to standup state.
		/// </summary>
		public void StandUp()
		{
			this.Switch("Standup");
		}

		/// <summary>
		///       Switches to KO state.
		/// </summary>
		public void KO()
		{
			Log.Spam("KO: " + this.StateMachine.Current.Name);

			// A boxer lying in Knockdown stays there; only other states switch to KO.
			if (!this.StateMachine.IsA("Knockdown"))
				this.Switch("KO");
		}

		/// <summary>
		///       Switches to lost state.
		/// </summary>
		public void Lost()
		{
			// The whining sound only plays for the AI-controlled boxer.
			if (this.ai != null)
				this.Play(this.whining);
			this.gameOver = true;
		}

		/// <summary>
		///       Plays the name of the player.
		/// </summary>
		public void PlayName()
		{
			this.Play(this.nameSnd);
		}

		/// <summary>
		///       Executes the command which will validate the states.
		/// </summary>
		/// <param name = "command">
		///       The command to execute.
		/// </param>
		public void DoCommand(String command)
		{
			// Commands are ignored once the fight is over, after Won or Lost.
			if (this.gameOver)
				return;

			// A new command while another is still queued is recorded as hectic input; the older
			// queued command is then replaced.
			if (this.nextCommand != null)
				History.AddHectic(this.isPlayer ? 0 : 1);

			History.AddCommand(this.isPlayer ? 0 : 1, command);

			// A command that cannot be entered now is queued and retried from OnRender when the
			// boxer is back in Idle.
			if (this.stateMachine.CanSwitch(command))
				this.Switch(command);
			else
				this.nextCommand = command;
		}

		/// <summary>
		///       Switches to the given state and starts its clip.
		/// </summary>
		/// <param name = "command">
		///       The full name of the state.
		/// </param>
		public void Switch(String command)
		{
			// Only switches the state machine has a transition for are made, e.g. a boxer lying in
			// Knockdown does not return to Idle.
			if (!this.stateMachine.CanSwitch(command))
				return;

			// Without the power for an attack the player is exhausted and stays where he is.
			var attackState = this.stateMachine[command] as AttackState;
			if (attackState != null && this.ai == null && !this.noPowerMode && this.power < attackState.Power)
			{
				History.ExhaustedCount[this.isPlayer ? 0 : 1]++;
				this.Play(this.exhausted);
				if (this.onExhausted != null)
					this.onExhausted();
				return;
			}

			var oldState = this.stateMachine.Current as BoxState;
			this.stateMachine.Set(command);
			this.dodgeTime = 0f;
			this.defendTime = 0f;

			// Plain states that only group others have no clip.
			var state = this.stateMachine.Current as BoxState;
			if (state != null)
			{
				this.AnimationPlayer.SetClip(state.ClipIndex);
				this.AnimationPlayer.Play();
			}

			if (attackState != null)
				this.AttackAction(attackState);

			// The state that was left is handed on, e.g. to end the special attack camera.
			if (this.returnToIdle != null && oldState != null && this.stateMachine.IsA("Idle") && !oldState.IsA(this.stateMachine["Idle"]))
				this.returnToIdle(oldState);
		}

		/// <summary>
		///       Invoked when an attack state is entered.
		/// </summary>
		/// <param name = "state">
		///       The state which the attacks belongs to.
		/// </param>
		private void AttackAction(AttackState state)
		{
			// Each attack in the state gets its own timed action named after the state, so
			// attack_Finished can tell whether the boxer is still in that state when the action
			// fires.
			if (this.attackStarted != null)
				this.attackStarted(state);

			// Create all the attack actions.
			for (var i = 0; i < state.Attacks.Length; i++)
			{
				Attack attack = state.Attacks[i];
				var action = new Purple.Actions.Action(state.FullName, attack.Time, attack);
				action.Finished += this.attack_Finished;
				this.attackManager.Add(action);
			}

			// Subtract power.
			if (this.ai == null && !this.noPowerMode)
				this.power -= state.Power;
		}

		/// <summary>
		///       Loads the boxers own setting.
		/// </summary>
		/// <returns>
		///       The setting for this boxer.
		/// </returns>
		public Setting LoadSetting()
		{
			IFileSystem fs = Engine.Instance.FileSystem;
			if (!fs.ExistsDirectory(this.Path + "Surroundings"))
				return null;

			String[] meshes = fs.GetFiles(this.Path + "Surroundings", "*.mesh");

			// Strips the ".mesh" extension (5 characters) from each file name.
			for (var i = 0; i < meshes.Length; i++)
				meshes[i] = meshes[i].Substring(0, meshes[i].Length - 5);

			return new Setting(string.Empty, meshes);
		}

		/// <summary>
		///       Call this to get a greeting from the boxer.
		/// </summary>
		public void Greeting()
		{
			this.DoCommand(this.greeting);
		}

		/// <summary>
		///       Load the fight and all the components needed.
		/// </summary>
		public void LoadFight()
		{
			var textureManager = TextureManager.Instance;
			// The texture manager is pointed at the boxer's folder for the model and HUD loads and
			// reset to data/graphics/ at the end, so the order of these steps matters.
			textureManager.FileSystem = new Folder(this.Path);

			this.model = this.LoadModel();

			// Starts the fight with the first texture, matching a knockdown count of 0.
			this.ChangeTexture(0);

			// Read in player xml sheet.
			var xmlDoc = new XmlDocument();

			using (Stream stream = GameData.OpenEncrypted(Engine.Instance.FileSystem, this.Path + "player.xml.enc"))
				xmlDoc.Load(stream);

			var playerXml = (XmlElement)xmlDoc.GetElementsByTagName("Player")[0];
			// The HUD sheet is loaded at its real size because the rectangles below are pixel
			// coordinates in it.
			textureManager.AutoResize = false;

			// Load special icons.
			ITexture2d tmpHudTexture =
				textureManager.Load("fightState.png");
			Int32 i;
			// Every attack gesture is disabled first; only those named by an icon in the player
			// sheet are enabled again below.
			for (i = 0; i < this.Gestures.Count; i++)
				if (this.Gestures[i].Name.IndexOf("Attack") != -1)
					this.Gestures[i].Enabled = false;

			XmlElement iconsXml = (XmlElement)playerXml.GetElementsByTagName("Icons")[0];
			var iconsList = new System.Collections.ArrayList();
			// Nodes that are not elements, such as comments, are skipped.
			for (Int32 j = 0; j < iconsXml.ChildNodes.Count; j++)
			{
				var element = iconsXml.ChildNodes[j] as XmlElement;
				if (element != null)
				{
					var icon = new Icon(element.GetAttribute("name"),
										new SubTexture(this.ParseRectangle(element), tmpHudTexture));

					iconsList.Add(icon);

					foreach (Gesture gesture in this.Gestures.FindAll(icon.Name))
						gesture.Enabled = true;
				}
			}
			this.icons = (Icon[])iconsList.ToArray(typeof(Icon));

			// Load hud.
			XmlElement rightHudXML = (XmlElement)playerXml.GetElementsByTagName("RightHud")[0];
			XmlElement leftHudXML = (XmlElement)playerXml.GetElementsByTagName("LeftHud")[0];
			XmlElement nameHudXML = (XmlElement)playerXml.GetElementsByTagName("NameHud")[0];
			XmlElement speedLineXML = (XmlElement)playerXml.GetElementsByTagName("SpeedLine")[0];
			this.rightHud = new SubTexture(this.ParseRectangle(rightHudXML), tmpHudTexture);
			this.leftHud = new SubTexture(this.ParseRectangle(leftHudXML), tmpHudTexture);
			this.name = new SubTexture(this.ParseRectangle(nameHudXML), tmpHudTexture);
			ITexture2d tmpSpeedLineHud = new SubTexture(
				this.ParseRectangle(speedLineXML), tmpHudTexture);

			// Load particle systems.
			XmlElement particleSystemXML = (XmlElement)playerXml.GetElementsByTagName("Joints")[0];
			// Each Joints child must be an element; every joint shares the same speed-line
			// sub-texture.
			var jointNames = new String[particleSystemXML.ChildNodes.Count];
			var speedLines = new ITexture2d[particleSystemXML.ChildNodes.Count];
			for (i = 0; i < jointNames.Length; i++)
			{
				var node = (XmlElement)particleSystemXML.ChildNodes[i];
				jointNames[i] = node.GetAttribute("name");
				speedLines[i] = tmpSpeedLineHud;
			}
			this.InitParticleSystems(jointNames, speedLines);

			// Set the state.
			textureManager.AutoResize = true;
			textureManager.FileSystem = new Folder("data/graphics/");

			this.model.Effect = Graphics.GetEffect("FxTexSimple");

			// Sets the device world matrix from the boxer's own matrix file; the boxer's Matrix
			// field is not changed here.
			Device.Instance.Transformations.World = (Matrix4)XmlSerializeCodec.Load(this.Path + "matrix.xml");

			this.AnimationPlayer.Stop();
			// Shows the boxer frozen on its selection pose.
			this.AnimationPlayer.SetFrame(this.selectionFrame);
			this.model.Update();

			IFileSystem oldFs = SoundEngine.Instance.FileSystem;
			SoundEngine.Instance.FileSystem = Engine.Instance.FileSystem;
			this.exhausted = SoundEngine.Instance["Sound"].LoadAll(this.Path + "exhausted_.ogg");
			this.whining = SoundEngine.Instance["Sound"].LoadAll(this.Path + "whining_.ogg");
			this.winner = SoundEngine.Instance["Sound"].LoadAll(this.Path + "winner_.ogg");
			this.music = SoundEngine.Instance["Music"].LoadStream(this.Path + "music.ogg");

			// Music is optional; when present it loops.
			if (this.music != null)
				((IStreamObject)this.music).Looping = true;

			SoundEngine.Instance.FileSystem = oldFs;
		}

		/// <summary>
		///       Parses a rectangle.
		/// </summary>
		/// <param name = "element">
		///       The XmlElement which contained the rectangle.
		/// </param>
		/// <returns>
		///       The rectangle that
		/// </returns>
		private Rectangle ParseRectangle(XmlElement element)
		{
			return new Rectangle(
				Int32.Parse(element.GetAttribute("left")),
				Int32.Parse(element.GetAttribute("top")),
				Int32.Parse(element.GetAttribute("width")),
				Int32.Parse(element.GetAttribute("height")));
		}

		/// <summary>
		///       Prepares the boxer for a fight.
		/// </summary>
		/// <param name = "isPlayer">
		///       True for the player, false for the enemy.
		/// </param>
		/// <param name = "hitParticleSystem">
		///       The particle system for the hits.
		/// </param>
		public void InitFight(Boolean isPlayer, ParticleSystem hitParticleSystem)
		{
			this.isPlayer = isPlayer;
			this.hitParticleSystem = hitParticleSystem;

			// The boxers face each other 8 units apart, the player turned round on the negative
			// side, so the hit point 4 units in front of either (see EmitHitParticle) is the origin.
			if (isPlayer)
				this.matrix = Matrix4.RotationY(Basic.PI) * Matrix4.Translation(0, 0, -4);
			else
				this.matrix = Matrix4.Translation(0, 0, 4);
		}

		/// <summary>
		///       Releases the resources allocated for the fight on this player.
		/// </summary>
		public void EndFight()
		{
			// Drops the per-fight resources and subscribers; Reset and LoadFight must run again
			// before the next fight.
			this.particleSystems = null;
			this.hitParticleSystem = null;
			this.rightHud = null;
			this.leftHud = null;
			this.name = null;
			this.icons = null;
			this.model = null;
			this.exhausted = null;
			this.whining = null;
			this.winner = null;
			this.music = null;
			this.textures = null;
			this.returnToIdle = null;
			this.attackFinished = null;
			this.onDamage = null;
			this.onExhausted = null;
			this.recovered = null;
			this.attackStarted = null;
			this.ai = null;
			this.AttackManager.Clear();
		}

		/// <summary>
		///       Creates the boxers states and attacks.
		/// </summary>
		/// <param name = "playerXml">
		///       The xml file that describes the boxer.
		/// </param>
		protected virtual void InitStateMachine(XmlElement playerXml)
		{
			// Every BoxState needs a matching clip named "Category.Name" or plain "Name", or
			// GetClipIndex throws. Plain states group children and have no clip.
			this.CreateBoxState(string.Empty, "Idle");
			this.CreateState(string.Empty, "Bored");
			this.CreateState(string.Empty, "Attack");
			this.CreateState("Attack", "Special");

			this.CreateState(string.Empty, "Defend");
			this.CreateBoxState("Defend", "Begin");
			this.CreateBoxState("Defend", "Middle");
			this.CreateBoxState("Defend", "End");

			this.CreateState(string.Empty, "Dodge");
			this.CreateState("Dodge", "Begin");
			this.CreateBoxState("Dodge.Begin", "Left");
			this.CreateBoxState("Dodge.Begin", "Back");
			this.CreateBoxState("Dodge.Begin", "Right");
			this.CreateState("Dodge", "Middle");
			this.CreateBoxState("Dodge.Middle", "Left");
			this.CreateBoxState("Dodge.Middle", "Back");
			this.CreateBoxState("Dodge.Middle", "Right");
			this.CreateState("Dodge", "End");
			this.CreateBoxState("Dodge.End", "Left");
			this.CreateBoxState("Dodge.End", "Back");
			this.CreateBoxState("Dodge.End", "Right");

			this.CreateState(string.Empty, "Hit");
			this.CreateBoxState("Hit", "Low");
			this.CreateBoxState("Hit", "Right");
			this.CreateBoxState("Hit", "Left");
			this.CreateBoxState("Hit", "Uppercut");

			this.CreateBoxState(string.Empty, "Knockdown");
			this.CreateBoxState(string.Empty, "Standup");
			this.CreateBoxState(string.Empty, "Won");
			this.CreateBoxState(string.Empty, "KO");

			this.CreateState(string.Empty, "StandupPre");
			this.CreateBoxState("StandupPre", "Begin");
			this.CreateBoxState("StandupPre", "Hold");

			this.CreateBoxState(string.Empty, "Counted");

			this.CreateState(string.Empty, "Gesture");
			this.CreateBoxState("Gesture", "Missed");

			// Create transitions.
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Idle"], this.stateMachine["Idle"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Idle"], this.stateMachine["Attack"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Idle"], this.stateMachine["Bored"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Idle"], this.stateMachine["Defend.Begin"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Idle"], this.stateMachine["Hit"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Idle"], this.stateMachine["Dodge.Begin"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Idle"], this.stateMachine["Knockdown"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Idle"], this.stateMachine["Gesture"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Idle"], this.stateMachine["Won"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Bored"], this.stateMachine["Idle"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Bored"], this.stateMachine["Knockdown"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Attack"], this.stateMachine["Idle"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Attack"], this.stateMachine["Hit"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Attack"], this.stateMachine["Knockdown"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Attack"], this.stateMachine["Won"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Dodge.Begin"], this.stateMachine["Dodge.Middle"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Dodge.Begin"], this.stateMachine["Dodge.End"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Dodge.Middle"], this.stateMachine["Dodge.End"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Dodge.End"], this.stateMachine["Idle"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Defend"], this.stateMachine["Knockdown"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Defend"], this.stateMachine["Hit"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Defend.Begin"], this.stateMachine["Defend.Middle"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Defend.Begin"], this.stateMachine["Defend.End"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Defend.Middle"], this.stateMachine["Defend.End"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Defend.End"], this.stateMachine["Idle"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Defend"], this.stateMachine["Knockdown"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Hit"], this.stateMachine["Idle"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Hit"], this.stateMachine["Hit"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Hit"], this.stateMachine["Knockdown"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Won"], this.stateMachine["Idle"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Knockdown"], this.stateMachine["StandupPre"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Knockdown"], this.stateMachine["KO"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["StandupPre"], this.stateMachine["StandupPre"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["StandupPre"], this.stateMachine["Standup"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["StandupPre"], this.stateMachine["Counted"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["StandupPre"], this.stateMachine["KO"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Counted"], this.stateMachine["Counted"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Counted"], this.stateMachine["Standup"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Counted"], this.stateMachine["StandupPre"]));
			this.stateMachine.AddTransition(new Transition(this.stateMachine["Counted"], this.stateMachine["KO"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Standup"], this.stateMachine["Idle"]));

			this.stateMachine.AddTransition(new Transition(this.stateMachine["Gesture"], this.stateMachine["Idle"]));

			// Set before the Bored children are added so the machine already has a valid current
			// state.
			this.stateMachine.Set("Idle");

			// Create the states for Bored.
			AnimationClip[] clips = this.animationPlayer.Clips;
			// Each clip named "Bored.X" becomes a Bored child named X; Remove(0, 6) drops the
			// "Bored." prefix.
			for (var i = 0; i < clips.Length; i++)
				if (clips[i].Name.StartsWith("Bored"))
					this.CreateBoxState("Bored", clips[i].Name.Remove(0, 6));

			// Update the matrix time.
			((BoxState)this.stateMachine["Hit.Right"]).MatrixTime = Single.Parse(playerXml.GetAttribute("matrixRight"), CultureInfo.InvariantCulture);
			((BoxState)this.stateMachine["Hit.Low"]).MatrixTime = Single.Parse(playerXml.GetAttribute("matrixLow"), CultureInfo.InvariantCulture);
			((BoxState)this.stateMachine["Hit.Left"]).MatrixTime = Single.Parse(playerXml.GetAttribute("matrixLeft"), CultureInfo.InvariantCulture);
			((BoxState)this.stateMachine["Hit.Uppercut"]).MatrixTime = Single.Parse(playerXml.GetAttribute("matrixUppercut"), CultureInfo.InvariantCulture);

			this.LoadAttacks(this.Path + "Attacks.xml.enc");
		}

		/// <summary>
		///       Loads the attacks from the attack sheet.
		/// </summary>
		/// <param name = "attackFile">
		///       The attack sheet to read.
		/// </param>
		protected void LoadAttacks(String attackFile)
		{
			// Names starting with "Special." become children of Attack.Special with the
			// 8-character prefix removed; their clip is looked up as "Attack.Special.Name".
			using (Stream stream = GameData.OpenEncrypted(Engine.Instance.FileSystem, attackFile))
				foreach (AttackState attack in (AttackState[])XmlSerializeCodec.Load(stream))
					if (attack.Name.StartsWith("Special."))
					{
						// Make a special attack with the right special modifier.
						attack.Name = attack.Name.Remove(0, 8);
						attack.ClipIndex = this.GetClipIndex("Attack.Special", attack.Name);
						this.AddState("Attack.Special", attack);
					}
					else
					{
						// Make a normal attack.
						attack.ClipIndex = this.GetClipIndex("Attack", attack.Name);
						this.AddState("Attack", attack);
					}
		}

		/// <summary>
		///       Creates a box state, a state that has an animation.
		/// </summary>
		/// <param name = "category">
		///       The parent state.
		/// </param>
		/// <param name = "name">
		///       The name of the state.
		/// </param>
		protected void CreateBoxState(String category, String name)
		{
			var boxState = new BoxState(name, this.GetClipIndex(category, name));
			this.AddState(category, boxState);
		}

		/// <summary>
		///       Creates a state with no animation.
		/// </summary>
		/// <param name = "category">
		///       The name of the parent state.
		/// </param>
		/// <param name = "name">
		///       The name of the state.
		/// </param>
		protected void CreateState(String category, String name)
		{
			var state = new State(name);
			this.AddState(category, state);
		}

		/// <summary>
		///       Gets the clip id given the category name and the name.
		/// </summary>
		/// <param name = "category">
		///       The name of the category.
		/// </param>
		/// <param name = "name">
		///       The name of the state.
		/// </param>
		/// <returns>
		///       The clip id.
		/// </returns>
		private Int32 GetClipIndex(String category, String name)
		{
			// Top-level states use the bare clip name, children use "category.name"; a missing
			// clip throws.
			if (category == string.Empty)
			{
				var index = this.AnimationPlayer.GetIndexOf(name);
				if (index == -1)
					throw new Exception("Couldn't find clip: " + name);

				return index;
			}

			var temp = this.AnimationPlayer.GetIndexOf(category + "." + name);
			if (temp == -1)
				throw new Exception("Couldn't find clip: " + category + "." + name);

			return temp;
		}

		/// <summary>
		///       Adds the state to the boxer states.
		/// </summary>
		/// <param name = "category">
		///       The parent state.
		/// </param>
		/// <param name = "state">
		///       The state to child in the parent.
		/// </param>
		protected void AddState(String category, IState state)
		{
			if (category == string.Empty)
				this.stateMachine.Add(state);
			else
				this.stateMachine[category].Add(state);
		}

		/// <summary>
		///       Invoked when an attack has finished.
		/// </summary>
		/// <param name = "action">
		///       The attack that finished.
		/// </param>
		private void attack_Finished(Purple.Actions.IAction action)
		{
			// Invoke attack finished.
			if (this.stateMachine.Current.FullName == action.Name)
			{
				var attack = (Attack)action.Object;

				if (this.attackFinished != null)
					this.attackFinished(this, attack);
			}
		}

		/// <summary>
		///       Invoked when an attack of the enemy hits its time.
		/// </summary>
		/// <param name = "enemy">
		///       The attacking boxer.
		/// </param>
		/// <param name = "attack">
		///       The attack.
		/// </param>
		public void HandleEnemyAttackFinished(Boxer enemy, Attack attack)
		{
			// Only states with a transition to the hit can be hit, so dodging or lying boxers are
			// missed; a defending boxer blocks the attacks that can be defended.
			if (!this.stateMachine.CanSwitch(attack.HitAnimation) || (attack.CanBeDefended && this.stateMachine.IsA("Defend")))
				return;

			// A hit that interrupts an attack is a counter punch.
			if (this.stateMachine.IsA("Attack"))
				History.CounterPunches[enemy.isPlayer ? 0 : 1]++;

			Single damage = attack.Damage * enemy.DamageModifier;
			if (!this.noDamageMode)
				this.health -= damage;

			this.AddScore(enemy, attack.Score * enemy.DamageModifier, true);
			this.EmitHitParticle(enemy, attack, 0);
			this.Switch(attack.HitAnimation);

			if (this.onDamage != null)
				this.onDamage(this, damage);
		}

		/// <summary>
		///       Override this if you want to track this.
		/// </summary>
		/// <param name = "boxer">
		///       The boxer to add score to.
		/// </param>
		/// <param name = "a">
		///       The value of the score.
		/// </param>
		/// <param name = "show">
		///       Indicates if the score should be shown on the screen.
		/// </param>
		private void AddScore(Boxer boxer, Single a, Boolean show)
		{
			// The fractional part of the value is truncated, e.g. 12.9 adds 12.
			boxer.Score += (Int32)a;
		}

		/// <summary>
		///       Emits an particle when the enemy gets hit.
		/// </summary>
		/// <param name = "enemy">
		///       The enemy boxer.
		/// </param>
		/// <param name = "attack">
		///       The attack information.
		/// </param>
		/// <param name = "textureStartIndex">
		///       Where the textures starts.
		/// </param>
		private void EmitHitParticle(Boxer enemy, Attack attack, Int32 textureStartIndex)
		{
			// The hit height comes from the enemy joint at attack.Joint, which indexes the enemy's
			// speed-line joint list, not the skeleton directly.
			Vector3 vertex = enemy.model.Skeleton.Animated[enemy.joints[attack.Joint]].TranslationVector;

			var particle = new Particle();
			// Placed on the enemy's centre axis at the joint's height, 4 units in front, then
			// moved into world space.
			particle.Position = new Vector3(0, vertex.Y, -4) * enemy.Matrix;
			particle.Size = new Vector2(3, 3);
			particle.TextureIndex = textureStartIndex;
			particle.LifeTime = 0.25f;

			this.hitParticleSystem.Emit(particle);
		}

		/// <summary>
		///       Gets the hiscore icon for the player.
		/// </summary>
		/// <param name = "boxer">
		///       The name of the boxer.
		/// </param>
		/// <returns>
		///       The icon for the boxer.
		/// </returns>
		public static ITexture2d GetPlayerIcon(string boxer)
		{
			// An empty name means no boxer and gives no icon.
			if (boxer == string.Empty)
				return null;

			var textureManager = TextureManager.Instance;
			const bool oldResize = true;
			textureManager.AutoResize = false;

			IFileSystem fs = textureManager.FileSystem;
			// The texture manager is switched to the boxer's folder and restored afterwards;
			// AutoResize is set back to true, not to its earlier value.
			textureManager.FileSystem = new Folder(boxer);

			ITexture2d tmpTexture = null;
			if (textureManager.FileSystem.Exists("HiscoreIcon.png"))
				tmpTexture = textureManager.Load("HiscoreIcon.png");
			textureManager.FileSystem = fs;
			textureManager.AutoResize = oldResize;

			return tmpTexture;
		}

		/// <summary>
		/// Returns the boxer folder names with the first 15 characters cut off, so the result lines
		/// up index for index with GetBoxerFolders; the cut assumes every folder path starts with
		/// the 15-character prefix "data/models/" plus separator as returned by GetDirectories.
		/// </summary>
		public static String[] GetBoxers()
		{
			String[] names = GetBoxerFolders();

			var ret = new String[names.Length];
			for (var i = 0; i < names.Length; i++)
				ret[i] = names[i].Substring(15);

			return ret;
		}

		/// <summary>
		/// Cache of the data/models directory listing, filled on first use and never refreshed, so
		/// boxers added at run time are not seen.
		/// </summary>
		private static String[] boxerNames = null;

		/// <summary>
		///       Gets the boxer folders.
		/// </summary>
		/// <returns>
		///       The boxer folders.
		/// </returns>
		public static String[] GetBoxerFolders()
		{
			if (boxerNames == null)
				boxerNames = Engine.Instance.FileSystem.GetDirectories("data/models");

			// Filter out disabled stuff.
			return Filter(boxerNames);
		}

		/// <summary>
		/// Removes every folder whose name contains "disabled" in any case, or "00_" with exact
		/// case; the first pass counts the rejects so the result array can be sized exactly, and
		/// both passes must use the same test or the copy runs past or short of the array.
		/// </summary>
		private static String[] Filter(String[] names)
		{
			var count = 0;
			Int32 i;
			for (i = 0; i < names.Length; i++)
				if (names[i].ToLower().IndexOf("disabled") != -1 || names[i].IndexOf("00_") != -1)
					count++;

			var ret = new String[names.Length - count];
			var j = 0;
			for (var k = 0; k < names.Length; k++)
				if (names[k].ToLower().IndexOf("disabled") == -1 && names[k].IndexOf("00_") == -1)
					ret[j++] = names[k];

			return ret;
		}

		/// <summary>
		///       Gets the count of boxers available.
		/// </summary>
		/// <returns>
		///       The number of boxers available.
		/// </returns>
		public static Int32 CountBoxers()
		{
			return GetBoxers().Length;
		}

		/// <summary>
		///       Creates a new boxer based on index in data/models folder.
		/// </summary>
		/// <param name = "index">
		///       The index is related to the vector of boxers returned from GetBoxers.
		/// </param>
		/// <returns>
		///       The player selected.
		/// </returns>
		public static Boxer CreateBoxer(Int32 index)
		{
			String[] boxers = GetBoxers();
			String[] boxerFolders = GetBoxerFolders();

			// The index refers to the filtered folder list, which has the same order and length as
			// GetBoxers, so an index taken from GetBoxers picks the matching folder. The trailing
			// slash is needed because every file name is appended straight to Path.
			return new Boxer(boxerFolders[index] + "/");
		}

		/// <summary>
		///       Creates a empty boxer used for editing.
		/// </summary>
		/// <returns>
		///       A Boxer that has no texture, model, clips or attacks.
		/// </returns>
		public static Boxer CreateStickMan()
		{
			return new Boxer("data/models/00_StickMan/");
		}

		/// <summary>
		///       Plays an random sound from given array.
		/// </summary>
		/// <param name = "arr">
		///       The array to play from.
		/// </param>
		private void Play(ISoundObject[] arr)
		{
			// If any sound of the set is still playing, nothing new starts, so the same boxer
			// never talks over itself.
			for (var i = 0; i < arr.Length; i++)
				if (arr[i].IsPlaying())
					return;

			// An empty set plays nothing; the check must stay before Random.Next, which would
			// return 0 and index past the end.
			if (arr.Length == 0)
				return;

			// Picks one of the loaded variants at random, e.g. three files give an index of 0, 1
			// or 2.
			arr[GameData.Random.Next(arr.Length)].Play();
		}
	}
}
