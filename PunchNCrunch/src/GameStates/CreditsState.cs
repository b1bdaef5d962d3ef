/*
 * Plays a scrolling credits screen. CreditsStateCreator stacks GUI elements top to bottom and sums
 * their heights into TotalSize. CreditsState loads the screen layout, takes the group named "CC"
 * and runs an action chain that first fades the group in and then scrolls it upward. The Exit
 * button returns to the menu.
 */
using Purple.Actions;
using Purple.Graphics;
using Purple.Graphics.Core;
using Purple.Graphics.Gui;
using Purple.Input;
using Purple.Math;

namespace PunchNCrunch.GameStates
{
	/// <summary>
	/// Displays credits of the game.
	/// </summary>
	public class CreditsStateCreator : GuiGroup
	{
		private ActionManager actionManager = new ActionManager();

		/// <summary>
		/// Sum of every added element's space plus its height; the scroll action moves the group by
		/// this amount plus 0.5.
		/// </summary>
		public float TotalSize = 0;

		public float ScrollTime = 5.0f;
		public float FadeInTime = 2.0f;

		public int TextBackground = Color.Empty;

		public CreditsStateCreator()
		{

		}

		public void AddElement(IGuiElement element, float space)
		{
			float height = 0;
			if (Children.Count > 0)
			{
				// Places the new element below the bottom edge of the last child, so every child
				// must implement IGuiPosition and IGuiSize. For example, a last child at Y 0.2
				// with height 0.1 and space 0.05 puts the new element at Y 0.35; the first element
				// goes at Y equal to space.
				height = ((IGuiPosition)(Children[Children.Count - 1])).Position.Y +
					((IGuiSize)(Children[Children.Count - 1])).Size.Y;
			}
			((IGuiPosition)element).Position = new Vector2(0, height + space);
			Add(element);
			TotalSize += space + ((IGuiSize)element).Size.Y;
		}

		public void AddImage(string fileName, float space)
		{
			Image image = new Image(fileName);
			image.Anchor = Anchor.Top;
			AddElement(image, space);
		}

		public void AddImage(ITexture2d tex, float space)
		{
			Image image = new Image(tex);
			image.Anchor = Anchor.Top;
			AddElement(image, space);
		}

		public GuiText AddText(int width, int height, System.Drawing.Font font, int color, Anchor textAnchor, float space, string text)
		{
			GuiText result = new GuiText(width, height, font, color);
			result.Anchor = Anchor.Top;
			result.TextAnchor = textAnchor;
			result.Text = text;
			result.Update(TextBackground);
			AddElement(result, space);
			return result;
		}
	}

	public class CreditsState : IGameState
	{
		private Game game;
		private CreditsStateCreator scrollingGroup;

		private Vector2 initialPosition;

		private ActionManager actionManager = new ActionManager();

		public CreditsState(Game game)
		{
			this.game = game;
		}

		#region IGameState Members

		/// <summary>
		/// Called upon initialisation.
		/// </summary>
		public void OnInit()
		{
			Purple.Scripting.Variables vars = Graphics.Load("data/gfxCreditsScreen.pr");
			GuiManager gui = GuiManager.Instance;
			foreach (System.Collections.DictionaryEntry var in vars)
				gui.Add(var.Value as IGuiElement);

			Graphics.GetButton("Exit").Clicked += new GuiEventHandler(CreditsState_Clicked);

			scrollingGroup = (CreditsStateCreator)Graphics.Get("CC");
			// Captured once, so each scroll update is computed from this fixed start rather than
			// added to the current position.
			initialPosition = scrollingGroup.Position;

			// Start the scrolling
			{
				ActionChain scrollingChain = new ActionChain("scrollingChaing");

				{
					Action fadeIn = new Action("fadeIn", scrollingGroup.FadeInTime);
					fadeIn.OnSimpleUpdate += new SimpleActionUpdateHandler(fadeIn_OnSimpleUpdate);
					scrollingChain.Add(fadeIn);
				}

				{
					Action scroll = new Action("scroll", scrollingGroup.ScrollTime);
					scroll.OnSimpleUpdate += new SimpleActionUpdateHandler(scroll_OnSimpleUpdate);
					scrollingChain.Add(scroll);

					// The chain holds fadeIn before scroll, and it is advanced by the
					// actionManager.Update call in OnRender.
					actionManager.Add(scrollingChain);

					Sounds.FadeOut(GameData.CurrentMusic);
					Sounds.FadeIn("CreditsMusic");
				}
			}
		}

		/// <summary>
		/// Called upon render.
		/// </summary>
		public void OnRender(float deltaTime)
		{
			actionManager.Update(deltaTime);
			Purple.Graphics.Device.Instance.Clear(ClearFlags.Target);
			GuiManager.Instance.OnRender(deltaTime);
		}

		/// <summary>
		/// Called upon key event.
		/// </summary>
		public void OnKey(Key key, bool pressed)
		{
			if (pressed)
			{
				// Moves the start point by 0.1; while the scroll action runs, the group picks this
				// up on its next update because the position is recomputed from initialPosition.
				if (key == Key.NumPad2)
					initialPosition += new Vector2(0, 0.1f);
				else if (key == Key.NumPad8)
					initialPosition -= new Vector2(0, 0.1f);
			}
		}

		/// <summary>
		/// Called upon char event.
		/// </summary>
		public void OnChar(char keyChar)
		{
		}

		/// <summary>
		/// Called upon mouse event.
		/// </summary>
		public void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
			GuiManager.Instance.OnMouse(position, button, pressed);
		}

		/// <summary>
		/// Called upon close.
		/// </summary>
		public void OnClose()
		{
			// Ends any running actions before the layout they animate is unloaded.
			actionManager.Finish();
			Graphics.Unload("data/gfxCreditsScreen.pr");
			GuiManager.Instance.Clear();
		}

		#endregion

		private void fadeIn_OnSimpleUpdate(float t)
		{
			scrollingGroup.Alpha = t;
		}

		private void scroll_OnSimpleUpdate(float t)
		{
			// With TotalSize 2 and t 0.5, the group sits 1.25 above its start; at t 1 it has moved
			// up by TotalSize plus 0.5.
			scrollingGroup.Position = initialPosition - new Vector2(0, scrollingGroup.TotalSize + 0.5f) * t;
		}

		private void CreditsState_Clicked(IGuiElement source)
		{
			game.SwitchState(new MenuState(game));
		}
	}
}
