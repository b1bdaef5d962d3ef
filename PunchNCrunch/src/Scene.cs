/*
 * Runs one boxing fight between a player and an AI-driven enemy: it owns the camera, spot light,
 * material, particle systems and an action manager, and draws each frame. The constructor loads
 * the setting and fight data. Init builds the camera, light and render delegates. Reset wires
 * boxer events and AI before each round. OnRender1 and OnRender2 run each frame, and Finish
 * unhooks everything. The camera view is a product of several matrices, each written by its own
 * timed action callback. Damage and exhaustion tints are blended into the light's diffuse color by
 * UpdateLight.
 */
using System;
using Purple;
using Purple.Actions;
using Purple.AI;
using Purple.Graphics;
using Purple.Graphics.Core;
using Purple.Graphics.Lighting;
using Purple.Graphics.Effect;
using Purple.Graphics.Particles;
using Purple.Graphics.States;
using Purple.Input;
using Purple.IO;
using Purple.Math;
using Purple.Profiling;
using PunchNCrunch.Server;
using Action = Purple.Actions.Action;
using Effect = Purple.Graphics.Effect;

namespace PunchNCrunch
{
	public class Scene
	{
		ShadowMap shadowMap = null;

		/// <summary>
		/// Created lazily on the first frame in projective shadow mode; Finish sets it to null so
		/// the next fight builds it again.
		/// </summary>
		ProjectionShadow projectionShadow;
		ParticleSystem hitParticleSystem;
		ParticleSystem2d particleSystem;

		/// <summary>
		/// Tint strengths written by the damage and exhaustion light callbacks; when both are
		/// exactly zero, UpdateLight restores the untinted diffuse color.
		/// </summary>
		float damageLightFactor = 0;
		float exhaustedLightFactor = 0;

		/// <summary>
		/// Emits particles along the segment between the last two accepted gesture points; it is
		/// only enabled while the left button drags.
		/// </summary>
		PressureEmitter lineEmitter;
		
		Action wobble;
		/// <summary>
		/// While this chain exists and is unfinished, OnRender1 updates it instead of the action
		/// manager, so every other timed effect pauses.
		/// </summary>
		ActionChain matrixChain;
		Action matrixCamera;

		/// <summary>
		/// Each of these four matrices, together with cameraBase, is multiplied into the camera
		/// view in OnRender1; each is written by a separate effect.
		/// </summary>
		Matrix4 matrixMatrix = Matrix4.Identity;
		Matrix4 wobbleCamera = Matrix4.Identity;
		Matrix4 specialCamera = Matrix4.Identity;
		Matrix4 dynamicCamera = Matrix4.Identity;

		GestureBuilder gestureBuilder = new GestureBuilder(500);
		/// <summary>
		/// Reused buffer that gestureBuilder fills on release; every GestureFinished handler
		/// receives this same instance, which the next gesture overwrites.
		/// </summary>
		Gesture gesture = new Gesture(16);

		VoidEventHandler matrixCameraFinished;
		public event VoidEventHandler MatrixCameraFinished { add { matrixCameraFinished += value; } remove { matrixCameraFinished -= value; } }
		FloatEventHandler exhaustedLight;
		public event FloatEventHandler ExhaustedLight { add { exhaustedLight += value; } remove { exhaustedLight -= value; } }
		VoidEventHandler defend;
		public event VoidEventHandler Defend { add { defend += value; } remove { defend -= value; } }
		GestureHandler gestureFinished;
		public event GestureHandler GestureFinished { add { gestureFinished += value; } remove { gestureFinished -= value; } }

		/// <summary>
		/// Also overwritten each frame by the debug camera controller while LeftControl is held and
		/// debugging is enabled.
		/// </summary>
		public Matrix4 CameraBase { get { return cameraBase; } set { cameraBase = value; } }
		Matrix4 cameraBase = Matrix4.Identity;

		public ActionManager ActionManager { get { return actionManager; } }
		ActionManager actionManager;
		public Camera Camera { get { return camera; } }
		Camera camera;
		public ICameraController Controller { get { return controller; } }
		ICameraController controller;

		public float TimeFactor { get { return timeFactor; } set { timeFactor = value; } }
		/// <summary>
		/// Scales animation and action time; zero freezes the boxers, which the matrix camera
		/// relies on.
		/// </summary>
		float timeFactor = 1f;

