using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICApplication;
using Purple.Graphics;
using Xunit;
using App = ICApplication.Application;
using D3D = Microsoft.DirectX.Direct3D;

namespace Tests
{
	/// <summary>003's jobs as the program joins them: Application run by the engine loop, its
	/// menu and slider handlers called on the UI thread, the plug-ins loaded from bin/.</summary>
	[Collection("Graphics")]
	public class ICApplicationTests
	{
		// Area 1: 10 x 10 with 100 people, area 2: 20 x 10 with 900; two triangles each.
		const string Gen = "1\n0 0\n10 0\n10 10\n0 10\nEND\n2\n10,0\n30,0\n30,10\n10,10\nEND\nEND\n";
		const string Dat = "1 100 Northland\n2 900 Southland\n";

		static object Get(App app, string name)
		{
			return typeof(App).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
		}

		static void Call(App app, string name, params object[] args)
		{
			typeof(App).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, args);
		}

		static Stream Text(string text)
		{
			return new MemoryStream(Encoding.ASCII.GetBytes(text));
		}

		/// <summary>A .gen file of many small squares, slow enough to be cancelled; a step over 1
		/// leaves gaps, so no two squares share a vertex.</summary>
		static Stream BigGen(int areas, int step = 1)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < areas; i++)
				b.AppendFormat("{0}\n{1} 0\n{2} 0\n{2} 1\n{1} 1\nEND\n", i, i * step, i * step + 1);
			return Text(b.ToString());
		}

		static D3D.Device Managed()
		{
			return (D3D.Device)Device.Instance.PlugIn.GetType().GetProperty("ManagedDevice").GetValue(Device.Instance.PlugIn, null);
		}

		/// <summary>Pumps the message loop (idle timer, engine frames) until done holds.</summary>
		static void Pump(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!done()) {
				Assert.True(DateTime.Now < end, "timed out");
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		/// <summary>Runs the program as Main does and, once its loop runs, the body on its UI
		/// thread; closes the window afterwards. Returns the closed application.</summary>
		static App Run(Action<App> body)
		{
			App app = null;
			Exception error = null;
			Thread thread = new Thread(() => {
				app = new App();
				System.Windows.Forms.Timer start = new System.Windows.Forms.Timer { Interval = 50 };
				start.Tick += (s, e) => {
					start.Stop();
					try { body(app); } catch (Exception ex) { error = ex; }
					if (!app.IsDisposed && app.Visible)
						app.Close();
				};
				start.Start();
				app.Run();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(60000), "the program did not end");
			// The program disposed its device on exit; the next run gets new devices, as a new process would.
			object plugIn = Purple.PlugIn.Factory.Instance.Create("GraphicsEngine");
			plugIn.GetType().GetField("devices", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(plugIn, null);
			if (error != null)
				throw new Exception("in the program", error);
			return app;
		}

		/// <summary>Loads the two squares (and the data) and waits until their mesh is drawn.</summary>
		static void Load(App app, bool data)
		{
			// A count left by an earlier draw on the shared device must not pass for this one.
			typeof(D3D.Device).GetProperty("LastIndexedPrimitiveCount").SetValue(Managed(), 0, null);
			// A mesh drawn before must not pass for this one either.
			object mesh = Get(app, "mesh");
			Call(app, "LoadGisTextStream", Text(Gen));
			Pump(() => Get(app, "mesh") != mesh && Managed().LastIndexedPrimitiveCount > 0);
			if (data) {
				mesh = Get(app, "mesh");
				Call(app, "LoadDataTextStream", Text(Dat));
				Pump(() => Get(app, "mesh") != mesh);
			}
		}

		[Fact]
		public void StartShowsTheWindowAndRendersThroughBothPlugIns()
		{
			Run(app => {
				Pump(() => Managed().LastClearFlags == (D3D.ClearFlags.Target | D3D.ClearFlags.ZBuffer));
				Assert.True(app.Visible);
				Assert.True(Purple.Input.InputEngine.Initialized);
				Assert.EndsWith(Path.Combine("bin", "DirectX9.dll"), Device.Instance.PlugIn.GetType().Assembly.Location);
			});
		}

		[Fact]
		public void OpenGisTextDrawsTheTessellatedMap()
		{
			Run(app => {
				Load(app, false);
				Assert.Equal(4, Managed().LastIndexedPrimitiveCount);
			});
		}

		[Fact]
		public void OpenDataTextRebuildsTheMeshWithTheFirstInfluenceValue()
		{
			Run(app => {
				Load(app, true);
				Map map = (Map)Get(app, "map");
				Assert.Equal(100, map.GetArea(1).InfluenceValue);
				// Data opened while a map is still being read waits for the whole map.
				Call(app, "LoadGisTextStream", BigGen(6000));
				Pump(() => Get(app, "progressDialog") != null);
				object mesh = Get(app, "mesh");
				Call(app, "LoadDataTextStream", Text(Dat));
				Pump(() => Get(app, "mesh") != mesh);
				Assert.Equal(6000, map.Areas.Count);
				Assert.Equal(100, map.GetArea(1).InfluenceValues[0]);
			});
		}

		[Fact]
		public void ReopeningGisTextTessellatesOnceWithFreshFigures()
		{
			Run(app => {
				Load(app, true);
				Func<int> firstVertexTriangles = () => ((MapPolygon)((System.Collections.DictionaryEntry)((Map)Get(app, "map")).Polygons.Cast<object>().First()).Value)[0].InTriangles.Count;
				int triangles = firstVertexTriangles();
				object mesh = Get(app, "mesh");
				Call(app, "LoadGisTextStream", Text(Gen));
				Pump(() => Get(app, "mesh") != mesh);
				Assert.Equal(triangles, firstVertexTriangles());
				// No influence values any more: the vertices stay where they are, centred.
				Assert.Equal(-15f, ((Purple.Graphics.VertexStreams.PositionStream)Get(app, "positionStream"))[0].X);
			});
		}

		[Fact]
		public void InfluenceSliderMovesTheVertices()
		{
			Run(app => {
				Load(app, true);
				Purple.Math.Vector3 before = ((Purple.Graphics.VertexStreams.PositionStream)Get(app, "positionStream"))[0];
				((TrackBar)Get(app, "influenceTrackBar")).Value = 100;
				Call(app, "influenceTrackBar_Scroll", app, EventArgs.Empty);
				Purple.Math.Vector3 after = ((Purple.Graphics.VertexStreams.PositionStream)Get(app, "positionStream"))[0];
				Assert.NotEqual(before.X, after.X);
				Assert.NotEqual(before.Y, after.Y);
			});
		}

		[Fact]
		public void ZoomSliderRefitsTheProjection()
		{
			Run(app => {
				Load(app, false);
				float before = Device.Instance.Transformations.Projection.A1;
				((TrackBar)Get(app, "zoomTrackBar")).Value = 10;
				Call(app, "zoomTrackBar_Scroll", app, EventArgs.Empty);
				Assert.Equal(2 * before, Device.Instance.Transformations.Projection.A1, 4);
				// The lowest notch zooms out as far as the one above it, the map still in view.
				((TrackBar)Get(app, "zoomTrackBar")).Value = -10;
				Call(app, "zoomTrackBar_Scroll", app, EventArgs.Empty);
				Assert.Equal(before, 10 * Device.Instance.Transformations.Projection.A1, 4);
			});
		}

		[Fact]
		public void WireframeTogglesTheCheckAndThePlugInsFillMode()
		{
			Run(app => {
				Call(app, "menuItem8_Click", app, EventArgs.Empty);
				Assert.True(((MenuItem)Get(app, "menuItem8")).Checked);
				Assert.True(Device.Instance.RenderStates.Wireframe);
				Call(app, "menuItem8_Click", app, EventArgs.Empty);
				Assert.False(Device.Instance.RenderStates.Wireframe);
			});
		}

		[Fact]
		public void CancelAbortsReadingAndTessellating()
		{
			Run(app => {
				// Each progress dialog is cancelled as soon as it shows.
				int cancelled = 0;
				System.Windows.Forms.Timer cancel = new System.Windows.Forms.Timer { Interval = 20 };
				cancel.Tick += (s, e) => {
					foreach (ProgressDialog d in System.Windows.Forms.Application.OpenForms.OfType<ProgressDialog>().ToList())
						if (d.Enabled) { d.OnUserAborted(); cancelled++; }
				};
				cancel.Start();
				Call(app, "LoadGisTextStream", BigGen(30000));
				Pump(() => Get(app, "mesh") != null);
				cancel.Stop();
				Map map = (Map)Get(app, "map");
				Assert.Equal(2, cancelled);
				Assert.InRange(map.Areas.Count, 1, 29999);
				Assert.InRange(map.PolygonsTesselated, 1, map.Polygons.Count - 1);
			});
		}

		[Fact]
		public void ExitStopsTheReaderClearsTheMapAndClosesTheEngine()
		{
			IMapReader reader = null;
			Map map = null;
			App closed = Run(app => {
				Load(app, false);
				map = (Map)Get(app, "map");
				Call(app, "LoadGisTextStream", BigGen(30000));
				reader = (IMapReader)Get(app, "mapReader");
				while (!reader.IsReading)
					Thread.Sleep(1);
				Call(app, "menuItem5_Click", app, EventArgs.Empty);
			});
			Assert.False(closed.Visible);
			Assert.False(GraphicsEngine.Initialized);
			Pump(() => reader.IsFinished);
			Assert.Empty(map.Areas);
		}

		[Fact]
		public void AMalformedFileIsReportedOnceAndTheProgramGoesOn()
		{
			List<string> messages = new List<string>();
			App closed = Run(app => {
				// Each message box is read and answered as soon as it shows.
				System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 20 };
				answer.Tick += (s, e) => {
					foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()) {
						messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
						box.Close();
					}
				};
				answer.Start();
				// The influence slider before any map is loaded.
				Call(app, "influenceTrackBar_Scroll", app, EventArgs.Empty);
				// Area 1 is whole; the vertex after its END belongs to no area.
				Call(app, "LoadGisTextStream", Text("1\n0 0\n10 0\n10 10\nEND\n5 5\n"));
				Pump(() => Get(app, "mapReader") == null && Get(app, "mesh") != null);
				Call(app, "LoadDataTextStream", Text("1 100\n2\n"));
				DateTime settle = DateTime.Now.AddSeconds(1);
				Pump(() => Get(app, "mapReader") == null && DateTime.Now > settle);
				Assert.Equal(100, ((Map)Get(app, "map")).GetArea(1).InfluenceValue);
				// Census data for area 1 of the two squares only, then one slider move.
				Load(app, false);
				object mesh = Get(app, "mesh");
				Call(app, "LoadDataTextStream", Text("1 100 Northland\n"));
				Pump(() => Get(app, "mapReader") == null && messages.Count == 3);
				Call(app, "influenceTrackBar_Scroll", app, EventArgs.Empty);
				Pump(() => messages.Count == 4);
				answer.Stop();
				Assert.Equal(new[] { "Found vertices not bound to polygon/area", "Not enough census-data found!", "Trying to enable unknown influence-value!", "Trying to enable unknown influence-value!" }, messages);
				Assert.Same(mesh, Get(app, "mesh"));
				Assert.True(app.Visible);
				Call(app, "menuItem5_Click", app, EventArgs.Empty);
			});
			Assert.False(closed.Visible);
		}

		[Fact]
		public void ASecondMapKeepsEveryArea()
		{
			Run(app => {
				Call(app, "LoadGisTextStream", BigGen(2000, 2));
				Pump(() => Get(app, "mesh") != null);
				object mesh = Get(app, "mesh");
				Call(app, "LoadGisTextStream", BigGen(6000));
				// The first map's polygons (no two share a vertex, so none holds the others) are
				// collected while the second map is being read.
				IMapReader reader = (IMapReader)Get(app, "mapReader");
				while (reader.BytesToRead == 0 || reader.BytesRead < reader.BytesToRead / 2)
					Thread.Sleep(1);
				GC.Collect();
				GC.WaitForPendingFinalizers();
				Pump(() => Get(app, "mesh") != mesh);
				Assert.Equal(6000, ((Map)Get(app, "map")).Polygons.Count);
				// A map opened while another is still being read replaces it whole.
				Call(app, "LoadGisTextStream", BigGen(6000));
				reader = (IMapReader)Get(app, "mapReader");
				Pump(() => Get(app, "progressDialog") != null);
				mesh = Get(app, "mesh");
				Call(app, "LoadGisTextStream", Text(Gen));
				Pump(() => Get(app, "mesh") != mesh && reader.IsFinished);
				Assert.Equal(2, ((Map)Get(app, "map")).Polygons.Count);
			});
		}
	}
}
