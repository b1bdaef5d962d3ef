// Stand-in for the engine library (Purple), which is not available: the engine's main loop.
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Purple.Framework;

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
			timer.Interval = 10;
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