		public int DiffuseLight { get { return diffuseLight; } }
		/// <summary>
		/// Untinted base color; UpdateLight always blends from this value and never from the
		/// current light color.
		/// </summary>
		int diffuseLight = Color.From(255, 224, 224, 224);

		public Boxer Enemy { get { return enemy; } }
		public Boxer Player { get { return player; } }
		public Setting Setting { get { return setting; } }
		public SpotLight Light { get { return light; } }

		public Material Material { get { return material; } }
		
		Boxer enemy;
		Boxer player;
		Setting setting;

		SpotLight light;

		Material material;

		Device Device { get { return Device.Instance; } }

		public Scene(Boxer player, Boxer enemy)
		{
			actionManager = new ActionManager();

			this.player = player;
			this.enemy = enemy;

			// The enemy's setting takes priority, and the player's is used only when the enemy has
			// none.
			setting = enemy.LoadSetting();
			if (setting == null)
				setting = player.LoadSetting();
			if (player.Model == null)
				player.LoadFight();
			if (enemy.Model == null)
				enemy.LoadFight();

			Logic.Instance.InitBoxers(player, enemy);
			enemy.Score = 0;

			//Init effects
			particleSystem = new ParticleSystem2d(GameData.GestureParticles);
			particleSystem.Affectors.Add(new FadeAffector());
			particleSystem.Texture = Graphics.GetTexture("Particle");

			Particle2d lineEmitterParticle = new Particle2d();
			lineEmitterParticle.LifeTime = 1f;
			lineEmitter = new PressureEmitter(lineEmitterParticle);
			lineEmitter.ParticleCount = GameData.GestureEmitterCount;
			lineEmitter.TimeBased = true;
			// Stays disabled until OnRender2 accepts a second gesture point.
			lineEmitter.Enabled = false;
			particleSystem.Emitters.Add(lineEmitter);
		}

		/// <summary>
		/// Must run before Reset and the render methods, because they use the camera, light and hit
		/// particle system created here.
		/// </summary>
		public void Init()
		{
			camera = new Camera();
			camera.Far = float.PositiveInfinity;
			camera.Near = 2f;

			controller = new MayaCameraController(camera);

			#region Stencil Shadow
			if (StencilShadow.Effect != null) {}
			#endregion

			light = new SpotLight(new Vector3(-4.5f, 10, -5));
			// The light aims at the origin; from (-4.5, 10, -5) the direction is the unit vector
			// of (4.5, -10, 5).
			light.Direction = Vector3.Unit(new Vector3(0, 0 ,0) - light.Position);
			light.Alpha = 0.7f;
			light.MaxRadius = 50;
			light.Diffuse = diffuseLight;
			light.Ambient = Color.From(255, 69, 69, 69);
			light.Bind(ShaderConstants.Instance["light"]);
			// Finish removes this handler, so Init and Finish must be paired.
			ShaderConstants.Instance["vLight"].UpdateHandler += light.UpdateObjectSpacePosition;

			material = new Material();
			material.Fill(ShaderConstants.Instance["material"]);
			
			//hit effect
			hitParticleSystem = new ParticleSystem(16);
			hitParticleSystem.Affectors.Add(new AnimationAffector(1f/16));
			hitParticleSystem.Texture = Graphics.GetTexture("HitParticle");
			hitParticleSystem.SubTextures = SubTexture.Create(Graphics.GetTexture("HitParticle"), 12, 4);
			
			//render callbacks
			renderGeometry = new RenderHandler(RenderGeometry);
			renderShadowGeometry = new RenderHandler(RenderShadowGeometry);
			renderShadows = new RenderHandler(RenderShadows);
			renderModels = new RenderHandler(RenderModels);
			renderSetting = new RenderHandler(RenderSetting);
			renderParticleSystem = new RenderHandler(renderParticleSystems);
		}

