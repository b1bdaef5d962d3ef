// Stand-in for the engine library (Purple), which is not available: the GUI elements (plain: they
// hold values and raise their events when told, and draw nothing).
using System.Collections;
using Purple.Graphics.Core;
using Purple.Graphics.TwoD;
using Purple.Input;
using Purple.Math;

namespace Purple.Graphics.Gui
{
	public delegate void GuiEventHandler(IGuiElement source);
	public delegate void SliderChanged(IGuiProgressBar progressBar);

	/// <summary>The point of an element that its position names.</summary>
	public enum Anchor
	{
		Top, Centered, BottomLeft
	}

	/// <summary>Its container draws it only while Visible and gives it the mouse only while Enabled.</summary>
	public interface IGuiElement : IRender
	{
		bool Visible { get; set; }
		bool Enabled { get; set; }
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
		Vector2 Scale { set; }
		float Rotation { set; }
		Anchor Anchor { set; }
		Quad Quad { get; }
	}

	public interface IButton : IGuiElement
	{
		event GuiEventHandler Clicked;
	}

	public interface IGuiText : IGuiElement
	{
		string Text { get; set; }
		Anchor TextAnchor { set; }
		void Update();
		void Update(int background);
	}

	public interface IGuiProgressBar : IGuiElement
	{
		float Current { get; set; }
	}

	public interface IGuiSlider : IGuiProgressBar
	{
		event SliderChanged Changed;
	}

	public interface IGuiSwitch : IGuiElement
	{
		bool Checked { get; set; }
	}

	/// <summary>What every element holds: where it is, how big, whether shown and taking input.</summary>
	public abstract class GuiElement : IGuiElement, IGuiPosition, IGuiSize, IGuiAlpha
	{
		public string Name { get; set; }
		public Vector2 Position { get; set; }
		public Vector2 Size { get; set; }
		public Vector2 Scale { get; set; } = new Vector2(1, 1);
		public float Rotation { get; set; }
		public float Alpha { get; set; } = 1;
		public bool Visible { get; set; } = true;
		public bool Enabled { get; set; } = true;
		public Anchor Anchor { get; set; }
		public GuiGroup Parent { get; internal set; }

		/// <summary>Takes the element out of its group.</summary>
		public void Remove()
		{
			if (Parent != null)
				Parent.Remove(this);
		}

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

	/// <summary>The elements of a group, by index or by name.</summary>
	public class GuiElements : CollectionBase
	{
		readonly GuiGroup owner;

		internal GuiElements(GuiGroup owner)
		{
			this.owner = owner;
		}

		public IGuiElement this[int index]
		{
			get { return (IGuiElement)List[index]; }
		}

		public IGuiElement this[string name]
		{
			get
			{
				foreach (IGuiElement element in List)
					if (element is GuiElement && ((GuiElement)element).Name == name)
						return element;
				return null;
			}
		}

		public void Add(IGuiElement element)
		{
			List.Add(element);
			if (element is GuiElement)
				((GuiElement)element).Parent = owner;
		}

		public void Remove(IGuiElement element)
		{
			List.Remove(element);
			if (element is GuiElement && ((GuiElement)element).Parent == owner)
				((GuiElement)element).Parent = null;
		}
	}

	/// <summary>Elements drawn and given the mouse together.</summary>
	public class GuiGroup : GuiElement
	{
		public readonly GuiElements Children;

		public GuiGroup()
		{
			Children = new GuiElements(this);
		}

		public GuiGroup(Vector2 size) : this()
		{
			Size = size;
		}

		public int Count
		{
			get { return Children.Count; }
		}

		public IGuiElement this[int index]
		{
			get { return Children[index]; }
		}

		public IGuiElement this[string name]
		{
			get { return Children[name]; }
		}

		public void Add(IGuiElement element)
		{
			Children.Add(element);
		}

		public void Remove(IGuiElement element)
		{
			Children.Remove(element);
		}

		public void Clear()
		{
			Children.Clear();
		}

		public override void OnRender(float deltaTime)
		{
			foreach (IGuiElement element in new ArrayList(Children))
				if (element.Visible)
					element.OnRender(deltaTime);
		}

		public override void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
			foreach (IGuiElement element in new ArrayList(Children))
				if (element.Enabled)
					element.OnMouse(position, button, pressed);
		}
	}

	/// <summary>A textured quad.</summary>
	public class Image : GuiElement, IImage
	{
		readonly Quad quad = new Quad();

		public Image(ITexture2d texture)
		{
			Texture = texture;
			Size = QuadManager.Instance.PixelToUnit(quad.Size.X, quad.Size.Y);
		}

		public Image(string fileName) : this(TextureManager.Instance.Load(fileName))
		{
		}

		public Quad Quad
		{
			get { return quad; }
		}

		public ITexture2d Texture
		{
			set
			{
				quad.Texture = value;
				quad.Size = quad.TextureSize;
			}
		}

		/// <summary>One image per texture.</summary>
		public static IImage[] From(ITexture2d[] textures)
		{
			IImage[] images = new IImage[textures.Length];
			for (int i = 0; i < textures.Length; i++)
				images[i] = new Image(textures[i]);
			return images;
		}
	}

