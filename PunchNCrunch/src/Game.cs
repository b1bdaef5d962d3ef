/*
 * The Windows form that hosts the game: it sets up files, settings, graphics and loading, then
 * hands rendering and input to one current game state at a time. OnInit layers the data archives
 * and the engine's file system under an EncryptionWrapper, loads settings, starts the graphics
 * engine and switches to a LoadingState that calls state_LoadStep once per step. When loading
 * ends, state_Finished picks the default fighters and switches to the intro. Main allows one
 * running instance and logs any exception rather than letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Purple;
using Purple.Graphics;
using Purple.Input;
using PunchNCrunch.GameStates;
using Purple.Sound;
using Purple.Framework;
using Purple.Serialization;
using Purple.Math;
using Purple.Graphics.Gui;
using Purple.Logging;
using Purple.IO;
using Purple.Tools;
using Purple.Graphics.TwoD;
using Purple.Actions;
using Purple.Profiling;
using System.Runtime.InteropServices;
using Purple.PlugIn;

namespace PunchNCrunch
{
    public class Game : PurpleForm
    {
        /// <summary>
        /// Game-level actions, ticked at the start of every frame before the current state renders.
        /// </summary>
        private ActionManager actionManager = new ActionManager();
        public ProfilingLogger ProfilingLogger = new ProfilingLogger();
        /// <summary>
        /// Index of the next boxer for the loading steps past 8 to create.
        /// </summary>
        private int currentBoxer;
        private IGameState currentState;
        private Boxer player = null;
        private Boxer enemy = null;
        public Boxer[] Boxers;
        public Boxer StickMan;        
        public IMouse Mouse;
        public IGamePad GamePad;
        private Image foolsCapImage;

        /// <summary>
        /// Windows API imports used at the end of OnInit to pin the main thread to one processor.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int SetThreadAffinityMask(int hThread,int dwThreadAffinityMask);

        [DllImport("kernel32.dll",SetLastError=true)]
        static extern int GetCurrentThread();

        private int score = 0;
        public int Score { get { return score; } set { score = value; } }

        public Boxer CurrentPlayer { get { return player; } set { player = value; } }
        public Boxer CurrentEnemy { get { return enemy; } set { enemy = value; } }

        protected override void OnInit()
        {            
            Text = "Punch'n'Crunch";

            Serializer.Instance.AddBinding(typeof(PunchNCrunch.HiscoreEntry), 1000, "HiscoreEntry");
            Serializer.Instance.AddBinding(typeof(AttackState), 1001, "AttackState");
            Serializer.Instance.AddBinding(typeof(Attack), 1002, "Attack");
            
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Game));
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
                       
            FileSystemCollection fs = new FileSystemCollection();
            // Archives named data*.dat in the working directory, sorted by name, for example
            // data.dat, data1.dat, data2.dat.
            string[] dataFiles = System.IO.Directory.GetFiles("./","data*.dat");
            Array.Sort(dataFiles);
            if (dataFiles.Length>0)
            {
                // The archive file system plug-in is registered only when at least one archive
                // exists, and before any archive is created.
                Purple.PlugIn.Factory.Instance.Register("FileSystem","SharpZipLib.dll","Purple.IO.SharpZipLib.FileSystem");
            }
            // Added from the last sorted name to the first, with the engine's own file system
            // added last: data2.dat, data1.dat, data.dat, then the engine's.
            for (int i = dataFiles.Length - 1; i >= 0; i--)
            {
                fs.Add((IFileSystem)Purple.PlugIn.Factory.Instance.Create("FileSystem", dataFiles[i]));
            }
            
            fs.Add(Engine.Instance.FileSystem);
                    
            // From here on every engine file access goes through the wrapper, so .pr names resolve
            // to their .enc files anywhere in this collection.
            Engine.Instance.FileSystem = new EncryptionWrapper(fs);                        

            Engine.Instance.MaxFrameRate = 150;
            // Settings are loaded before the checks below read the shadow, debug and foolscap
            // options.
            GameData.Load();

            Purple.PlugIn.Factory.Instance.Load("data/PlugIns.xml");

            // Stencil shadows need a depth format with stencil bits; any other mode takes the
            // shadow depth format.
            if (GameData.Shadow == ShadowMode.StencilShadow)
            {
                GameData.Settings.DepthFormat = Purple.Graphics.Format.D24S8;
            }
            else
            {
                GameData.Settings.DepthFormat = Purple.Graphics.Format.D24X8Shadow;
            }

            // Debug mode starts the graphics engine through InitNVPerfHud rather than Init, with
            // the same control and settings.
            if (GameData.EnableDebug)
            {
                GraphicsEngine.Instance.InitNVPerfHud(Control, GameData.Settings);
            }
            else
            {
                GraphicsEngine.Instance.Init(Control, GameData.Settings);
            }
                        
            QuadManager.Instance.TargetSize = new Vector2(1024, 768);

            // Nine fixed steps, 0 to 8, then one step per boxer. With 3 boxers, steps 9, 10 and 11
            // create boxers 0, 1 and 2.
            LoadingState state = new LoadingState(this,9+Boxer.CountBoxers());
            state.LoadStep += new IntEventHandler(state_LoadStep);
            state.Finished += new VoidEventHandler(state_Finished);
            SwitchState(state);

            if (GameData.ShowFoolscap)
            {
                // The overlay image loads from resources embedded in this assembly with automatic
                // resizing off, which is switched back on right after.
                TextureManager.Instance.AutoResize = false;
                ResourceFileSystem.Instance.Add(Assembly.GetExecutingAssembly());
                foolsCapImage = new Image(TextureManager.Instance.Load(ResourceFileSystem.Instance.Open("PunchNCrunch/foolscap.png")));
                // Anchored by its bottom-left corner at x 0.2 on the bottom edge.
                foolsCapImage.Position = new Vector2(0.2f, 1);
                foolsCapImage.Anchor = Purple.Graphics.Gui.Anchor.BottomLeft;
                TextureManager.Instance.AutoResize = true;
                AddFoolscap();
            }

            EnableDebugOverlay(GameData.EnableDebug);
            
            // Pins the calling thread to the first processor (mask 1) and logs the value the call
            // returns, which is the previous mask or 0 on failure.
            Log.Warning("Mask: " + SetThreadAffinityMask(GetCurrentThread(),1));
        }

        public void RemoveFoolscap()
        {
            // Remove and add both do nothing when the overlay is off, since the image is then
            // never loaded.
            if (GameData.ShowFoolscap)
            {
                TopGui.Remove(foolsCapImage);
            }
        }

        public void AddFoolscap()
        {
            if (GameData.ShowFoolscap)
            {
                TopGui.Add(foolsCapImage);
            }
        }

        private void state_LoadStep(int i)
        {
            using (Purple.Profiling.Profiler.Instance.Sample("Step " + i))
            {
                Log.Spam("LoadStep: " + i);
                // Steps must arrive in order. Step 8 allocates Boxers before the default branch
                // fills it, and step 1 loads the graphics whose Cursor image step 4 uses.
                switch (i)
                {
                    // Steps 0, 2 and 5 only fetch an engine instance, so any work that first
                    // access does falls into a step of its own.
                    case 0: GraphicsEngine ge = GraphicsEngine.Instance;
                        TextureManager.Instance.TextureQuality = GameData.TextureQuality;
                        break;
                    case 1:
                        Graphics.Load("data/gfxGame.pr");
                        break;
                    case 2:
                        InputEngine input = InputEngine.Instance;
                        break;
                    case 3:
                        InitInputEngine();
                        MouseCursor.Visible = false;
                        break;
                    case 4:
                        Mouse = Purple.Input.InputEngine.Instance.Mouse;
                        SetMouse(Mouse);
                        MouseCursor = Graphics.GetImage("Cursor");
                        MouseCursor.Position = new Vector2(0.5f, 0.5f);
                        MouseCursor.Visible = false;
                        break;
                    case 5:
                        SoundEngine se = Purple.Sound.SoundEngine.Instance;
                        break;
                    case 6:
                        Sounds.Init();
                        break;
                    case 7:
                        Sounds.Load("data/sounds.pr");
                        break;
                    case 8:
                        Boxers = new Boxer[Boxer.CountBoxers()];
                        StickMan = Boxer.CreateStickMan();
                        break;
                    // Each step past 8 creates the next boxer. currentBoxer is never reset, so
                    // these steps run through the boxer list once per Game object.
                    default:
                        Boxers[currentBoxer] = Boxer.CreateBoxer(currentBoxer);
                        currentBoxer++;
                        break;
                }
            }
        }

        /// <summary>
        /// Order matters. The old state closes before graphics memory is collected, and delta time
        /// is reset after the new state's OnInit, so its setup time doesn't count as one long
        /// frame.
        /// </summary>
        public void SwitchState(IGameState newState)
        {
            if (currentState != null)
            {
                currentState.OnClose();
            }
            currentState = newState;
            CollectGfx();
            newState.OnInit();
            Engine.Instance.ResetDeltaTime();
        }

        public void CollectGfx()
        {
            // Managed device resources go first, then a full collection that waits for finalizers,
            // then the texture manager's online data.
            Device.Instance.DisposeManagedResources();
            System.GC.Collect();                      
            System.GC.WaitForPendingFinalizers();
            TextureManager.Instance.DisposeOnlineData();
        }

        protected override void OnClose()
        {            
            Sounds.Close();
            Device.Instance.Dispose();            
        }

        protected override void PreRender(float deltaTime)
        {
            base.PreRender(deltaTime);
        }

        protected override void OnRender(float deltaTime)
        {          
            actionManager.Update(deltaTime);
            if (currentState != null)
            {
                currentState.OnRender(deltaTime);
            }
            Sounds.Update(deltaTime);              
        }
      
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                   TypeRegistry.Init(false);

                using (SingleInstance instance = new SingleInstance("foolscap:PunchNCrunch"))
                {
                        
                    // A second launch only brings the running window to the front and returns.
                    if (!instance.IsFirst)
                    {
                        Log.Error("Punch'n'Crunch already started!");
                        instance.BringFirstToFront();
                        return;
                    }
                    
                    // Log output goes to a file when the first argument is -d in any letter case,
                    // or when debug is enabled in the game data.
                    if ((args.Length >0 && args[0].ToLower()=="-d") || (GameData.EnableDebug))
                    {
                        Log.Logger.Listeners += new FileListener("Log.txt");
                    }
                    // The executable must be signed with the engine's public key token. Otherwise
                    // the exception thrown here reaches the catch below and is only logged.
                    if (!PlugIn.IsSigned(Assembly.GetExecutingAssembly(), Engine.PublicKeyToken))
                    {
                        throw new Exception("Punch'n'Crunch assembly error!");
                    }
                    StartGame();
                    // After the game loop ends, a collection runs both before and after the
                    // texture data is disposed.
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    TextureManager.Instance.DisposeOnlineData();
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occured: " + ex.ToString());
            }
            catch
            {
                Log.Error("Exception occured: Fatal Error");
            }
        }

        private static void StartGame()
        {
            Game game = new Game();
            game.Run();
        }

        protected override void OnKey(Key key, bool pressed)
        {
            if (currentState != null)
            {
                // The current state receives keys only in debug mode. Escape and the debug
                // shortcuts below are handled here whatever the state.
                if (GameData.EnableDebug)
                {
                      currentState.OnKey(key,pressed);
                }
            }

            if (pressed)
            {
                switch (key)
                {
                    case Key.Escape:
                        Exit();
                        break;
                }
                if (GameData.EnableDebug)
                {
                    switch (key)
                    {
                        case Key.F2:
                            SwitchState(new SelectionState(this, GameMode.Single));
                            break;
                        case Key.F3:
                            SwitchState(new FightState(this, GameMode.Single));
                            break;
                        case Key.F4:
                            SwitchState(new HiscoreState(this, 0, GameMode.Challenge));
                            break;
                        case Key.F5:
                            SwitchState(new OptionState(this));
                            break;
                        // R and T set the player's or the enemy's health to zero.
                        case Key.R:
                            player.Health = 0;
                            break;
                        case Key.T:
                            enemy.Health = 0;
                            break;
                    }
                }
            }            
        }

        protected override void OnChar(char keyChar)
        {
            if (currentState != null)
            {
                currentState.OnChar(keyChar);
            }
        }

        protected override void OnMouse(Vector3 position, MouseButton button, bool pressed)
        {
            if (currentState != null)
            {
                currentState.OnMouse(position, button, pressed);
            }
        }

        private void state_Finished()
        {
            // Needs at least three boxers, since indices 1 and 2 become the default player and
            // enemy for the intro.
            CurrentPlayer = Boxers[1];
            CurrentEnemy = Boxers[2];
            IGameState introState = new PunchNCrunch.GameStates.IntroState(this);
            SwitchState(introState);
        }

        public int CalcBoxerIndex(Boxer boxer)
        {
            // Compares by reference and returns -1 for a boxer that isn't in Boxers.
            for (int i = 0; i < Boxers.Length; i++)
            {
                if (Boxers[i] == boxer)
                {
                    return i;
                }
            }
            return -1;
        }

        public void Unlock(Boxer boxer)
        {
            int index = CalcBoxerIndex(boxer);
            // Boxers not found, and indices beyond the lock table, are ignored.
            if (index < 0 || index >= GameData.Locked.Length)
            {
                return;
            }

            // The sound plays only when a boxer goes from locked to unlocked, so repeated calls
            // stay silent.
            if (GameData.Locked[index])
            {
                GameData.Unlock(index);
                Sounds.Get("Unlock").Play();
            }
        }
    }
}
