// Stand-in for the engine library (Purple), which is not available: the device facade. Every
// call goes on to the plug-in's device; the facade adds the transformations and whether the
// device is lost (Present or Reset answered false).
using Purple.Graphics.Core;

namespace Purple.Graphics
{
	public class Device
	{
		static Device instance;
		readonly IDevice plugIn;
		readonly Transformations transformations = new Transformations();
		bool isLost;

		internal Device(IDevice plugIn)
		{
			this.plugIn = plugIn;
			instance = this;
		}

		public static Device Instance
		{
			get { return instance; }
		}

		public IDevice PlugIn
		{
			get { return plugIn; }
		}

		public bool IsLost
		{
			get { return isLost; }
		}

		public Transformations Transformations
		{
			get { return transformations; }
		}

		public Capabilities Capabilities
		{
			get { return plugIn.Capabilities; }
		}

		public IRenderStates RenderStates
		{
			get { return plugIn.RenderStates; }
		}

		public ISamplerStates SamplerStates
		{
			get { return plugIn.SamplerStates; }
		}

		public IStateManager StateManager
		{
			get { return plugIn.StateManager; }
		}

		public DisplayModes DisplayModes
		{
			get { return plugIn.DisplayModes; }
		}

		public int ClearStencil
		{
			get { return plugIn.ClearStencil; }
			set { plugIn.ClearStencil = value; }
		}

		/// <summary>The textures set per stage: TextureStages[stage] = texture (or null).</summary>
		public TextureStages TextureStages
		{
			get { return new TextureStages(plugIn); }
		}

		public bool Switch(GraphicsSettings settings)
		{
			return plugIn.Switch(settings);
		}

		public void DisposeManagedResources()
		{
			plugIn.DisposeManagedResources();
		}

		public int ClearColor
		{
			get { return plugIn.ClearColor; }
			set { plugIn.ClearColor = value; }
		}

		public IPixelShader PixelShader
		{
			set { plugIn.PixelShader = value; }
		}

		public IVertexShader VertexShader
		{
			set { plugIn.VertexShader = value; }
		}

		public IPixelShaderConstants PixelShaderConstants
		{
			get { return plugIn.PixelShaderConstants; }
		}

		public IVertexShaderConstants VertexShaderConstants
		{
			get { return plugIn.VertexShaderConstants; }
		}

		public void Clear(ClearFlags flags)
		{
			plugIn.Clear(flags);
		}

		public void BeginScene()
		{
			plugIn.BeginScene();
		}

		public void EndScene()
		{
			plugIn.EndScene();
		}

		public bool Present()
		{
			isLost = !plugIn.Present();
			return !isLost;
		}

		public bool Reset()
		{
			isLost = !plugIn.Reset();
			return !isLost;
		}

		public void Dispose()
		{
			plugIn.Dispose();
			instance = null;
		}
	}

	public class TextureStages
	{
		readonly IDevice plugIn;

		internal TextureStages(IDevice plugIn)
		{
			this.plugIn = plugIn;
		}

		public ITexture this[int stage]
		{
			set { plugIn.SetTexture(stage, value); }
		}
	}
}