		public void OnMouse(Vector3 position, MouseButton button, bool pressed, bool doGesture)
		{
			if (InputEngine.Instance.Keyboard.IsDown(Key.LeftAlt))
			{
				if (InputEngine.Instance.Mouse.IsDown(MouseButton.Left))
				{
					// With LeftAlt held, a left drag moves the light by the mouse delta with Y and
					// Z swapped, scaled by 3.
					light.Position += InputEngine.Instance.Mouse.Delta.XZY * 3;
				}
				else if (InputEngine.Instance.Mouse.IsDown(MouseButton.Middle))
				{
					light.Direction = Vector3.Rotate(light.Direction, InputEngine.Instance.Mouse.Delta.Y, InputEngine.Instance.Mouse.Delta.X);
				}
			}

			if (doGesture)
			{
				// A new left press discards the previous stroke before any points are added.
				if (button == MouseButton.Left && pressed)
					gestureBuilder.Reset();

				if (button == MouseButton.Right && pressed == true)
				{
					if (defend != null)
						defend();
				}
				else if (button == MouseButton.Left && !pressed && gestureBuilder.PathLength >= 0.015f)
				{
					gestureBuilder.Fill(gesture);
					lineEmitter.Enabled = false;
					if (gestureFinished != null)
						gestureFinished(gesture);
				}
			}
		}

		public void OnKey(Key key, bool pressed)
		{
			// Debug speed keys: F12 adds 0.2, F11 subtracts 0.2 and clamps at zero so time never
			// runs backwards, and F9 restores normal speed.
			if (key == Key.F12 && pressed)  // increase speed
				timeFactor += 0.2f;
			else if (key == Key.F11 && pressed)
			{
				timeFactor -= 0.2f;
				if (timeFactor <= 0)
					timeFactor = 0;
			}
			else if (key == Key.F9)
				if (pressed)
					timeFactor = 1;

			// Debug keys that trigger a damage flash or force enemy hits without real input.
			if (key == Key.NumPad5)
			{
				if (pressed)
					ShowDamageLight(1);
			}

			if (key == Key.P)
			{
				if(pressed)
					enemy.DoCommand("Hit.Left");
			}

			if (key == Key.B)
			{
				if(pressed)
					enemy.DoCommand("Hit.Right");
			}

			if (key == Key.Up)
			{
				if(pressed)
					enemy.DoCommand("Hit.Uppercut");
			}

			if (key == Key.Down)
			{
				if(pressed)
					enemy.DoCommand("Hit.Low");
			}
		}

		/// <summary>
		/// Releases per-fight state and unsubscribes the shader handlers so the shared shader
		/// constants stop calling into this scene.
		/// </summary>
		public void Finish()
		{
			actionManager.Clear();

			player.EndFight();
			enemy.EndFight();
			
			setting = null;
					
			Graphics.GetEffect("FxProject").Constants["mTextureProjection"].UpdateHandler -= projectedMatrix2;
			ShaderConstants.Instance["vLight"].UpdateHandler -= light.UpdateObjectSpacePosition;

			matrixCameraFinished = null;
			exhaustedLight = null;
			defend = null;
			gestureFinished = null;

			History.Reset();
			projectionShadow = null;

			renderGeometry = null;
			renderShadowGeometry = null;
			renderShadows = null;
			renderModels = null;
			renderSetting = null;
			renderParticleSystem = null;
		}
		
		public float OnRender1(float deltaTime, bool updateAI)
		{
			// The chain runs on unscaled time because the matrix camera sets timeFactor to 0; with
			// scaled time it would never advance.
			if (matrixChain != null && !matrixChain.IsFinished)
				matrixChain.Update(deltaTime);
			else
				actionManager.Update(deltaTime * timeFactor);
			
			// The order of multiplication matters: the matrix-camera spin comes first, and the
			// special-camera offset is applied last.
			camera.View = matrixMatrix * cameraBase * wobbleCamera * dynamicCamera * specialCamera;
			
			deltaTime *= timeFactor;
			
			// The camera is still updated without a player model, but animation and AI are
			// skipped.
			if (player.Model == null) return deltaTime;
			if (updateAI) enemy.AI.Update(deltaTime * enemy.Speed);
			player.OnRender(deltaTime);
			enemy.OnRender(deltaTime);
			
			
			int inx = player.Model.Skeleton.RootJoint.Index;
			// Horizontal offset of the player's root joint from its binding pose; Y is zeroed so
			// the camera follows sideways motion without bobbing.
			Vector3 posi = player.Model.Skeleton.Animated[inx].TranslationVector - player.Model.Skeleton.BindingPose[inx].TranslationVector;
			posi.Y = 0;
			// Exponential smoothing at rate 7 per second: at deltaTime 1/60 the camera closes
			// about 11.7% of the remaining gap each frame.
			dynamicCamera.TranslationVector += (posi - dynamicCamera.TranslationVector) * 7 * deltaTime;
			return deltaTime;
		}

