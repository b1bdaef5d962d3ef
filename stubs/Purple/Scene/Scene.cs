// Stand-in for the engine library (Purple), which is not available: cameras and camera
// controllers, lights and materials, shadows and sub-textures. Plain: they hold their values
// and draw nothing; a camera's Apply hands its view to the device.
using System.Drawing;
using Purple.Graphics.Core;
using Purple.Graphics.Effect;
using Purple.Graphics.Lighting;
using Purple.Math;

namespace Purple.Graphics
{
	public class Camera
	{
		public float Near { get; set; }
		public float Far { get; set; }
		public Matrix4 View { get; set; }

		public Camera()
		{
			View = Matrix4.Identity;
		}

		/// <summary>Sets the device's view transformation to this camera's.</summary>
		public void Apply()
		{
			Device.Instance.Transformations.View = View;
		}
	}

	public interface ICameraController
	{
		/// <summary>The camera's view after this frame's input.</summary>
		Matrix4 Update(float deltaTime);
		void Reset(Camera camera);
	}

	/// <summary>Orbit/pan/zoom camera control; plain: the view stays as the camera has it.</summary>
	public class MayaCameraController : ICameraController
	{
		Camera camera;

		public MayaCameraController(Camera camera)
		{
			this.camera = camera;
		}

		public Matrix4 Update(float deltaTime)
		{
			return camera.View;
		}

		public void Reset(Camera camera)
		{
			this.camera = camera;
		}
	}

	public class ShadowMap
	{
		public Matrix4 ViewProjection { get; set; }
	}

	/// <summary>Renders occluders seen from a light into a width x height texture.</summary>
	public class ProjectionShadow
	{
		public ProjectionShadow(int width, int height)
		{
			ViewProjection = Matrix4.Identity;
		}

		public Matrix4 ViewProjection { get; private set; }
		public ITexture2d OccluderTexture { get; private set; }

		public void BeginRender(SpotLight light)
		{
		}

		public void EndRender()
		{
		}
	}

	public static class StencilShadow
	{
		/// <summary>The effect that draws shadow volumes; none is loaded.</summary>
		public static IEffect Effect { get; set; }
	}

	/// <summary>A rectangle of a texture, used as a texture of its own.</summary>
	public class SubTexture : ITexture2d
	{
		public SubTexture(Rectangle rectangle, ITexture2d texture)
		{
			Rectangle = rectangle;
			Texture = texture;
		}

		public Rectangle Rectangle { get; private set; }
		public ITexture2d Texture { get; private set; }

		public SurfaceDescription Description
		{
			get { return new SurfaceDescription(Rectangle.Width, Rectangle.Height, Texture.Description.Format); }
		}

		public SurfaceDescription ImageDescription
		{
			get { return Description; }
		}

		/// <summary>Cuts the texture into count equal cells, columns per row, left to right and
		/// top to bottom.</summary>
		public static SubTexture[] Create(ITexture2d texture, int count, int columns)
		{
			int rows = (count + columns - 1) / columns;
			int width = texture.Description.Width / columns;
			int height = texture.Description.Height / rows;
			SubTexture[] cells = new SubTexture[count];
			for (int i = 0; i < count; i++)
				cells[i] = new SubTexture(new Rectangle(i % columns * width, i / columns * height, width, height), texture);
			return cells;
		}

		/// <summary>The texture belongs to its owner, so nothing is freed here.</summary>
		public void Dispose()
		{
		}
	}
}

namespace Purple.Graphics.Lighting
{
	public class SpotLight
	{
		public SpotLight(Vector3 position)
		{
			Position = position;
		}

		public Vector3 Position { get; set; }
		public Vector3 Direction { get; set; }
		public float Alpha { get; set; }
		public float MaxRadius { get; set; }
		public int Diffuse { get; set; }
		public int Ambient { get; set; }

		public Vector4 DiffuseVector
		{
			get { return Color.Vector4(Diffuse); }
		}

		public Vector4 AmbientVector
		{
			get { return Color.Vector4(Ambient); }
		}

		/// <summary>Binds the light to the shader constant that carries it.</summary>
		public void Bind(IShaderConstant constant)
		{
		}

		/// <summary>Update handler of the constant holding the light's position in object space; plain: left as it is.</summary>
		public void UpdateObjectSpacePosition(IShaderConstant constant)
		{
		}
	}

	public class Material
	{
		/// <summary>Fills the shader constant with the material; plain: left as it is.</summary>
		public void Fill(IShaderConstant constant)
		{
		}
	}
}

namespace Purple.Graphics.States
{
	/// <summary>Render-state groups; Apply sets them on the current device's render and sampler
	/// states.</summary>
	public static class ZBufferState
	{
		public static void Apply(bool enable, Compare function, bool write)
		{
			IRenderStates states = Device.Instance.RenderStates;
			states.ZBuffer = enable;
			states.ZBufferFunction = function;
			states.ZBufferWriteEnable = write;
		}
	}

	public static class CullModeState
	{
		public static void Apply(CullMode mode)
		{
			Device.Instance.RenderStates.CullMode = mode;
		}
	}

	public static class AlphaState
	{
		public static void Apply(bool enable, Blend source, Blend destination)
		{
			IRenderStates states = Device.Instance.RenderStates;
			states.AlphaEnable = enable;
			states.SourceBlend = source;
			states.DestinationBlend = destination;
		}
	}

	public static class StencilState
	{
		public static void Apply(bool enable)
		{
			Device.Instance.RenderStates.StencilTest = enable;
		}

		public static void Apply(bool enable, Compare function, StencilOperation fail, StencilOperation zBufferFail, StencilOperation pass)
		{
			IRenderStates states = Device.Instance.RenderStates;
			states.StencilTest = enable;
			states.StencilFunction = function;
			states.StencilFail = fail;
			states.StencilZBufferFail = zBufferFail;
			states.StencilPass = pass;
		}
	}

	public static class TextureAddressState
	{
		public static void Apply(int stage, TextureAddress address)
		{
			ISampler sampler = Device.Instance.SamplerStates[stage];
			sampler.AddressU = address;
			sampler.AddressV = address;
		}
	}

	public static class TextureFilterState
	{
		public static void Apply(int stage, TextureFilter min, TextureFilter mag, TextureFilter mip)
		{
			ISampler sampler = Device.Instance.SamplerStates[stage];
			sampler.MinFilter = min;
			sampler.MagFilter = mag;
			sampler.MipFilter = mip;
		}
	}
}
