// Stand-in for the engine library (Purple), which is not available: the GUI elements (plain: they
// hold values and raise their events when told, and draw nothing).
using System.Collections;
using Purple.Graphics.Core;
using Purple.Input;
using Purple.Math;

namespace Purple.Graphics.Gui
{
	public delegate void GuiEventHandler(IGuiElement source);

	/// <summary>The point of an element that its position names.</summary>
	public enum Anchor
	{
		TopLeft, Top, TopRight, Left, Centered, Right, BottomLeft, Bottom, BottomRight
	}

	public interface IGuiElement : IRender
	{
		void OnMouse(Vector3 position, MouseButton button, bool pressed);
		void OnChar(char keyChar);
	}

	public interface IGuiPosition
	{
		Vector2 Position { get; set; }
	}

	public interface IGuiSize
	{
		Vector2 Size { get; }
	}

	public partial interface IImage : IGuiElement, IGuiPosition, IGuiSize, IGuiAlpha
	{
	}

	public interface IButton : IGuiElement
	{
		event GuiEventHandler Clicked;
	}

	public interface IGuiText : IGuiElement
	{
	}

	public interface IGuiProgressBar : IGuiElement
	{
	}

	public interface IGuiSwitch : IGuiElement
	{
	}

	public interface IGuiSlider : IGuiElement
	{
	}

	/// <summary>What every element holds: where it is, how big, whether shown and taking input.</summary>
	public abstract class GuiElement : IGuiElement, IGuiPosition, IGuiSize, IGuiAlpha
	{
		public Vector2 Position { get; set; }
		public Vector2 Size { get; set; }
		public float Alpha { get; set; } = 1;
		public bool Visible { get; set; } = true;
		public bool Enabled { get; set; } = true;
		public Anchor Anchor { get; set; }
		public GuiGroup Parent { get; internal set; }

		public virtual void OnRender(float deltaTime)
		{
		}

		public virtual void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
		}

		public virtual void OnChar(char keyChar)
		{
		}
	}

	public class GuiElements : CollectionBase
	{
	}

	public class GuiGroup : GuiElement
	{
		public GuiGroup()
		{
		}

		public GuiGroup(Vector2 size)
		{
			Size = size;
		}
	}

	public class Image : GuiElement, IImage
	{
		public Image(ITexture2d texture)
		{
		}

		public Image(string fileName)
		{
		}
	}

	public class AnimatedImage : Image
	{
		public AnimatedImage(ITexture2d[] textures) : base((ITexture2d)null)
		{
		}
	}

	public class Button : GuiElement, IButton
	{
		public event GuiEventHandler Clicked;
	}

	public class GuiText : GuiElement, IGuiText
	{
		public GuiText(int width, int height, System.Drawing.Font font, int color)
		{
		}
	}

	public class GuiTextBox : GuiText
	{
		public GuiTextBox(int width, int height, System.Drawing.Font font, int color) : base(width, height, font, color)
		{
		}
	}

	public class GuiProgressBar : GuiElement, IGuiProgressBar
	{
	}

	public class GuiScrollList : GuiGroup
	{
	}

	public class SwitchGroup : GuiGroup, IGuiSwitch
	{
	}

	/// <summary>A set of elements drawn and given input together; the focus element takes the typed characters.</summary>
	public class GuiManager
	{
		public static readonly GuiManager Instance = new GuiManager();
		readonly ArrayList elements = new ArrayList();

		public IGuiElement FocusElement { get; set; }

		public void Add(IGuiElement element)
		{
			elements.Add(element);
		}

		public void Remove(IGuiElement element)
		{
			elements.Remove(element);
		}

		public void Clear()
		{
			elements.Clear();
			FocusElement = null;
		}

		public void OnRender(float deltaTime)
		{
			foreach (IGuiElement element in elements.ToArray())
				element.OnRender(deltaTime);
		}

		public void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
			foreach (IGuiElement element in elements.ToArray())
				element.OnMouse(position, button, pressed);
		}

		public void OnChar(char keyChar)
		{
			if (FocusElement != null)
				FocusElement.OnChar(keyChar);
		}
	}
}