		private void UpdateLight()
		{
			// Red is blended in by the damage factor first, then blue by the exhaustion factor, so
			// exhaustion tints the already reddened color.
			Vector4 vec4Light = Color.Vector4(diffuseLight);

			if (damageLightFactor == 0 && exhaustedLightFactor == 0)
				light.Diffuse = Color.From(vec4Light);
			else
			{
				Vector4 vDamageLight = Color.Blend(vec4Light, new Vector4(1, 0, 0, 1), damageLightFactor);
				Vector4 vExhaustedLight = Color.Blend ( vDamageLight, new Vector4(0, 0, 1, 1), exhaustedLightFactor);
				light.Diffuse = Color.From(vExhaustedLight);
			}
		}

		/// <summary>
		/// The factor travels as the action's object and scales the wobble amplitude in
		/// wobble_OnUpdate.
		/// </summary>
		public void CameraWobble(float factor)
		{
			wobble = new Action("Wobble", 1f, factor);
			wobble.OnUpdate += wobble_OnUpdate;
			actionManager.Add(wobble);
		}
		
		void StartSpecialCamera()
		{
			// This local shadows the specialCamera field; the update callback writes the field,
			// moving the view 0 to 3 units along Z over 0.4 seconds.
			Action specialCamera = new Action("Start Special", 0.4f);
			specialCamera.OnUpdate += startSpecial_OnUpdate;
			actionManager.Add(specialCamera);
		}

		void StopSpecialCamera()
		{
			// This runs the reverse ramp, taking the offset from 3 back to 0 over 0.4 seconds.
			Action specialCamera = new Action("Stop Special", 0.4f);
			specialCamera.OnUpdate += stopSpecial_OnUpdate;
			actionManager.Add(specialCamera);
		}

		/// <summary>
		/// Over t from 0 to 1, the tint rises to the full factor during the first 20% and then
		/// fades to zero. For example, with factor 0.6 at t=0.1, t becomes 0.5 and the tint is 0.3;
		/// at t=0.6 it is also 0.3.
		/// </summary>
		void damageLight_OnUpdate(IAction action, float t)
		{
			if (t < 0.2f)
				t = 1 - t * 5;
			else
				t = (t - 0.2f) / 0.8f;

			float factor = (float)action.Object;
			damageLightFactor = factor - factor * t;
			UpdateLight();
		}

		/// <summary>
		/// This uses the same 20% rise and 80% fade at full strength; listeners get the raw
		/// progress t.
		/// </summary>
		void exhaustedLight_OnUpdate(IAction action, float t)
		{
			if (t < 0.2f)
				exhaustedLightFactor = t * 5;
			else
				exhaustedLightFactor = 1 - (t - 0.2f) / 0.8f;

			UpdateLight();
			if (exhaustedLight != null)
				exhaustedLight(t);
		}

		void wobble_OnUpdate(IAction action, float t)
		{
			float factor = (float)action.Object;
			// Two sine oscillations of 4.5 and 7 cycles over the action, with amplitudes 0.08 and
			// 0.16 times the factor. The (1 - t) term damps them linearly to zero at the end.
			wobbleCamera = Matrix4.Rotation((float)Math.Sin(t * Math.PI * 9) * 0.08f * factor * (1 - t),
				(float)Math.Sin(t * Math.PI * 14) * 0.16f * factor * (1 - t), 0);
		}

		void player_OnDamage(Boxer boxer, float damage)
		{
			// Damage slot 1 tracks the player and slot 0 the enemy, and hits taken in no-damage
			// mode are not recorded.
			if(!boxer.NoDamageMode)
				History.Damage[1] += damage;

			if (GameData.DamageLight)
				ShowDamageLight(0.2f + Basic.Clamp(damage / 4.0f, 0.2f, 0.8f));
			if (GameData.CameraWobble)
				CameraWobble(Basic.Clamp((damage - 8) / 8.0f, 0.2f, 1.0f));
			if(boxer.Health < 0)
				DoMatrixCamera();
		}

		void enemy_OnDamage(Boxer boxer, float damage)
		{
			if (!boxer.NoDamageMode)
				History.Damage[0] += damage;

			if (boxer.Health < 0)
				DoMatrixCamera();
		}

