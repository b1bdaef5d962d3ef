/*
 * Runs the options screen: it loads its controls, fills a list of usable display modes and a
 * shadow-mode list, and shows the values stored in GameData. GetModes filters the device's display
 * modes, and InitData copies GameData into the controls. When Exit is clicked, AssignData copies
 * the controls back into GameData, switches the device to the chosen settings and saves. Sound and
 * music volume take effect as the sliders move; other changes only play a feedback sound until
 * Exit.
 */
namespace PunchNCrunch.GameStates
{
	using System;
	using Purple;
	using Purple.Math;
	using Purple.Scripting;
	using Purple.Graphics;
	using Purple.Graphics.Gui;
	using Purple.Input;
	using Purple.Sound;
	using Purple.Actions;

	public class OptionState : IGameState
	{
		private Game game;

		public OptionState(Game game) 
		{
			this.game = game;
		}

		private Device Device { get { return Device.Instance; } }
		private ActionManager actionManager = new ActionManager();

		#region IGameState Members

		/// <summary>
		/// Keeps only modes at the highest refresh rates that are at least 800x600, have one of the
		/// listed widths, use 16 to 32 bits per pixel, and have a 5:4, 4:3, 16:9 or 16:10 aspect
		/// ratio. Throws if any stage leaves no modes.
		/// </summary>
		private System.Collections.ArrayList GetModes() 
		{
			DisplayModes displayModes = Device.Instance.DisplayModes;
			if (displayModes.Count == 0) {
				throw new InvalidProgramException("There are no DisplayModes available!");
			}

			displayModes = displayModes.HighestRefreshRates();
			if (displayModes.Count == 0) {
				throw new InvalidProgramException("Error! No DisplayModes available after filtering the refresh rates!");
			}

			System.Collections.ArrayList modes = new System.Collections.ArrayList();

			System.Collections.ArrayList widths = new System.Collections.ArrayList(new int[]{ 800, 1024, 1152, 1280, 1440, 1680 });

			// Builds a trace for the final exception: each mode goes on its own line with one dot
			// per test passed and "Ok!" if kept. For example, a 1024x768 32-bit mode gets
			// "....Ok!", while a 1366x768 one gets a single dot.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < displayModes.Count; i++) {
				DisplayMode mode = displayModes[i];
				sb.Append(Environment.NewLine + mode.ToString());
				if ((mode.Width >= 800) && (mode.Height >= 600)) {
					sb.Append(".");
					if (widths.Contains(mode.Width)) {
						sb.Append(".");
						if (mode.BitsPerPixel >= 16 && mode.BitsPerPixel <= 32) {
							sb.Append(".");
							if (mode.HasAspectRatio(5, 4) || mode.HasAspectRatio(4, 3) || 
								mode.HasAspectRatio(16, 9) || mode.HasAspectRatio(16, 10)) {
								sb.Append(".");
								modes.Add(displayModes[i]);
								sb.Append("Ok!");
							}
						}
					}
				}
			} // for

			if (modes.Count == 0) {
				throw new InvalidProgramException("Error! No DisplayModes available after filtering!" + sb.ToString());
			}

			return modes;
		}

		public void OnInit() 
		{
			Variables variables = Graphics.Load("data/gfxOptionScreen.pr");
			GuiManager guiManager = GuiManager.Instance;
			IButton exitButton = Graphics.GetButton("Exit");
			exitButton.Clicked += new GuiEventHandler(exit_Clicked);

			// The three sliders bind to the IGuiProgressBar overload of OptionState_Changed and
			// the difficulty group to the IGuiElement overload, chosen by delegate type.
			Graphics.GetSlider("MusicVolume").Changed += new SliderChanged(OptionState_Changed);
			Graphics.GetSlider("SoundVolume").Changed += new SliderChanged(OptionState_Changed);
			Graphics.GetSlider("TextureQuality").Changed += new SliderChanged(OptionState_Changed);

			(Graphics.Get("Difficulty") as SwitchGroup).Changed += new GuiEventHandler(OptionState_Changed);

			GuiScrollList scrollList = Graphics.GetScrollList("ScrollList");
			System.Collections.ArrayList strings = new System.Collections.ArrayList();
			System.Collections.ArrayList actualItems = GetModes();

			foreach (DisplayMode mode in actualItems) {
				strings.Add(mode.Width.ToString() + "*" + mode.Height.ToString() + "*" + GraphicsEngine.BitsPerPixel(mode.Format));
			}

			scrollList.InitImages(
				(String [])strings.ToArray(typeof(String)),
				256, 32,
				new System.Drawing.Font("Arial", 20.0f, System.Drawing.FontStyle.Bold),
				Purple.Graphics.Color.From(255, 255, 187, 28),
				Purple.Graphics.Color.Black
			);
			
			// Items holds the DisplayMode objects in the same order as the label strings, so a
			// list index maps a label to its mode.
			scrollList.Items = actualItems.ToArray();
			scrollList.SelectedIndexChanged += new IntEventHandler(scrollList_SelectedIndexChanged);

			{
				GuiScrollList shadowList = Graphics.GetScrollList("ShadowList");
				shadowList.InitImages(
					new string[3]{ "No shadow", "Projective shadow", "Stencil shadow" },
					256, 32,
					new System.Drawing.Font("Arial", 20.0f, System.Drawing.FontStyle.Bold),
					Purple.Graphics.Color.From(255, 255, 187, 28),
					Purple.Graphics.Color.Black
					);
				shadowList.SelectedIndexChanged += new IntEventHandler(shadowList_SelectedIndexChanged);

				foreach (System.Collections.DictionaryEntry entry in variables) {
					guiManager.Add(entry.Value as IGuiElement);
				}

				// Runs after every handler is attached and every element is added, setting the
				// controls from GameData.
				InitData();
			}
		}

