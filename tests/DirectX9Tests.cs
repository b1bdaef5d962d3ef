/*
 * Exercises the Direct3D 9 plug-in through the engine's facades and checks the results against the
 * managed Direct3D device it wraps. Init registers the plug-in and starts the graphics engine on
 * one shared control with the chosen back-buffer and depth settings. Managed reaches the wrapped
 * device by reflection, and Call reaches plug-in members the interfaces do not name. The tests
 * cover viewport, clear flags, depth formats, resets, buffers, render and sampler states,
 * textures, effects, shader compilers and DirectXUtil's conversions.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Purple.Graphics;
using Purple.Graphics.Core;
using Purple.Graphics.Effect;
using Purple.Graphics.Geometry;
using Purple.Graphics.VertexStreams;
using Purple.Math;
using Purple.PlugIn;
using Xunit;
using D3D = Microsoft.DirectX.Direct3D;

namespace Tests
{
	/// <summary>The Direct3D 9 plug-in (bin/DirectX9.dll) reached as the programs reach it: through the factory and the facades.</summary>
	[Collection("Graphics")]
	public class DirectX9Tests
	{
		/// <summary>
		/// Every test calls Init again on this one control to get its device.
		/// </summary>
		static readonly Control control = new Control();

		static Purple.Graphics.Device Init(int width = 320, int height = 240, Format depth = Format.D24S8)
		{
			Factory.Instance.Register("GraphicsEngine", "bin/DirectX9.dll", "Purple.Graphics.DirectX.GraphicsEngine");
			GraphicsSettings settings = GraphicsSettings.WindowedSettings;
			settings.Width = width;
			settings.Height = height;
			settings.DepthFormat = depth;
			return GraphicsEngine.Instance.Init(control, settings);
		}

		static D3D.Device Managed(Purple.Graphics.Device device)
		{
			// Reads the plug-in object's public ManagedDevice property by name, so the tests can
			// query the state Direct3D itself holds.
			return (D3D.Device)device.PlugIn.GetType().GetProperty("ManagedDevice").GetValue(device.PlugIn, null);
		}

		static Stream Text(string text)
		{
			return new MemoryStream(Encoding.ASCII.GetBytes(text));
		}

		/// <summary>Calls a public member of the plug-in's object that the engine's interface does not name.</summary>
		static object Call(object o, string name, params object[] args)
		{
			// GetMethod by name alone throws an ambiguous-match error if the type overloads that
			// name, so only unique names can be called this way.
			return o.GetType().GetMethod(name).Invoke(o, args);
		}

		[Fact]
		public void DeviceHasTheRequestedBackBufferSize()
		{
			Purple.Graphics.Device device = Init(320, 200);
			Assert.True(GraphicsEngine.Initialized);
			Assert.Equal(new Size(320, 200), device.PlugIn.Resolution);
			Assert.Equal(320, device.PlugIn.BackBuffer.Description.Width);
			Assert.Equal(200, device.PlugIn.BackBuffer.Description.Height);
			Call(device.PlugIn, "SetViewport", new Viewport { Left = 10, Top = 20, Width = 100, Height = 50 });
			D3D.Viewport vp = Managed(device).Viewport;
			// The viewport's Left, Top, Width and Height are expected on X, Y, Width and Height
			// unchanged.
			Assert.Equal(new[] { 10, 20, 100, 50 }, new[] { vp.X, vp.Y, vp.Width, vp.Height });
		}

		[Fact]
		public void ClearDropsStencilOnlyWhenTheDepthFormatHasNone()
		{
			Purple.Graphics.Device device = Init(depth: Format.D24S8);
			device.Clear(ClearFlags.Target | ClearFlags.Stencil);
			// D24S8 has stencil bits, so the Stencil flag is expected to pass through.
			Assert.Equal(D3D.ClearFlags.Target | D3D.ClearFlags.Stencil, Managed(device).LastClearFlags);
			device = Init(depth: Format.D24X8);
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil);
			// D24X8 has no stencil bits: the expected flags keep Target and ZBuffer but lose
			// Stencil.
			Assert.Equal(D3D.ClearFlags.Target | D3D.ClearFlags.ZBuffer, Managed(device).LastClearFlags);
		}

		[Fact]
		public void UnsupportedDepthFormatFallsBackToD16AndShadowIsD24X8()
		{
			// D24X4S4 is expected to fall back to D16, D24S8 to stay as it is, and D24X8Shadow to
			// become a plain D24X8 depth buffer.
			Assert.Equal(D3D.DepthFormat.D16, Managed(Init(depth: Format.D24X4S4)).PresentationParameters.AutoDepthStencilFormat);
			Assert.Equal(D3D.DepthFormat.D24S8, Managed(Init(depth: Format.D24S8)).PresentationParameters.AutoDepthStencilFormat);
			Assert.Equal(D3D.DepthFormat.D24X8, Managed(Init(depth: Format.D24X8Shadow)).PresentationParameters.AutoDepthStencilFormat);
		}

		[Fact]
		public void ResetBringsRecoverablesBack()
		{
			Purple.Graphics.Device device = Init();
			IPhysicalGraphicsBuffer buffer = device.PlugIn.CreateVertexBuffer(typeof(Vector3), 3);
			int before = buffer.ChangeCounter;
			Assert.True(device.Reset());
			Assert.False(device.IsLost);
			// A reset is expected to raise each recoverable buffer's ChangeCounter by exactly one;
			// the upload and download after it show the buffer works again.
			Assert.Equal(before + 1, buffer.ChangeCounter);
			buffer.Upload(new Vector3[] { new Vector3(1, 2, 3) }, 0, 0, 1);
			Assert.Equal(1f, ((Vector3[])buffer.Download(1, 0))[0].X);
		}

		[Fact]
		public void MeshDrawnAfterAResetIsUploadedAgain()
		{
			Purple.Graphics.Device device = Init();
			PositionStream positions = new PositionStream(3);
			IndexStream32 indices = new IndexStream32(3);
			for (int i = 0; i < 3; i++)
			{
				// Positions are (1,2,3), (4,5,6) and (7,8,9) and the indices 2, 1, 0, so the
				// checks below expect X values 1, 4, 7 and the reversed indices.
				positions[i] = new Vector3(3 * i + 1, 3 * i + 2, 3 * i + 3);
				indices[i] = 2 - i;
			}
			Mesh mesh = new Mesh();
			mesh.SubSets.Add(new SubSet(new VertexUnit(new IGraphicsStream[] { positions }), indices));
			IEffect effect = device.PlugIn.EffectCompiler.Compile(Text(Fx));
			Effect.Render(effect, mesh);
			Assert.True(device.Reset());
			Effect.Render(effect, mesh);
			// The plug-in's private currentVertexBuffer field is read after the second render; its
			// slot 0 is expected to hold the three positions again.
			IPhysicalGraphicsBuffer vertices = ((IPhysicalGraphicsBuffer[])device.PlugIn.GetType().GetField("currentVertexBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device.PlugIn))[0];
			Assert.Equal(new[] { 1f, 4f, 7f }, ((Vector3[])vertices.Download(3, 0)).Select(v => v.X));
			Assert.Equal(new[] { 2, 1, 0 }, (int[])device.PlugIn.IndexBuffer.Download(3, 0));
		}

		[Fact]
		public void RenderAndSamplerStatesReachTheDeviceConverted()
		{
			Purple.Graphics.Device device = Init();
			D3D.Device dx = Managed(device);
			device.RenderStates.SourceBlend = Blend.InverseSourceAlpha;
			device.RenderStates.CullMode = CullMode.CW;
			device.RenderStates.DepthBias = 1f;
			device.PlugIn.SamplerStates[2].MagFilter = TextureFilter.Linear;
			device.PlugIn.SamplerStates[2].AddressU = TextureAddress.Clamp;
			Assert.Equal((int)D3D.Blend.InvSourceAlpha, dx.GetRenderStateInt32(D3D.RenderStates.SourceBlend));
			Assert.Equal((int)D3D.Cull.Clockwise, dx.GetRenderStateInt32(D3D.RenderStates.CullMode));
			// DepthBias is a float kept in an integer render state, so 1f is expected as its
			// IEEE-754 bit pattern 0x3F800000.
			Assert.Equal(0x3F800000, dx.GetRenderStateInt32(D3D.RenderStates.DepthBias));
			Assert.Equal((int)D3D.TextureFilter.Linear, dx.GetSamplerStageStateInt32(2, D3D.SamplerStageStates.MagFilter));
			Assert.Equal((int)D3D.TextureAddress.Clamp, dx.GetSamplerStageStateInt32(2, D3D.SamplerStageStates.AddressU));
			// The facade is expected to read back the values it was given, in its own enum and
			// float form.
			Assert.Equal(Blend.InverseSourceAlpha, device.RenderStates.SourceBlend);
			Assert.Equal(1f, device.RenderStates.DepthBias);
			Assert.Equal(TextureFilter.Linear, device.PlugIn.SamplerStates[2].MagFilter);
			// Changes held back reach the device with the next draw, indexed or not.
			device.StateManager.Changes = new StateChanges();
			device.RenderStates.SourceBlend = Blend.One;
			// While a StateChanges object collects changes, the new blend stays off the device,
			// which still reports InvSourceAlpha.
			Assert.Equal((int)D3D.Blend.InvSourceAlpha, dx.GetRenderStateInt32(D3D.RenderStates.SourceBlend));
			Call(device.PlugIn, "Draw", 0, 1);
			device.StateManager.Changes = null;
			Assert.Equal((int)D3D.Blend.One, dx.GetRenderStateInt32(D3D.RenderStates.SourceBlend));
		}

		[Fact]
		public void BuffersRoundTripTheirDataAtAnOffset()
		{
			Purple.Graphics.Device device = Init();
			IPhysicalGraphicsBuffer vertices = device.PlugIn.CreateVertexBuffer(typeof(Vector3), 4);
			Vector3[] v = { new Vector3(1, 2, 3), new Vector3(4, 5, 6), new Vector3(7, 8, 9) };
			// The expected values follow the offsets passed: only the second and third source
			// vertices are written, X 4 and 7, and the three shorts land after an element the
			// upload skipped, read back as 0.
			vertices.Upload(v, 1, 1, 2);
			Vector3[] back = (Vector3[])vertices.Download(2, 2);
			Assert.Equal(new[] { 4f, 7f }, back.Select(x => x.X));
			IPhysicalGraphicsBuffer indices = device.PlugIn.CreateIndexBuffer(typeof(short), 6);
			indices.Upload(new short[] { 5, 6, 7 }, 3, 0, 3);
			Assert.Equal(new short[] { 0, 5, 6, 7 }, (short[])indices.Download(4, 2));
		}

		/// <summary>Loads a PNG of the given size (blank unless a colour is given) through the plug-in's texture loader.</summary>
		static ITexture2d LoadPng(Purple.Graphics.Device device, int width, int height, int mipLevels = 1, Filter mipFilter = Filter.None, System.Drawing.Color color = default(System.Drawing.Color))
		{
			// The stream is rewound to 0 after saving, otherwise reading would start at the end of
			// what was just written.
			MemoryStream png = new MemoryStream();
			using (Bitmap bitmap = new Bitmap(width, height))
			{
				using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
					g.Clear(color);
				bitmap.Save(png, ImageFormat.Png);
			}
			png.Position = 0;
			return device.PlugIn.CreateTextureLoader().Load(png, width, height, mipLevels, Format.A8R8G8B8, Filter.None, mipFilter, TextureUsage.Static);
		}

		[Fact]
		public void TextureFromPngKeepsItsSizeOnAPowerOfTwoSurface()
		{
			ITexture2d texture = LoadPng(Init(), 100, 50);
			Assert.Equal(new[] { 100, 50 }, new[] { texture.ImageDescription.Width, texture.ImageDescription.Height });
			// A 100 by 50 image is expected on a 128 by 64 surface, the next powers of two, while
			// ImageDescription keeps the image's own size.
			Assert.Equal(new[] { 128, 64 }, new[] { texture.Description.Width, texture.Description.Height });
		}

		[Fact]
		public void TextureFromPngFillsItsMipLevelsWithTheMipFilter()
		{
			ITexture2d texture = LoadPng(Init(), 16, 16, 2, Filter.Box, System.Drawing.Color.Blue);
			Call(texture, "Upload");
			// Level 1 of a 16 by 16 texture is 8 by 8, so 64 pixels are read; box-filtering a
			// uniformly blue image leaves every one of them blue.
			D3D.Surface level = ((D3D.Texture)texture.GetType().GetProperty("DXTexture").GetValue(texture, null)).GetSurfaceLevel(1);
			int[] pixels = (int[])level.LockRectangle(typeof(int), D3D.LockFlags.ReadOnly, 64);
			level.UnlockRectangle();
			Assert.Equal(Enumerable.Repeat(System.Drawing.Color.Blue.ToArgb(), 64), pixels);
		}

		[Fact]
		public void CopyBitmapPutsTheBlockAtTheTargetPixel()
		{
			ITexture2d texture = LoadPng(Init(), 16, 16);
			Call(texture, "Upload");
			using (Bitmap blue = new Bitmap(16, 16))
			{
				for (int i = 0; i < 256; i++)
					blue.SetPixel(i % 16, i / 16, System.Drawing.Color.Blue);
				// A block narrower than the surface's rows, then whole rows.
				Call(texture, "CopyBitmap", blue, new Rectangle(0, 0, 4, 4), new Point(8, 2));
				Call(texture, "CopyBitmap", blue, new Rectangle(0, 0, 16, 2), new Point(0, 12));
			}
			D3D.Surface surface = ((D3D.Texture)texture.GetType().GetProperty("DXTexture").GetValue(texture, null)).GetSurfaceLevel(0);
			int[] pixels = (int[])surface.LockRectangle(typeof(int), D3D.LockFlags.ReadOnly, 256);
			surface.UnlockRectangle();
			// The first copy covers x 8 to 11 on rows 2 to 5 and the second fills rows 12 and 13
			// completely; every other pixel is expected to stay 0.
			for (int i = 0; i < 256; i++)
			{
				int x = i % 16, y = i / 16;
				Assert.Equal(x >= 8 && x < 12 && y >= 2 && y < 6 || y == 12 || y == 13 ? System.Drawing.Color.Blue.ToArgb() : 0, pixels[i]);
			}
		}

		/// <summary>
		/// A colour constant bound by the DIFFUSE semantic, a matrix and a texture parameter, a
		/// technique Full with two passes whose first compiles a ps_2_0 pixel shader, and a
		/// technique Minimum with one empty pass.
		/// </summary>
		const string Fx = @"
float4 color : DIFFUSE = { 1, 0.5, 0.25, 1 };
float4x4 world;
texture tex;
float4 main() : COLOR { return color; }
technique Full { pass P0 { PixelShader = compile ps_2_0 main(); } pass P1 { } }
technique Minimum { pass Q0 { } }";

		[Fact]
		public void EffectHasItsTechniquesAndPassesAndRunsThem()
		{
			Purple.Graphics.Device device = Init();
			IEffect effect = device.PlugIn.EffectCompiler.Compile(Text(Fx));
			Assert.Equal(new[] { "Full", "Minimum" }, effect.Techniques.Cast<Technique>().Select(t => t.Name));
			Assert.Equal(new[] { "P0", "P1" }, effect.Techniques[0].Passes.Cast<Pass>().Select(p => p.Name));
			// The colour constant is looked up by its semantic and is expected to hold the initial
			// values from the source.
			Assert.Equal(new[] { 1f, 0.5f, 0.25f, 1f }, (float[])((IShaderConstantHolder)effect).Constants["DIFFUSE"].Values);
			IMultiPassApply apply = (IMultiPassApply)effect;
			device.RenderStates.SourceBlend = Blend.One;
			// Begin is expected to return two, the pass count of the first technique.
			Assert.Equal(2, apply.Begin());
			apply.BeginPass(0);
			// This change, made inside pass 0, is what the effect's end must undo.
			device.RenderStates.SourceBlend = Blend.SourceAlpha;
			apply.EndPass();
			apply.BeginPass(1);
			apply.EndPass();
			apply.End();
			// The state an effect changed is set back when it ends.
			Assert.Equal(Blend.One, device.RenderStates.SourceBlend);
			Assert.Equal((int)D3D.Blend.One, Managed(device).GetRenderStateInt32(D3D.RenderStates.SourceBlend));
			// A disposed effect is left alone when the device is reset.
			((IDisposable)effect).Dispose();
			Assert.True(device.Reset());
		}

		[Fact]
		public void EffectWithoutTechniqueFailsWithAnError()
		{
			IEffectCompiler compiler = Init().PlugIn.EffectCompiler;
			// Source without a technique is expected to give null rather than throw, with the
			// reason left in CompilationError.
			Assert.Null(compiler.Compile(Text("float4 color;")));
			Assert.NotEmpty(compiler.CompilationError);
		}

		[Fact]
		public void ShadersCompileThroughEachCompiler()
		{
			Purple.Graphics.Device device = Init();
			IShaderCompiler asm = device.PlugIn.CreateShaderCompiler();
			// The first compiler takes shader assembly text and the second HLSL; each compiles
			// both a vertex and a pixel shader.
			Assert.NotNull(asm.CompileVertexShader(Text("vs.1.1\nmov oPos, v0")));
			Assert.NotNull(asm.CompilePixelShader(Text("ps.1.1\nmov r0, v0")));
			IShaderCompiler hlsl = device.PlugIn.CreateHLSLShaderCompiler();
			IPixelShader ps = hlsl.CompilePixelShader(Text("float4 tint : register(c3);\nfloat4 main() : COLOR { return tint; }"));
			ShaderConstantWrapper tint = (ShaderConstantWrapper)ps.Constants[0];
			// register(c3) binds tint to constant register 3, which the wrapper exposes as its
			// MappingObject.
			Assert.Equal(3, tint.MappingObject);
			tint.Set(new float[] { 1, 2, 3, 4 });
			ps.Apply();
			Assert.NotNull(Managed(device).PixelShader);
			// Apply is expected to set the shader on the device and push the constant's four
			// floats with it.
			Assert.Equal(new float[] { 1, 2, 3, 4 }, Managed(device).LastPixelShaderConstants);
			Assert.NotNull(hlsl.CompileVertexShader(Text("float4 main(float4 p : POSITION) : POSITION { return p; }")));
		}

		/// <summary>
		/// The plug-in assembly is loaded from the test's base directory once, when this static
		/// field is initialized, to reach its DirectXUtil type.
		/// </summary>
		static readonly Type util = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin/DirectX9.dll")).GetType("Purple.Graphics.DirectX.DirectXUtil");

		static object Convert(object value)
		{
			// Chooses the Convert overload by the value's runtime type and invokes it as a static
			// method, so Convert(Convert(x)) goes to Direct3D through one overload and back
			// through its counterpart.
			return util.GetMethod("Convert", new[] { value.GetType() }).Invoke(null, new[] { value });
		}

		[Fact]
		public void DirectXUtilMapsEachValueBothWays()
		{
			Init();
			// A16B16G16R16 and P8 convert one way only; D24X8Shadow becomes D24X8.
			Format[] oneWay = { Format.Unknown, Format.A16B16G16R16, Format.P8, Format.D24X8Shadow };
			// Every other Format value must come back unchanged from Direct3D.
			foreach (Format f in Enum.GetValues(typeof(Format)).Cast<Format>().Except(oneWay))
				Assert.Equal(f, Convert(Convert(f)));
			// Only these CullMode and TextureUsage values are checked, not the whole enums.
			foreach (Enum e in new Enum[] { CullMode.None, CullMode.CW, CullMode.CounterClockwise, TextureUsage.Static, TextureUsage.RenderTarget, TextureUsage.DepthStencil })
				Assert.Equal(e, Convert(Convert(e)));
			foreach (Type t in new[] { typeof(Compare), typeof(TextureAddress), typeof(TextureFilter), typeof(Blend), typeof(StencilOperation), typeof(ShadeMode) })
				foreach (Enum e in Enum.GetValues(t))
					Assert.Equal(e, Convert(Convert(e)));
			Assert.Equal(D3D.Blend.InvSourceAlpha, Convert(Blend.InverseSourceAlpha));
			Assert.Equal(D3D.Usage.DepthStencil, Convert(TextureUsage.DepthStencil));
			Assert.Equal(D3D.Cull.CounterClockwise, Convert(CullMode.CounterClockwise));
			// A translation times an orthographic projection, so the round trip is checked on a
			// matrix with entries off the diagonal.
			Matrix4 m = Matrix4.Translation(1, 2, 3) * Matrix4.Orthogonal(4, 2, 1, 5);
			Assert.Equal(m, Convert(Convert(m)));
		}
	}
}
