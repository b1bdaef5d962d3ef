// Stand-in for the engine library (Purple), which is not available: the interfaces a graphics
// plug-in implements, with the members callers use through them.
using System;
using System.Collections;
using System.IO;
using Purple.Graphics.Core;

namespace Purple.Graphics
{
	public interface ISurface : IDisposable
	{
		SurfaceDescription Description { get; }
	}

	public interface ITexture : IDisposable
	{
	}

	public interface ITextureCube : ITexture
	{
	}

	public interface ITextureLoader
	{
		ITexture2d Load(Stream stream, int width, int height, int mipLevels, Format format, Filter resizeFilter, Filter mipFilter, TextureUsage usage);
	}

	public interface IPhysicalGraphicsBuffer : IDisposable
	{
		int ChangeCounter { get; }
		void Upload(Array data, int offset, int start, int size);
		Array Download(int size, int offset);
	}

	public interface IVertexDeclaration : IDisposable
	{
	}

	public interface IShaderConstants
	{
		void Set(int startRegister, float[] floats);
		void Set(int startRegister, int[] ints);
		void Set(int startRegister, bool[] bools);
	}

	public interface IVertexShaderConstants : IShaderConstants
	{
	}

	public interface IPixelShaderConstants : IShaderConstants
	{
	}

	public interface IShaderConstantHolder
	{
		ShaderConstants Constants { get; }
	}
}

namespace Purple.Graphics.Core
{
	public interface IGraphicsEngine
	{
		IList GetDevices();
	}

	public struct Capabilities
	{
		public Version VertexShaderVersion;
		public Version PixelShaderVersion;
		public bool SupportsTwoSidedStencil;
		public bool SupportsStreamOffset;
		public bool RequiresPowerOfTwo;
		public bool SupportsAutoGenerateMipMap;
		public int VertexConstants;
	}

	public interface IDevice : IDisposable
	{
		bool Switch(GraphicsSettings settings);
		bool Reset();
		bool Present();
		void BeginScene();
		void EndScene();
		void Clear(ClearFlags flags);
		int ClearColor { get; set; }
		System.Drawing.Size Resolution { get; }
		ISurface BackBuffer { get; }
		Capabilities Capabilities { get; }
		IRenderStates RenderStates { get; }
		ISamplerStates SamplerStates { get; }
		int ClearStencil { get; set; }
		DisplayModes DisplayModes { get; }
		IStateManager StateManager { get; }
		void SetTexture(int stage, ITexture texture);
		void DisposeManagedResources();
		IPixelShader PixelShader { set; }
		IVertexShader VertexShader { set; }
		IPixelShaderConstants PixelShaderConstants { get; }
		IVertexShaderConstants VertexShaderConstants { get; }
		IPhysicalGraphicsBuffer CreateVertexBuffer(Type vertexFormat, int numVertices);
		IPhysicalGraphicsBuffer CreateIndexBuffer(Type format, int size);
		IVertexDeclaration CreateVertexDeclaration(VertexElement[] elements);
		IVertexDeclaration VertexDeclaration { get; set; }
		IPhysicalGraphicsBuffer IndexBuffer { get; set; }
		void SetVertexBuffer(int stream, IPhysicalGraphicsBuffer buffer, int offset);
		void DrawIndexed(int baseVertex, int minVertex, int numVertices, int startIndex, int primitiveCount);
		ITextureLoader CreateTextureLoader();
		IShaderCompiler CreateShaderCompiler();
		IShaderCompiler CreateHLSLShaderCompiler();
		Purple.Graphics.Effect.IEffectCompiler EffectCompiler { get; }
	}

	/// <summary>The plug-in's state manager as callers outside the plug-in see it.</summary>
	public interface IStateManager
	{
		/// <summary>While set, state changes are collected here until the next draw.</summary>
		StateChanges Changes { get; set; }
	}

	public interface IRenderStates
	{
		CullMode CullMode { get; set; }
		bool Wireframe { get; set; }
		Blend SourceBlend { get; set; }
		Blend DestinationBlend { get; set; }
		bool AlphaEnable { get; set; }
		bool ZBuffer { get; set; }
		Compare ZBufferFunction { get; set; }
		bool ZBufferWriteEnable { get; set; }
		bool StencilTest { get; set; }
		Compare StencilFunction { get; set; }
		StencilOperation StencilFail { get; set; }
		StencilOperation StencilZBufferFail { get; set; }
		StencilOperation StencilPass { get; set; }
		int StencilReference { get; set; }
		float DepthBias { get; set; }
	}

	public interface ISampler
	{
		TextureAddress AddressU { get; set; }
		TextureAddress AddressV { get; set; }
		TextureFilter MagFilter { get; set; }
		TextureFilter MinFilter { get; set; }
		TextureFilter MipFilter { get; set; }
	}

	public interface ISamplerStates
	{
		ISampler this[int index] { get; }
	}

	public interface IRenderState
	{
		void Apply();
	}

	public interface IShader
	{
		ShaderConstants Constants { get; }
	}

	public interface IVertexShader : IShader, IRenderState
	{
	}

	public interface IPixelShader : IShader, IRenderState
	{
	}

	public interface IShaderCompiler
	{
		IVertexShader CompileVertexShader(Stream stream);
		IPixelShader CompilePixelShader(Stream stream);
		string CompilationError { get; }
	}

	public interface ITexture2d : ITexture
	{
		SurfaceDescription Description { get; }
		SurfaceDescription ImageDescription { get; }
	}

	/// <summary>The input semantics of a vertex shader.</summary>
	public class Semantic
	{
	}
}