		public void OnRender(float deltaTime) 
		{
			actionManager.Update(deltaTime);
			Device.Clear(ClearFlags.Target);
			GuiManager.Instance.OnRender(deltaTime);
		}

		public void OnKey(Key key, bool pressed) 
		{
		}

		public void OnChar(Char keyChar) 
		{
		}

		public void OnMouse(Vector3 position, MouseButton button, bool pressed) 
		{
			GuiManager.Instance.OnMouse(position, button, pressed);
		}

		public void OnClose() 
		{
			actionManager.Finish();

			Graphics.Unload("data/gfxOptionScreen.pr");
			GuiManager.Instance.Clear();
		}

		#endregion

		private void InitData() 
		{
			Graphics.GetSwitch("Bubbles").Checked = GameData.ShowBubbles;

			Graphics.GetSlider("MusicVolume").Current = GameData.MusicVolume;
			Graphics.GetSlider("SoundVolume").Current = GameData.SoundVolume;
			Graphics.GetSlider("TextureQuality").Current = GameData.TextureQuality;
			
			(Graphics.Get("Difficulty") as SwitchGroup).SetIndex((int)GameData.SkillMode, false);

			{
				GuiScrollList shadowList = Graphics.GetScrollList("ShadowList");
				shadowList.SetIndex((int)GameData.Shadow, false);

			}

			GuiScrollList scrollList = Graphics.GetScrollList("ScrollList");
			// Selects the mode matching the saved width, height and bit depth. If none matches, no
			// index is set; if several match, the last one wins.
			for (int i = 0; i < ((object[])scrollList.Items).Length; i++) {
				DisplayMode mode = (DisplayMode)((object[])scrollList.Items)[i];
				if ((mode.Width == GameData.Settings.Width) && (mode.Height == GameData.Settings.Height) &&
					(mode.BitsPerPixel == GameData.Settings.BitsPerPixel)) 
				{
					scrollList.SetIndex(i, false);
				}// if
			} // for
		}

		private void AssignData() 
		{
			// Casting the list and group indexes to ShadowMode and SkillMode relies on the list
			// items and switches being in enum order.
			GameData.Shadow = (ShadowMode)Graphics.GetScrollList("ShadowList").Index;
			GameData.ShowBubbles = Graphics.GetSwitch("Bubbles").Checked;
			
			GameData.MusicVolume = Graphics.GetSlider("MusicVolume").Current;
			GameData.SoundVolume = Graphics.GetSlider("SoundVolume").Current;
			GameData.TextureQuality = Graphics.GetSlider("TextureQuality").Current;

			GameData.SkillMode = (SkillMode)(Graphics.Get("Difficulty") as SwitchGroup).Index;

			DisplayMode mode = (DisplayMode)Graphics.GetScrollList("ScrollList").Item;
			GameData.Settings.Width = mode.Width;
			GameData.Settings.Height = mode.Height;
			GameData.Settings.BitsPerPixel = mode.BitsPerPixel;

			// Stencil shadows need a stencil buffer, so they get the 24-bit depth, 8-bit stencil
			// format; other modes use 16-bit depth only.
			if (GameData.Shadow == ShadowMode.StencilShadow) {
				GameData.Settings.DepthFormat = Format.D24S8;
			} 
			else {
				GameData.Settings.DepthFormat = Format.D16;
			}

			// Runs after all Settings fields are written, so the switch uses the new mode and
			// depth format; Save then stores them.
			Device.Instance.Switch(GameData.Settings);
			GameData.Save();
		}
		 
		private void exit_Clicked(IGuiElement element) 
		{
			// Only this handler calls AssignData; apart from the live volume updates, changes take
			// effect here.
			AssignData();

			IGameState state = new MenuState(game);
			game.SwitchState(state);
		}

		private void OptionState_Changed(IGuiProgressBar progressBar) 
		{
			// Update the GameData and play sound
			if (progressBar == Graphics.GetSlider("SoundVolume")) {
				GameData.SoundVolume = progressBar.Current;

				// Plays the hit sound as feedback, but only when it isn't already playing, so
				// repeated changes don't restart it.
				ISoundObject so = Sounds.Get("Hit");
				if (!so.IsPlaying()) {
					so.Play();
				}
			}
			else if (progressBar == Graphics.GetSlider("MusicVolume")) {
				GameData.MusicVolume = progressBar.Current;
			}
			else if (progressBar == Graphics.GetSlider("TextureQuality")) {
				// Ignore, can't change texture size while loading
			}
		}

		private void OptionState_Changed(IGuiElement source) 
		{
			if (!Sounds.Get("OptionChanged").IsPlaying()) {
				Sounds.Get("OptionChanged").Play();
			}
		}

		private void scrollList_SelectedIndexChanged(int i) 
		{
			if (!Sounds.Get("OptionChanged").IsPlaying()) {
				Sounds.Get("OptionChanged").Play();
			}
		}

		private void shadowList_SelectedIndexChanged(int i) 
		{
			if (!Sounds.Get("OptionChanged").IsPlaying()) {
				Sounds.Get("OptionChanged").Play();
			}
		}
	}
}