	/// <summary>An image showing one of several textures, the current frame.</summary>
	public class AnimatedImage : Image
	{
		readonly ITexture2d[] textures;

		public AnimatedImage(ITexture2d[] textures) : base(textures.Length > 0 ? textures[0] : null)
		{
			this.textures = textures;
		}

		public int Frames
		{
			get { return textures.Length; }
		}

		public int Frame
		{
			set { Quad.Texture = textures[value]; }
		}
	}

	public class Button : GuiElement, IButton
	{
		public event GuiEventHandler Clicked;
	}

	/// <summary>A line of text in a font and colour; given none (null), it holds empty text.</summary>
	public class GuiText : GuiElement, IGuiText
	{
		string text = "";

		public GuiText(int width, int height, System.Drawing.Font font, int color)
		{
		}

		public string Text
		{
			get { return text; }
			set { text = value ?? ""; }
		}
		public Anchor TextAnchor { get; set; }
		public int OutlineColor { get; set; }

		/// <summary>Renews the text's image after Text changed.</summary>
		public void Update()
		{
		}

		/// <summary>Renews the text's image on the given background colour.</summary>
		public void Update(int background)
		{
		}
	}

	/// <summary>A text that takes the typed characters while it has the focus; Backspace removes one.</summary>
	public class GuiTextBox : GuiText
	{
		public GuiTextBox(int width, int height, System.Drawing.Font font, int color) : base(width, height, font, color)
		{
			MaxLength = int.MaxValue;
		}

		public int MaxLength { get; set; }

		public override void OnChar(char keyChar)
		{
			if (keyChar == '\b')
			{
				if (Text.Length > 0)
					Text = Text.Substring(0, Text.Length - 1);
			}
			else if (!char.IsControl(keyChar) && Text.Length < MaxLength)
				Text += keyChar;
			Update();
		}
	}

	public class GuiProgressBar : GuiElement, IGuiProgressBar
	{
		public float Current { get; set; }
		public float Total { get; set; }
	}

	/// <summary>A row of images, one of them selected; Items holds what each stands for.</summary>
	public class GuiScrollList : GuiGroup
	{
		IImage[] images = new IImage[0];
		int index;

		public event IntEventHandler SelectedIndexChanged;

		public IImage[] Images
		{
			get { return images; }
		}

		public object[] Items { get; set; }

		public object Item
		{
			get { return Items[index]; }
		}

		public int Index
		{
			get { return index; }
		}

		public int Min { get; set; }
		public int Max { get; set; }
		public IButton Left { get; set; }
		public IButton Right { get; set; }

		/// <summary>Whether the list is still scrolling to the selected image; plain: never.</summary>
		public bool IsMoving
		{
			get { return false; }
		}

		public void Init(IImage[] images)
		{
			this.images = images;
			Min = 0;
			Max = images.Length - 1;
		}

		/// <summary>One text image per string.</summary>
		public void InitImages(string[] texts, int width, int height, System.Drawing.Font font, int color, int outlineColor)
		{
			IImage[] images = new IImage[texts.Length];
			for (int i = 0; i < texts.Length; i++)
				images[i] = new Image((ITexture2d)null);
			Init(images);
		}

		public void SetSize(Vector2 size)
		{
			Size = size;
		}

		/// <summary>Selects an index; raises SelectedIndexChanged if told to.</summary>
		public void SetIndex(int index, bool raiseEvent)
		{
			this.index = index;
			if (raiseEvent && SelectedIndexChanged != null)
				SelectedIndexChanged(index);
		}
	}

	/// <summary>A group of switches of which one is on.</summary>
	public class SwitchGroup : GuiGroup
	{
		int index;

		public event GuiEventHandler Changed;

		public int Index
		{
			get { return index; }
		}

		/// <summary>Switches the given one on; raises Changed if told to.</summary>
		public void SetIndex(int index, bool raiseEvent)
		{
			this.index = index;
			if (raiseEvent && Changed != null)
				Changed(this);
		}
	}

	/// <summary>A set of elements drawn and given input together; the focus element takes the typed characters.</summary>
	public class GuiManager
	{
		public static readonly GuiManager Instance = new GuiManager();
		readonly ArrayList elements = new ArrayList();

		public IGuiElement FocusElement { get; set; }

		/// <summary>Adds an element; null (a resource that is no element) is passed over.</summary>
		public void Add(IGuiElement element)
		{
			if (element != null)
				elements.Add(element);
		}

		public void Add(IGuiElement[] elements)
		{
			foreach (IGuiElement element in elements)
				Add(element);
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
				if (element.Visible)
					element.OnRender(deltaTime);
		}

		public void OnMouse(Vector3 position, MouseButton button, bool pressed)
		{
			foreach (IGuiElement element in elements.ToArray())
				if (element.Enabled)
					element.OnMouse(position, button, pressed);
		}

		public void OnChar(char keyChar)
		{
			if (FocusElement != null)
				FocusElement.OnChar(keyChar);
		}
	}
}