		/// <summary>
		/// Builds a 0.2-second wait followed by a spin. Its length comes from the enemy's current
		/// BoxState MatrixTime, or 2 seconds otherwise. Starting the spin freezes time, and
		/// finishing it restores time and raises MatrixCameraFinished.
		/// </summary>
		public void DoMatrixCamera()
		{
			matrixChain = new ActionChain("matrixChain");
			matrixChain.Add(new Action("wait", 0.2f));
			float neededTime = 2;
			if (enemy.StateMachine.Current is BoxState)
				neededTime = (enemy.StateMachine.Current as BoxState).MatrixTime;
			matrixCamera = new Action("matrixCamera", neededTime);
			matrixCamera.SimpleStarted += matrixCamera_SimpleStarted;
			matrixCamera.OnSimpleUpdate += matrixCamera_OnSimpleUpdate;
			matrixCamera.Finished += matrixCamera_Finished;
			matrixChain.Add(matrixCamera);
		}
		
		void matrixCamera_OnSimpleUpdate(float t)
		{
			// This makes one full turn about Y as t goes from 0 to 1.
			matrixMatrix = Matrix4.RotationY(t * Basic.PI * 2);
		}

		void matrixCamera_SimpleStarted()
		{
			timeFactor = 0;
		}

		void startSpecial_OnUpdate(IAction action, float t)
		{
			float factor = t;
			specialCamera = Matrix4.Translation(0, 0, 3 * factor);
		}

		void stopSpecial_OnUpdate(IAction action, float t)
		{
			float factor = 1 - t;
			specialCamera = Matrix4.Translation(0, 0, 3 * factor);
		}

		void player_ReturnToIdle(BoxState state)
		{
			// Speeds of 1.98 and above are kept; anything lower snaps back to normal speed.
			if (player.Speed < 1.98f)
				player.Speed = 1;

			if (state.IsA(player.StateMachine["Attack.Special"]))
				StopSpecialCamera();
		}

		void player_AttackStarted(AttackState state)
		{
			if (state.IsA(player.StateMachine["Attack.Special"]))
				StartSpecialCamera();
		}

