/**
 * @file Application.cs
 * @brief Provide class Application
 */

/**
 * @brief Namespace encapsulating the Sample Mesh Application
 */
namespace ICApplication
{
  using System;
  using System.Globalization;
  using System.Collections;
  using System.IO;
  using System.Threading;
  using System.Windows.Forms;
  using Purple;
  using Purple.PlugIn;
  using Purple.Math;
  using Purple.IO;
  using Purple.Graphics;
  using Purple.Graphics.Effect;
  using Purple.Graphics.VertexStreams;

  /**
   * @brief This class provides a Winforms application with a mesh view
   */
  public class Application : System.Windows.Forms.Form, Purple.Framework.IApplication,
    Purple.IRender
  {
    private System.Windows.Forms.MainMenu mainMenu1;
    private System.Windows.Forms.MenuItem menuItemFile;
    private System.Windows.Forms.MenuItem menuItem2;
    private System.Windows.Forms.MenuItem menuItem3;
    private System.Windows.Forms.MenuItem menuItem4;
    private System.Windows.Forms.MenuItem menuItem5;
    private System.Windows.Forms.Control control;
    private Purple.Graphics.Device device;
    private Purple.Graphics.VertexStreams.ColorStream colorStream; ///< Stream of colors for the triangles
    private Purple.Graphics.VertexStreams.PositionStream positionStream; ///< Stream of vertex positions
    private Purple.Graphics.VertexStreams.IndexStream indexStream; ///< Stream of indices
    private IEffect effect = null; ///< The effect for 3-dimensional rendering
    private Purple.Graphics.Geometry.IMesh mesh = null; ///< The 3-dimensional mesh from the map
    private System.Windows.Forms.Panel panelDisplay; ///< The panel for the rendering target
    private Purple.Framework.PurpleControl purpleControl;
    private System.Windows.Forms.Timer idleTimer;
    private Map map = null;
    private IMapReader mapReader = null;
    private AsyncCall mapReaderCall = null; ///< The reader's call on the pool thread, kept for its error
    private bool isReadingMap = false;
    private bool isChangingGeo = false;
    private Map.States oldMapState = Map.States.NotTesselated;
    private ProgressDialog progressDialog = null;
    private System.Windows.Forms.MenuItem menuItem1;
    private System.Windows.Forms.MenuItem menuItem6;
    private System.Windows.Forms.OpenFileDialog openFileDialog;
    private System.Windows.Forms.Panel panelModifyData;
    private System.Windows.Forms.Panel panelModifyView;
    private System.Windows.Forms.TrackBar zoomTrackBar;
    private float zoomFactor = 0.5f;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.TrackBar influenceTrackBar;
    private System.Windows.Forms.Panel panel3;
    private System.Windows.Forms.Label label1;
    private float influenceFactor = 0.0f;
    private System.Windows.Forms.MenuItem menuItem7;
    private System.Windows.Forms.MenuItem menuItem8;
    private System.ComponentModel.IContainer components;

    /**
     * @brief Constructor
     */
    public Application()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      // Closing the form must stop a running reader and clear the map before the engine shuts
      // down, so the handler is wired right after the designer setup.
      this.Closed +=new EventHandler(OnFormClose);
      control = purpleControl;
      // Forces the en-US culture on the UI thread so decimal points in the text files parse the
      // same way on every system locale.
      Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
    }

