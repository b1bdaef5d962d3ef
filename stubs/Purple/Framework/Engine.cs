// Stand-in for the engine library (Purple), which is not available: the engine's main loop.
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Purple.Framework;
using Purple.IO;

namespace Purple
{
	/// <summary>Runs an application: OnInit once, then OnRender(deltaTime) each frame on the
	/// WinForms message loop until Close, then OnClose.</summary>
	public class Engine
	{
		public static readonly Engine Instance = new Engine();
		IApplication application;
		Timer timer;
		Stopwatch clock = new Stopwatch();
		bool running;

		Engine()
		{
		}

		/// <summary>The token of the engine's signing key. The key is not available here: a placeholder
		/// that no assembly built here carries.</summary>
		public static readonly byte[] PublicKeyToken = new byte[8];

		IFileSystem fileSystem = RefFileSystem.Instance;
		/// <summary>Where the engine and the program read their data.</summary>
		public IFileSystem FileSystem
		{
			get { return fileSystem; }
			set { fileSystem = value; }
		}

		IFileSystem writeFileSystem = new RefFileSystem(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
		/// <summary>Where the program writes its own files: the user's home folder.</summary>
		public IFileSystem WriteFileSystem
		{
			get { return writeFileSystem; }
		}

		int maxFrameRate = 100;
		public int MaxFrameRate
		{
			get { return maxFrameRate; }
			set { maxFrameRate = value; }
		}

		Stopwatch totalClock = Stopwatch.StartNew();
		/// <summary>Milliseconds since the engine started.</summary>
		public long TotalTime
		{
			get { return totalClock.ElapsedMilliseconds; }
		}

		/// <summary>Starts the next frame's delta time from now, so a long pause is not passed on as one frame.</summary>
		public void ResetDeltaTime()
		{
			clock.Reset();
			clock.Start();
		}

		public void Connect(IApplication application)
		{
			this.application = application;
		}

		public void Run()
		{
			running = true;
			application.OnInit();
			Form form = application as Form ?? application.Control.FindForm();
			timer = new Timer();
			timer.Interval = System.Math.Max(1, 1000 / maxFrameRate);
			timer.Tick += new EventHandler(OnTick);
			clock.Start();
			timer.Start();
			if (running)
				System.Windows.Forms.Application.Run(form);
			timer.Stop();
			application.OnClose();
		}

		void OnTick(object sender, EventArgs e)
		{
			float deltaTime = (float)clock.Elapsed.TotalSeconds;
			clock.Reset();
			clock.Start();
			IRender render = application as IRender;
			if (running && render != null)
				render.OnRender(deltaTime);
		}

		/// <summary>Ends the loop; Run then calls the application's OnClose.</summary>
		public void Close()
		{
			running = false;
			System.Windows.Forms.Application.ExitThread();
		}
	}
}