		public void OnRender2(float deltaTime, bool enableParticle, IMouse mouse)
		{
			// This is evaluated before the new point is added, so the trail only shows once the
			// builder holds two points and the emitter spans a non-empty segment.
			enableParticle = enableParticle && gestureBuilder.Count > 1 && lineEmitter.Start != lineEmitter.End;
			var pressed = mouse.IsDown(MouseButton.Left);

			if (pressed)
			{
				Vector2 pos = new Vector2(mouse.Position.X, mouse.Position.Y);
				if (gestureBuilder.AddPoint(pos, deltaTime))
				{
					// The emitter segment slides forward: the previous end becomes the start, and
					// the new point, mapped to clip space, becomes the end.
					lineEmitter.Start = lineEmitter.End;
					lineEmitter.Pressure = mouse.Position.Z;
					lineEmitter.End = new Vector3(Calc2d(pos, Vector2.Zero));

					lineEmitter.Enabled = pressed && enableParticle;
				}
			}

			ZBufferState.Apply(true, Compare.LessEqual, true);
			CullModeState.Apply(CullMode.CounterClockwise);
			TextureAddressState.Apply(0, TextureAddress.Border);

			// The debug camera controller takes over cameraBase only while LeftControl is held and
			// debugging is enabled.
			if (InputEngine.Instance.Keyboard.IsDown(Key.LeftControl) && GameData.EnableDebug)
				cameraBase = controller.Update(deltaTime);

			camera.Apply();

			if (GameData.UseSkinning)
			{
				player.Model.Update();
				enemy.Model.Update();
			}
			IShaderConstant global;
			switch (GameData.Shadow)
			{
				case ShadowMode.StencilShadow:
					// The stencil mode runs four passes. A depth pass comes first. Next is an
					// ambient-only pass at equal depth with the diffuse set to black. Then shadow
					// volumes are drawn into the stencil. Finally, a fully lit pass is drawn only
					// where the stencil is still 0.
					Device.ClearStencil = 0;
					Device.Clear(Purple.Graphics.ClearFlags.Target | Purple.Graphics.ClearFlags.ZBuffer | Purple.Graphics.ClearFlags.Stencil);

					player.Model.UpdateShadow(light, player.Matrix, true);
					enemy.Model.UpdateShadow(light, enemy.Matrix, true);

					Effect.Effect.Render(Graphics.GetEffect("FxRenderDepth"), renderGeometry);
					global = ShaderConstants.Instance["light"];
					global.Children["Diffuse"].Set(new Vector4(0, 0, 0, 1));
					Device.Instance.RenderStates.ZBufferWriteEnable = false;
					Device.Instance.RenderStates.ZBufferFunction = Compare.Equal;

					Effect.Effect.Render(player.Model.Effect, renderShadowGeometry);

					Device.Instance.RenderStates.StencilReference = 0;
					Effect.Effect.Render(StencilShadow.Effect, renderShadows);
					StencilState.Apply(true, Compare.Equal, StencilOperation.Keep, StencilOperation.Keep, StencilOperation.Keep);
					// This restores the true ambient value, which RenderShadowGeometry left
					// multiplied by 1.5.
					global.Children["Ambient"].Set(light.AmbientVector);
					global.Children["Diffuse"].Set(light.DiffuseVector);

					Effect.Effect.Render(player.Model.Effect, renderGeometry);

					StencilState.Apply(false);
					break;
				
				case ShadowMode.Projective:
					global = ShaderConstants.Instance["light"];
					global.Children["Ambient"].Set(light.AmbientVector);
					global.Children["Diffuse"].Set(light.DiffuseVector);
					if (projectionShadow == null)
					{
						// Shadow texture size scales with texture quality. For example, ShadowSize
						// 512 at quality 0.3 gives a factor of 0.25 and a 128 by 128 texture;
						// above 0.5 the full size is used.
						float TextureQualityFactor = 1;
						if (GameData.TextureQuality <= 0.1)
							TextureQualityFactor = 0.125f;
						else if (GameData.TextureQuality <= 0.3)
							TextureQualityFactor = 0.25f;
						else if (GameData.TextureQuality <= 0.5)
							TextureQualityFactor = 0.5f;
						
						projectionShadow = new ProjectionShadow((int)(GameData.ShadowSize * TextureQualityFactor), (int)(GameData.ShadowSize * TextureQualityFactor));
						Graphics.GetEffect("FxProject").Constants["mTextureProjection"].UpdateHandler += projectedMatrix2;
					}

					projectionShadow.BeginRender(light);
					// Occluders are drawn onto a white clear, and the clear color is restored so
					// later clears are unaffected.
					int clearColor = Device.ClearColor;
					Device.ClearColor = Color.White;
					Device.Clear(Purple.Graphics.ClearFlags.Target);
					Device.ClearColor = clearColor;
					Effect.Effect.Render(Graphics.GetEffect("FxOccluder"), renderModels);
					projectionShadow.EndRender();

					Device.Clear(Purple.Graphics.ClearFlags.Target | Purple.Graphics.ClearFlags.ZBuffer);
					Effect.Effect.Render(player.Model.Effect, renderModels);
					// The setting is drawn with the occluder texture projected onto it through the
					// matrix supplied by projectedMatrix2.
					Graphics.GetEffect("FxProject").Constants["projectionTexture"].Set(projectionShadow.OccluderTexture);
					Effect.Effect.Render(Graphics.GetEffect("FxProject"), renderSetting);

					// This unbinds the shadow textures so later draws do not sample them.
					Device.Instance.TextureStages[0] = null;
					Device.Instance.TextureStages[1] = null;
				break;

				case ShadowMode.None:
					Device.Clear(Purple.Graphics.ClearFlags.Target | Purple.Graphics.ClearFlags.ZBuffer);
					global = ShaderConstants.Instance["light"];
					global.Children["Ambient"].Set(light.AmbientVector);
					global.Children["Diffuse"].Set(light.DiffuseVector);
					Effect.Effect.Render(player.Model.Effect, renderGeometry);
				break;

				default:
					throw new NotSupportedException("Shadow: " + GameData.Shadow + " not supported!");
			}

			// Particles are depth-tested without depth writes. Each boxer's particle systems are
			// updated under that boxer's world matrix, then all are drawn through the player's
			// first system's effect.
			CullModeState.Apply(CullMode.CW);
			ZBufferState.Apply(true, Compare.LessEqual, false);
			Device.Instance.Transformations.World = enemy.Matrix;
			enemy.UpdateParticles(deltaTime);
			Device.Instance.Transformations.World = player.Matrix;
			player.UpdateParticles(deltaTime);
			Effect.Effect.Render(player.ParticleSystems[0].Effect, renderParticleSystem);

			hitParticleSystem.Update(deltaTime);
			Effect.Effect.Render(hitParticleSystem.Effect, hitParticleSystem);
			
			// Gesture particles are drawn last with depth testing and culling off, so they overlay
			// everything.
			CullModeState.Apply(CullMode.None);
			ZBufferState.Apply(false, Compare.Always, false);
			particleSystem.Update(deltaTime);
			Effect.Effect.Render(particleSystem.Effect, particleSystem);
		}