    /**
     * @brief Clean up any resources being used
     */
    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }


    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.menuItemFile = new System.Windows.Forms.MenuItem();
      this.menuItem2 = new System.Windows.Forms.MenuItem();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.menuItem6 = new System.Windows.Forms.MenuItem();
      this.menuItem3 = new System.Windows.Forms.MenuItem();
      this.menuItem4 = new System.Windows.Forms.MenuItem();
      this.menuItem5 = new System.Windows.Forms.MenuItem();
      this.panelModifyData = new System.Windows.Forms.Panel();
      this.influenceTrackBar = new System.Windows.Forms.TrackBar();
      this.panel2 = new System.Windows.Forms.Panel();
      this.panel1 = new System.Windows.Forms.Panel();
      this.panelDisplay = new System.Windows.Forms.Panel();
      this.purpleControl = new Purple.Framework.PurpleControl();
      this.idleTimer = new System.Windows.Forms.Timer(this.components);
      this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.panelModifyView = new System.Windows.Forms.Panel();
      this.panel3 = new System.Windows.Forms.Panel();
      this.label1 = new System.Windows.Forms.Label();
      this.zoomTrackBar = new System.Windows.Forms.TrackBar();
      this.menuItem7 = new System.Windows.Forms.MenuItem();
      this.menuItem8 = new System.Windows.Forms.MenuItem();
      this.panelModifyData.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.influenceTrackBar)).BeginInit();
      this.panelDisplay.SuspendLayout();
      this.panelModifyView.SuspendLayout();
      this.panel3.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.zoomTrackBar)).BeginInit();
      this.SuspendLayout();
      // 
      // mainMenu1
      // 
      this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                              this.menuItemFile,
                                                                              this.menuItem7});
      // 
      // menuItemFile
      // 
      this.menuItemFile.Index = 0;
      this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                  this.menuItem2,
                                                                                  this.menuItem1,
                                                                                  this.menuItem6,
                                                                                  this.menuItem3,
                                                                                  this.menuItem4,
                                                                                  this.menuItem5});
      this.menuItemFile.Text = "&File";
      // 
      // menuItem2
      // 
      this.menuItem2.Index = 0;
      this.menuItem2.Text = "Open &GIS-Text...";
      this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
      // 
      // menuItem1
      // 
      this.menuItem1.Index = 1;
      this.menuItem1.Text = "Open &Data-Text...";
      this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
      // 
      // menuItem6
      // 
      this.menuItem6.Index = 2;
      this.menuItem6.Text = "-";
      // 
      // menuItem3
      // 
      this.menuItem3.Enabled = false;
      this.menuItem3.Index = 3;
      this.menuItem3.Text = "Open &ArcGIS...";
      // 
      // menuItem4
      // 
      this.menuItem4.Index = 4;
      this.menuItem4.Text = "-";
      // 
      // menuItem5
      // 
      this.menuItem5.Index = 5;
      this.menuItem5.Text = "E&xit";
      this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
      // 
      // panelModifyData
      // 
      this.panelModifyData.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panelModifyData.Controls.Add(this.influenceTrackBar);
      this.panelModifyData.Controls.Add(this.panel2);
      this.panelModifyData.Controls.Add(this.panel1);
      this.panelModifyData.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panelModifyData.Location = new System.Drawing.Point(0, 399);
      this.panelModifyData.Name = "panelModifyData";
      this.panelModifyData.Size = new System.Drawing.Size(632, 48);
      this.panelModifyData.TabIndex = 0;
      // 
      // influenceTrackBar
      // 
      this.influenceTrackBar.Dock = System.Windows.Forms.DockStyle.Fill;
      this.influenceTrackBar.LargeChange = 10;
      this.influenceTrackBar.Location = new System.Drawing.Point(128, 0);
      this.influenceTrackBar.Maximum = 100;
      this.influenceTrackBar.Name = "influenceTrackBar";
      this.influenceTrackBar.Size = new System.Drawing.Size(364, 44);
      this.influenceTrackBar.TabIndex = 3;
      this.influenceTrackBar.TickFrequency = 5;
      this.influenceTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
      this.influenceTrackBar.Scroll += new System.EventHandler(this.influenceTrackBar_Scroll);
      // 
      // panel2
      // 
      this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
      this.panel2.Location = new System.Drawing.Point(492, 0);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(136, 44);
      this.panel2.TabIndex = 2;
      // 
      // panel1
      // 
      this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(128, 44);
      this.panel1.TabIndex = 1;
      // 
      // panelDisplay
      // 
      this.panelDisplay.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panelDisplay.Controls.Add(this.purpleControl);
      this.panelDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelDisplay.Location = new System.Drawing.Point(0, 0);
      this.panelDisplay.Name = "panelDisplay";
      this.panelDisplay.Size = new System.Drawing.Size(632, 399);
      this.panelDisplay.TabIndex = 1;
      // 
      // purpleControl
      // 
      this.purpleControl.BackColor = System.Drawing.Color.Gray;
      this.purpleControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.purpleControl.Location = new System.Drawing.Point(0, 0);
      this.purpleControl.Name = "purpleControl";
      this.purpleControl.Size = new System.Drawing.Size(628, 395);
      this.purpleControl.TabIndex = 0;
      this.purpleControl.Text = "purpleControl";
      // 
      // idleTimer
      // 
      this.idleTimer.Enabled = true;
      this.idleTimer.Tick += new System.EventHandler(this.idleTimer_Tick);
      // 
      // openFileDialog
      // 
      this.openFileDialog.InitialDirectory = "./data/";
      this.openFileDialog.RestoreDirectory = true;
      // 
      // panelModifyView
      // 
      this.panelModifyView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panelModifyView.Controls.Add(this.panel3);
      this.panelModifyView.Controls.Add(this.zoomTrackBar);
      this.panelModifyView.Dock = System.Windows.Forms.DockStyle.Right;
      this.panelModifyView.Location = new System.Drawing.Point(584, 0);
      this.panelModifyView.Name = "panelModifyView";
      this.panelModifyView.Size = new System.Drawing.Size(48, 399);
      this.panelModifyView.TabIndex = 2;
      // 
      // panel3
      // 
      this.panel3.Controls.Add(this.label1);
      this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel3.Location = new System.Drawing.Point(0, 0);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(44, 48);
      this.panel3.TabIndex = 1;
      // 
      // label1
      // 
      this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.label1.Location = new System.Drawing.Point(0, 25);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(44, 23);
      this.label1.TabIndex = 0;
      this.label1.Text = "Zoom:";
      this.label1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
      // 
      // zoomTrackBar
      // 
      this.zoomTrackBar.Dock = System.Windows.Forms.DockStyle.Fill;
      this.zoomTrackBar.LargeChange = 1;
      this.zoomTrackBar.Location = new System.Drawing.Point(0, 0);
      this.zoomTrackBar.Minimum = -10;
      this.zoomTrackBar.Name = "zoomTrackBar";
      this.zoomTrackBar.Orientation = System.Windows.Forms.Orientation.Vertical;
      this.zoomTrackBar.Size = new System.Drawing.Size(44, 395);
      this.zoomTrackBar.TabIndex = 0;
      this.zoomTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
      this.zoomTrackBar.Scroll += new System.EventHandler(this.zoomTrackBar_Scroll);
      // 
      // menuItem7
      // 
      this.menuItem7.Index = 1;
      this.menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                               this.menuItem8});
      this.menuItem7.Text = "&View";
      // 
      // menuItem8
      // 
      this.menuItem8.Index = 0;
      this.menuItem8.Text = "Wireframe";
      this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
      // 
      // Application
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(632, 447);
      this.Controls.Add(this.panelModifyView);
      this.Controls.Add(this.panelDisplay);
      this.Controls.Add(this.panelModifyData);
      this.Menu = this.mainMenu1;
      this.Name = "Application";
      this.Text = "Interactive Cartograms";
      this.Resize += new System.EventHandler(this.Application_Resize);
      this.panelModifyData.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.influenceTrackBar)).EndInit();
      this.panelDisplay.ResumeLayout(false);
      this.panelModifyView.ResumeLayout(false);
      this.panel3.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.zoomTrackBar)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    /**
     * @brief Repaint the contents
     */
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {
      base.OnPaint(e);
    }

    /**
     * @brief Main function of the Application
     */
    public void Run()
    {
      // Connect and run
      Purple.Engine.Instance.Connect(this);
      Purple.Engine.Instance.Run();
    }

    /**
     * @brief callback for the Forms onClose event
     */
    private void OnFormClose(Object sender, EventArgs args)
    {
      // Only a reader that is still reading is aborted; a finished reader has nothing left to
      // stop.
      if (mapReader != null) {
        if (mapReader.IsReading && !mapReader.IsFinished) {
          mapReader.Abort();
          // The reader stops at its next area boundary; the map is cleared only after that.
          while (mapReader.IsReading) {
            Thread.Sleep(1);
          }
        }
      }
      if (map != null) {
        map.Clear();
      }
      Engine.Instance.Close();
    }

    /**
     * @brief Simple main function that runs a new Application object
     */
    [STAThread]
    static void Main()
    {
      new Application().Run();
    }

    /**
     * @brief Get the control
     */
    public System.Windows.Forms.Control Control
    {
      get { return control; }
      set { control = value; }
    }

    /**
     * @brief Method called on close
     */
    void Purple.Framework.IApplication.OnClose()
    {
      // Dispose the graphics device
      device.Dispose();
    }

    /**
     * @brief Method called on initialization
     */
    void Purple.Framework.IApplication.OnInit()
    {
      // We need to load the proper plug-in dlls
      Factory.Instance.Register("GraphicsEngine", "bin/DirectX9.dll","Purple.Graphics.DirectX.GraphicsEngine");
      Factory.Instance.Register("InputEngine", "bin/DirectInput.dll", "Purple.Input.DirectInput.InputEngine");

      // Now register to the GraphicsEngine and Initialize it
      device = Purple.Graphics.GraphicsEngine.Instance.Init(Control,
        GraphicsSettings.WindowedSettings);

      // We have to set up the device for 2D rendering
      device.Transformations.View = Matrix4.Identity;
      // Placeholder projection until a map is loaded; Application_Resize replaces it with one
      // fitted to the map bounds.
      device.Transformations.Projection = Matrix4.Orthogonal(1000000, 1000000, 1, 1e6f);
      // Culling is off so triangles are drawn whatever their winding, since polygon orientation in
      // the input files is not guaranteed.
      device.RenderStates.CullMode = CullMode.None;
      device.Transformations.World = Matrix4.Identity;

      // Input is initialised after the graphics device because both bind to the same control.
      Purple.Input.InputEngine.Instance.Init(this.Control);

      Show();
    }

    /**
     * @brief Method called on rendering
     * @param deltatime The time which has passed since the last rendering
     */
    void Purple.IRender.OnRender(float deltaTime)
    {
      if (Purple.Graphics.GraphicsEngine.Initialized) {
        if (!Purple.Graphics.Device.Instance.IsLost) {
          // process input
          if (Purple.Input.InputEngine.Initialized) {
            Purple.Input.InputEngine.Instance.Update();
          }

          // Clear the backbuffer
          device.ClearColor = Color.From(255, 160, 160, 255);
          device.Clear(ClearFlags.Target | ClearFlags.ZBuffer);

          // Start rendering
          device.BeginScene();

          // Render our effect
          // ***********************************************************
          if (effect != null) {
            // The effect is only compiled in Create3DFromMap, so nothing is drawn until a map has
            // been turned into a mesh.
            Purple.Graphics.Effect.Effect.Render(effect, mesh);
          }
          // ***********************************************************

          // End rendering
          device.EndScene();

          // Show the image on the primary display
          device.Present();


        } else {
          // A lost device is reset and the loop sleeps 100 ms so it does not spin at full speed
          // while the device is unavailable.
          Purple.Graphics.Device.Instance.Reset();
          Thread.Sleep(100);
        }
      }
    }

    /**
     * @brief Exit the application
     */
    public void Exit()
    {
      Engine.Instance.Close();
    }

    /**
     * @brief Event-Handler for the Exit-Menu
     * @param sender The sender
     * @param e      The arguments
     */
    private void menuItem5_Click(object sender, System.EventArgs e)
    {
      this.Close();
    }

    /**
     * @brief Event-Handler for the Open GIS-Text... Menu
     * @param The sender
     * @param e   The arguments
     */
    private void menuItem2_Click(object sender, EventArgs e)
    {
      openFileDialog.Filter    = "GIS text files (*.gen)|*.gen";
      openFileDialog.FilterIndex = 1;
      if (openFileDialog.ShowDialog() == DialogResult.OK) {
        Stream stream = openFileDialog.OpenFile();
        if (stream != null) {
          LoadGisTextStream(stream);
          stream.Close();
        }
      }
    }

    /**
     * @brief Event-Handler for the Open Data-Text... Menu
     * @param sender The sender
     * @param e      The arguments
     */
    private void menuItem1_Click(object sender, EventArgs e)
    {
      openFileDialog.Filter    = "Data text files (*.dat)|*.dat";
      openFileDialog.FilterIndex = 1;
      if (openFileDialog.ShowDialog() == DialogResult.OK) {
        Stream stream = openFileDialog.OpenFile();
        if (stream != null) {
          LoadDataTextStream(stream);
          stream.Close();
        }
      }
    }

    /**
     * @brief Load a Gis text file into the map
     * @param input The input stream to use for loading
     */
    private void LoadGisTextStream(Stream input)
    {
      // A reader still running fills the same map, so it is stopped first, as on closing.
      if (mapReader != null && mapReader.IsReading) {
        mapReader.Abort();
        while (mapReader.IsReading) {
          Thread.Sleep(1);
        }
      }
      // The map is cleared rather than replaced, so the reader fills the same object; when it is
      // still null the reader gets null as its map.
      if (map != null) {
        map.Clear();
      }
      mapReader = new ReadMapFromTextFile();
      mapReader.Map = this.map;
      // The whole file is copied into memory here on the UI thread so the worker thread never
      // touches the dialog's stream. A single Read may return fewer bytes than asked for, and a
      // file over 2 GB overflows the int cast.
      byte[] bytes = new byte[input.Length];
      input.Read(bytes, 0, (int) input.Length);
      MemoryStream memStream = new MemoryStream(bytes);

      MapReaderReadGeoDelegate func = new MapReaderReadGeoDelegate(mapReader.ReadGeo);
      mapReaderCall = new AsyncCall(func, new object[]{memStream});
      // Marks a geometry-only load so the idle handler retesselates instead of building the mesh
      // at once.
      isChangingGeo = true;
      mapReaderCall.InvokeLater();
    }

    private void LoadDataTextStream(Stream input)
    {
      // Data is read into the existing map without clearing it, so geometry must already be loaded
      // for the values to attach; a reader still reading into the map is waited for.
      while (mapReader != null && mapReader.IsReading) {
        Thread.Sleep(1);
      }
      mapReader = new ReadMapFromTextFile();
      mapReader.Map = this.map;
      byte[] bytes = new byte[input.Length];
      input.Read(bytes, 0, (int)input.Length);
      MemoryStream memStream = new MemoryStream(bytes);

      MapReaderReadDataDelegate func = new MapReaderReadDataDelegate(mapReader.ReadData);
      mapReaderCall = new AsyncCall(func, new object[]{memStream});
      mapReaderCall.InvokeLater();
    }

    /**
     * @brief Load the map from text files
     */
    private void LoadDefaultTextFiles()
    {
      if (map != null) {
        map.Clear();
      }
      mapReader = new ReadMapFromTextFile();
      mapReader.Map = this.map;
      FileStream streamGeo  = new FileStream("data/map.gen", FileMode.Open);
      FileStream streamData = new FileStream("data/census.dat", FileMode.Open);

      byte[] bytes = new byte[streamGeo.Length];
      streamGeo.Read(bytes, 0, (int) streamGeo.Length);
      MemoryStream memStreamGeo = new MemoryStream(bytes);

      bytes = new byte[streamData.Length];
      streamData.Read(bytes, 0, (int) streamData.Length);
      MemoryStream memStreamData = new MemoryStream(bytes);
      streamGeo.Close();
      streamData.Close();

      // Reads geometry and data in one call; isChangingGeo stays false, so the mesh is built as
      // soon as reading finishes.
      MapReaderReadDelegate func = new MapReaderReadDelegate(mapReader.Read);
      mapReaderCall = new AsyncCall(func, new object[] {memStreamGeo, memStreamData});
      mapReaderCall.InvokeLater();
    }

    /**
     * @brief Method called when idle
     */
    private void idleTimer_Tick(object sender, System.EventArgs e)
    {

      // The reader and tesselation run on pool threads; this timer polls their state and does all
      // form and dialog work on the UI thread.
      if (mapReader != null) {
        // A reader that threw ends like one that was aborted: the map keeps what was read.
        Exception error = mapReaderCall.Error;
        if (mapReader.IsFinished || error != null) {
          isReadingMap = false;

          if (progressDialog != null) {
            // To avoid exceptions when we close dialog from the application
            // via another thread. (See DoAbortMapReader)
            progressDialog.Hide();
            progressDialog.Close();
            progressDialog = null;
          }

          // The reader may create the map itself, so the map is always taken back from the reader
          // once it finishes.
          map = mapReader.Map;
          mapReader = null;

          if (isChangingGeo) {
            // Means we have already imported data
            map.SetState(Map.States.NotTesselated);
            oldMapState = map.State;
            isChangingGeo = false;
          } else {
            Create3DFromMap();
          }
          if (error != null) {
            MessageBox.Show(this, error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
          }

        } else if (mapReader.IsReading && !isReadingMap) {
          // we should start the loading progress dialog
          isReadingMap = true;
          progressDialog = new ProgressDialog();
          progressDialog.UpdateProgressPercentage(0);
          progressDialog.Description = "Loading Map Data";
          progressDialog.UserAborted += new System.EventHandler(DoAbortMapReading);
          // Shown without blocking this tick (a timer's tick does not run again while it is still
          // running), so later ticks update or close the dialog.
          progressDialog.Show(this);
        }
      }

      // A reader not yet started (or an empty file) has a BytesToRead of zero, which would give
      // NaN before the int cast.
      if (isReadingMap && progressDialog != null && mapReader.BytesToRead > 0) {
        // Progress in percent, e.g. 250 of 1000 bytes read gives 25.
        progressDialog.UpdateProgressPercentage((int) ((float) mapReader.BytesRead / (float) mapReader.BytesToRead * 100));
      }

      if (map != null) {
        if (map.State == Map.States.NotTesselated) {
          // Starting the tesselation moves the state to WaitingForTesselation at once, so it
          // starts only once per NotTesselated state.
          TesselateMap();
        }

        // oldMapState records the state last seen here, so each transition opens or closes its
        // dialog only once.
        if (oldMapState == Map.States.WaitingForTesselation && map.State == Map.States.Tesselating) {
          // we should start the tesselating progress dialog
          oldMapState = Map.States.Tesselating;
          progressDialog = null;
          progressDialog = new ProgressDialog();
          progressDialog.UpdateProgressPercentage(0);
          progressDialog.Description = "Tesselating Map";
          progressDialog.UserAborted += new System.EventHandler(DoAbortTesselating);
          progressDialog.Show(this);
        }

        if (oldMapState == Map.States.Tesselating) {
          if (progressDialog != null) {
            // An empty polygon table divides by zero here, giving NaN before the int cast.
            progressDialog.UpdateProgressPercentage((int) ((float) map.PolygonsTesselated / (float) map.Polygons.Count * 100));
          }
        }

        if (oldMapState != Map.States.FinishedTesselation && map.State == Map.States.FinishedTesselation) {
          oldMapState = map.State;
          if (progressDialog != null) {
            // To avoid exceptions when we close dialog from the application
            // via another thread (See DoAbortTesselating).
            progressDialog.Hide();
            progressDialog.Close();
            progressDialog = null;
          }
          Create3DFromMap();
        }
      }
    }

    /**
     * @brief Called when user wants to abort map reading via progress dialog.
     */
    private void DoAbortMapReading(object sender, EventArgs e)
    {
      if (mapReader != null) {
        mapReader.Abort();
      }
    }

    /**
     * @brief Called when user wants to abort tesselating via progress dialog.
     */
    private void DoAbortTesselating(object sender, EventArgs e)
    {
      if (map != null) {
        map.AbortTesselating();
      }
    }

    /**
     * @brief Tesselate the given map
     */
    void TesselateMap()
    {
      map.SetState(Map.States.WaitingForTesselation);
      oldMapState = map.State;
      MapTesselateDelegate func = new MapTesselateDelegate(map.Tesselate);
      AsyncCall call = new AsyncCall(func, new object[] {});
      call.InvokeLater();
    }

    /**
     * @brief Create a 3D mesh from the given map object
     */
    void Create3DFromMap()
    {
      // The first influence value is switched on with full weight; maps with none keep zero
      // offsets.
      if (map.GetInfluenceValuesCount() > 0) {
        try {
          map.EnableInfluenceValue(0, 1.0f);
        } catch (Exception e) {
          // Census data that misses an area: the message is shown and the map stays as drawn.
          MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
      }

      // Count number of indices needed & counte number of necessary triangles
      int trianglecount = 0;
      float minX = map.Minimum.X;
      float maxX = map.Maximum.X;
      float midX = (minX+maxX) / 2;
      float minY = map.Minimum.Y;
      float maxY = map.Maximum.Y;
      float midY = (minY+maxY) / 2;

      int vertexCount = 0; // for allocating enough space for the Position & Color Stream.
      // Total vertex count over all polygons sizes the streams. Vertices repeated inside a polygon
      // are stored only once, so the streams can end up with unused slots.
      foreach(DictionaryEntry de in map.Polygons) {
        vertexCount += (de.Value as MapPolygon).Vertices.Count;
      }

      // create the Index Stream
      indexStream = new IndexStream32(map.GetTrianglesCount() * 3);
      // create the Position Stream
      positionStream = new PositionStream(vertexCount);
      // Create the Colorstream
      colorStream = new ColorStream(vertexCount);

      int verticeOffset = 0;
      int verticeCount = 0;
      int indicesOffset = 0;
      // Each polygon gets its own block of vertices starting at verticeOffset, so vertices shared
      // with a neighbour are duplicated and each polygon keeps its own flat colour.
      foreach(DictionaryEntry de in map.Polygons) {
        verticeOffset += verticeCount;
        verticeCount = 0;
        Hashtable vertexIndex = new Hashtable((de.Value as MapPolygon).Vertices.Count);
        MapPolygon p = de.Value as MapPolygon;
        foreach(MapVertex mv in p.Vertices) {
          // fill position and color streams
          if (!vertexIndex.Contains(mv)) {
            float x = mv.X;
            float y = mv.Y;
            float z = mv.Z;

            // displacement weighted by the influence values of the adjacent areas
            float offsetX = 0;
            float offsetY = 0;
            foreach(DictionaryEntry de2 in mv.InTriangles) {
              // Each entry pairs a triangle holding this vertex with a direction vector, scaled by
              // the weighted influence of that triangle's area.
              offsetX += (de2.Value as IVertex).X * (de2.Key as MapTriangle).Parent.Area.WeightedInfluenceValue;
              offsetY += (de2.Value as IVertex).Y * (de2.Key as MapTriangle).Parent.Area.WeightedInfluenceValue;
            }
            if (mv.InTriangles.Count > 0) {
              // Averaging keeps a vertex shared by many triangles from moving further than one
              // with few.
              offsetX /= mv.InTriangles.Count;
              offsetY /= mv.InTriangles.Count;
            }
            // The slider value (0 to 1) scales the displacement, so 0 draws the plain map.
            offsetX *= influenceFactor;
            offsetY *= influenceFactor;

            // Centring on the bounding-box midpoint keeps the map at the origin, where the
            // orthographic projection is centred.
            positionStream[verticeOffset + verticeCount] = new Vector3(x+offsetX-midX, y+offsetY-midY, z);
            vertexIndex.Add(mv, verticeCount);

            // Area colour channels run from 0 to 1 and are scaled to 0 to 255, e.g. 0.5 becomes
            // 127.
            colorStream[verticeOffset + verticeCount] = Color.From((int) (p.Area.Color.Alpha*255), (int) (p.Area.Color.Red*255), (int) (p.Area.Color.Green*255), (int) (p.Area.Color.Blue*255));

            verticeCount++;
          }
        }

        foreach(MapTriangle mt in p.Triangles) {
          foreach(MapVertex mv in mt.Vertices) {
            // fill index stream
            int id = (int) vertexIndex[mv];
            indexStream[indicesOffset] = verticeOffset + id;
            indicesOffset++;
          }
        }
      }


      // create the vertex unit out of the streams
      VertexUnit vertexUnit = new VertexUnit(new Purple.Graphics.IGraphicsStream[] {positionStream, colorStream});

      // we also should move the mesh up a little bit
      device.Transformations.World = Matrix4.Translation(0,0,3);

      float width = maxX - minX;
      float height = maxY - minY;
      float tmpWidth  = width;
      float tmpHeight = height;

      if (width > height) {
        tmpHeight = (tmpHeight / ((float) this.Width / (float) this.Height));
        if (tmpHeight < height) {
          tmpWidth *= height / tmpHeight;
          tmpHeight *= height / tmpHeight;
        }
      } else {
        tmpWidth = (tmpWidth / ((float) this.Height / (float) this.Width));
        if (tmpWidth < width) {
          tmpWidth *= width / tmpWidth;
          tmpHeight *= width / tmpWidth;
        }
      }

      mesh = new Purple.Graphics.Geometry.Mesh();
      mesh.SubSets.Add(new Purple.Graphics.Geometry.SubSet(vertexUnit, indexStream));

      effect = EffectCompiler.Instance.Compile("effect/effect.fx");

      // The projection is refitted because the bounds may have changed.
      Application_Resize(this, EventArgs.Empty);
    }

    /**
     * @brief Method called when form has been resized
     */
    private void Application_Resize(object sender, System.EventArgs e)
    {
      if (map != null) {
        float width = map.Maximum.X - map.Minimum.X;
        float height = map.Maximum.Y - map.Minimum.Y;
        float tmpWidth  = width;
        float tmpHeight = height;

        // The view box keeps the map's aspect ratio matched to the window; the smaller side is
        // grown until the whole map fits.
        if (width > height) {
          tmpHeight = (tmpHeight / ((float) this.Width / (float) this.Height));
          if (tmpHeight < height) {
            tmpWidth *= height / tmpHeight;
            tmpHeight *= height / tmpHeight;
          }
        } else {
          tmpWidth = (tmpWidth / ((float) this.Height / (float) this.Width));
          if (tmpWidth < width) {
            float factor = width / tmpWidth;

            tmpWidth = width;
            tmpHeight *= factor;
          }
        }

        // zoomFactor runs from 0.05 to 1; a smaller value widens the view box and zooms out.
        tmpWidth /= zoomFactor;
        tmpHeight /= zoomFactor;

        // The far plane is the larger extent, so depth stays within one map size.
        device.Transformations.Projection = Matrix4.Orthogonal(tmpWidth, tmpHeight, 1, Math.Max(tmpHeight, tmpWidth));
      }
    }

    private void zoomTrackBar_Scroll(object sender, System.EventArgs e)
    {
      // Maps the slider range -10..10 to 0.05..1, e.g. -10 and -9 give 0.05 and 0 gives 0.5; a
      // factor of 0 would make the view box infinite.
      zoomFactor = Math.Max(zoomTrackBar.Value + 10, 1) / 20.0f;
      Application_Resize(this, EventArgs.Empty);
    }

    private void influenceTrackBar_Scroll(object sender, System.EventArgs e)
    {
      influenceFactor = (float) influenceTrackBar.Value / (float) influenceTrackBar.Maximum;
      // Displacement is baked into the vertex positions, so the whole mesh is rebuilt on every
      // slider move.
      if (map != null) {
        Create3DFromMap();
      }
    }

    private void menuItem8_Click(object sender, System.EventArgs e)
    {
      menuItem8.Checked = !menuItem8.Checked;
      device.RenderStates.Wireframe = menuItem8.Checked;
    }

  }
}