		public void Reset()
		{
			History.Reset();
			// Dropping the chain returns OnRender1 to updating the action manager.
			matrixCamera = null;
            matrixChain = null;
            player.Reset();
            enemy.Reset();

			player.ReturnToIdle += player_ReturnToIdle;
			player.AttackStarted += player_AttackStarted;

			// The attack-finished events are cross-wired so that each boxer reacts to the other's
			// attacks.
			enemy.AttackFinished += player.HandleEnemyAttackFinished;
			player.AttackFinished += enemy.HandleEnemyAttackFinished;

			enemy.AI = new SimpleAI();
			enemy.AI.SetBoxers(player, enemy);
			enemy.OnDamage += enemy_OnDamage;

			// With a null AI the player is driven by input, while the enemy gets a fresh SimpleAI
			// that knows both boxers.
			player.AI = null;
			player.OnDamage += player_OnDamage;
			player.OnExhausted += ShowExhaustedLight;
			
			enemy.InitFight(false, hitParticleSystem);
			player.InitFight(true, hitParticleSystem);

			// Both boxers start in Idle, and their models are updated so their poses match before
			// the first frame.
			enemy.StateMachine.Set("Idle");
			player.StateMachine.Set("Idle");
			enemy.Model.Update();
			player.Model.Update();

			Log.Spam("Reset: " + enemy.Path);
            // Models cast stencil shadow volumes only in stencil shadow mode.
            enemy.Model.Shadowed = GameData.Shadow == ShadowMode.StencilShadow;
			Log.Spam("Reset: " + player.Path);
            player.Model.Shadowed = GameData.Shadow == ShadowMode.StencilShadow;
			using (Profiler.Instance.Sample("InitBoxers"))
				Logic.Instance.InitBoxers(player, enemy);
		}

        public void RenderGeometry2(IEffect effect)
        {
            Device.Instance.Transformations.World = Player.Matrix;
            Player.Model.Render(effect);
        }

        public void RenderModels(IEffect effect)
        {
            Device.Instance.Transformations.World = Player.Matrix;
            Player.Model.Render(effect);

            Device.Instance.Transformations.World = Enemy.Matrix;
            Enemy.Model.Render(effect);
        }

        public void RenderSetting(IEffect effect)
        {
            Device.Instance.Transformations.World = Matrix4.Translation(0, 0, 0);
            this.Setting.Render(effect);
        }

        /// <summary>
        /// Draws the boxers and then the setting; the depth, lit and unshadowed passes use this.
        /// </summary>
        public void RenderGeometry(IEffect effect)
        {
            RenderModels(effect);
            RenderSetting(effect);
        }

        /// <summary>
        /// The ambient light is raised to 2.5 times for the boxers and 1.5 times for the setting,
        /// and left at 1.5 times when this returns.
        /// </summary>
        public void RenderShadowGeometry(IEffect effect)
        {
            IShaderConstant shader = ShaderConstants.Instance["light"];
            shader.Children["Ambient"].Set(Color.Multiply(light.AmbientVector, 2.5f));

            Device.Instance.Transformations.World = player.Matrix;
            player.Model.Render(effect);
            Device.Instance.Transformations.World = enemy.Matrix;
            enemy.Model.Render(effect);

            shader.Children["Ambient"].Set(Color.Multiply(light.AmbientVector, 1.5f));
            Device.Instance.Transformations.World = Matrix4.Translation(0, 0, 0);
            setting.Render(effect);
        }

        /// <summary>
        /// Draws only the shadow volumes of both boxers, for the stencil pass.
        /// </summary>
        public void RenderShadows(IEffect effect)
        {
            Device.Transformations.World = Player.Matrix;
            Player.Model.RenderShadow(effect);
            
            Device.Transformations.World = Enemy.Matrix;
            Enemy.Model.RenderShadow(effect);
        }

		public void SetRenderStates()
		{
			CullModeState.Apply(CullMode.CounterClockwise);

			TextureFilterState.Apply(0, TextureFilter.Linear, TextureFilter.Linear, TextureFilter.Linear);
			AlphaState.Apply(true, Blend.SourceAlpha, Blend.InverseSourceAlpha);
            ZBufferState.Apply(true, Compare.Less, true);
		}

		void projectedMatrix(IShaderConstant constant)
		{
			constant.Set(Device.Instance.Transformations.World * shadowMap.ViewProjection);
		}

		/// <summary>
		/// Combines the current world matrix with the shadow's view-projection so FxProject can map
		/// vertices into the occluder texture.
		/// </summary>
		void projectedMatrix2(IShaderConstant constant)
		{
			constant.Set(Device.Instance.Transformations.World * projectionShadow.ViewProjection);
		}

		void Emit2d(Vector2 pos, Vector2 speed)
		{
			particleSystem.Emit(new Particle2d(pos, speed));
		}

		/// <summary>
		/// Scales the gesture so its larger bounding-box side is 0.3 and centers it on the box
		/// center. For example, a 0.6 by 0.2 box gives a factor of 0.5. It then emits one particle
		/// at the start and one at each accumulated segment end.
		/// </summary>
		void DrawGesture(Gesture gesture, Vector2 offset)
		{
			AABB aabb = gesture.BoundingBox;
			float factor = 0.3f / Math.Max(aabb.Size.X, aabb.Size.Y);

			Vector2 pos = Vector2.Zero;
			Emit2d(Calc2d(-new Vector2(aabb.Center.X, aabb.Center.Y) * factor, offset), Vector2.Zero);
			for (int i = 0; i < gesture.Segments.Length; i++)
			{
				pos += gesture.Segments[i];
				Vector2 tmp = (pos - new Vector2(aabb.Center.X, aabb.Center.Y)) * factor;
				Emit2d(Calc2d(tmp, offset), Vector2.Zero);
			}
		}

		/// <summary>
		/// Maps the 0 to 1 range to -1 to 1 and flips Y; for example, (0.75, 0.25) becomes (0.5,
		/// 0.5).
		/// </summary>
		Vector2 Calc2d(Vector2 vec, Vector2 offset)
		{
			return new Vector2((vec.X + offset.X - 0.5f) * 2.0f, -(vec.Y + offset.Y - 0.5f) * 2.0f);
		}

		void renderParticleSystems(IEffect effect)
		{
			for(int i = 0; i < enemy.ParticleSystems.Length; i++)
				enemy.ParticleSystems[i].Render(effect);
			for (int i = 0; i < player.ParticleSystems.Length; i++)
				player.ParticleSystems[i].Render(effect);
		}

		/// <summary>
		/// Ends the freeze started when the spin began.
		/// </summary>
		void matrixCamera_Finished(IAction action)
		{
			timeFactor = 1;
			if (matrixCameraFinished != null)
				matrixCameraFinished();
		}

		public void ShowDamageLight(float damageFactor)
		{
			// A 0.5-second flash whose strength is carried as the action's object.
			Action action = new Action("damageLight", 0.5f, damageFactor);
			action.OnUpdate += damageLight_OnUpdate;
			actionManager.Add(action);
		}

		public void ShowExhaustedLight()
		{
			// A 1-second blue pulse, also reported to ExhaustedLight listeners.
			Action action = new Action("exhaustedLight", 1.0f);
			action.OnUpdate += exhaustedLight_OnUpdate;
			actionManager.Add(action);
		}

        /// <summary>
        /// These are set in Init and cleared in Finish, and are passed to the effect renderer in
        /// OnRender2.
        /// </summary>
        RenderHandler renderGeometry = null;
        RenderHandler renderShadowGeometry = null;
        RenderHandler renderShadows = null;
        RenderHandler renderModels = null;
        RenderHandler renderSetting = null;
		
		RenderHandler renderParticleSystem = null;
	}
}
