// Stand-in for the engine library (Purple), which is not available: models with skeletons,
// their importers, and the animation player with its clips. Plain: models hold their mesh,
// skeleton and effect and draw nothing; importers read no file and hand out an empty model.
using System.Collections;
using Purple.Graphics.Core;
using Purple.Graphics.Effect;
using Purple.Graphics.Lighting;
using Purple.Math;

namespace Purple.Graphics
{
	/// <summary>Something drawn with an effect.</summary>
	public interface IRenderAble
	{
		void Render(IEffect effect);
	}

	/// <summary>A named texture of a mesh (e.g. "color").</summary>
	public class Textures
	{
		public Textures(string name, ITexture2d texture)
		{
		}
	}

	/// <summary>An animation clip as the clip files list them.</summary>
	public class AnimationClip
	{
		public string Name;
		public float Length;
	}

	/// <summary>Plays one clip at a time: Update advances the time while playing.</summary>
	public class AnimationPlayer
	{
		readonly AnimationClip[] clips;
		int clip;
		bool playing;

		public AnimationPlayer(AnimationClip[] clips)
		{
			this.clips = clips;
		}

		public AnimationClip[] Clips { get { return clips; } }
		public float Time { get; private set; }
		public float FadeTime { get; set; }

		public float TimeLeft
		{
			get { return clips[clip].Length - Time; }
		}

		public int GetIndexOf(string name)
		{
			for (int i = 0; i < clips.Length; i++)
				if (clips[i].Name == name)
					return i;
			return -1;
		}

		public AnimationClip FindClip(string name)
		{
			int index = GetIndexOf(name);
			return index == -1 ? null : clips[index];
		}

		public void SetClip(int index)
		{
			clip = index;
			Time = 0;
		}

		/// <summary>Jumps to a frame of the current clip (frames at 30 per second).</summary>
		public void SetFrame(int frame)
		{
			Time = frame / 30f;
		}

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}

		public void Update(float deltaTime)
		{
			if (playing)
				Time = System.Math.Min(Time + deltaTime, clips[clip].Length);
		}
	}
}

namespace Purple.Graphics.Geometry
{
	public class Joint
	{
		public Joint(string name, int index)
		{
			Name = name;
			Index = index;
		}

		public string Name { get; private set; }
		public int Index { get; private set; }
	}

	/// <summary>An animation channel; Player drives it.</summary>
	public class Channel
	{
		public AnimationPlayer Player { get; set; }
	}

	public class Skeleton
	{
		readonly ArrayList joints = new ArrayList();

		public Skeleton()
		{
			RootJoint = new Joint("root", 0);
			joints.Add(RootJoint);
			Animated = new Matrix4[] { Matrix4.Identity };
			BindingPose = new Matrix4[] { Matrix4.Identity };
		}

		public Joint RootJoint { get; private set; }
		public Matrix4[] Animated { get; private set; }
		public Matrix4[] BindingPose { get; private set; }
		public Channel[] Channels { get; set; }

		/// <summary>The index of the named joint; -1 when there is none.</summary>
		public int FindJoint(string name)
		{
			foreach (Joint joint in joints)
				if (joint.Name == name)
					return joint.Index;
			return -1;
		}
	}

	public class Model : IRenderAble
	{
		readonly Mesh mesh = new Mesh();
		readonly Skeleton skeleton = new Skeleton();

		public Mesh Mesh { get { return mesh; } }
		public Skeleton Skeleton { get { return skeleton; } }
		public IEffect Effect { get; set; }
		public bool Shadowed { get; set; }

		/// <summary>Attaches a model to a joint of this one (-1: to the model itself); plain: nothing is
		/// drawn, so nothing is kept.</summary>
		public void AttachModel(Model model, int joint)
		{
		}

		public void Update()
		{
		}

		public void UpdateShadow(SpotLight light, Matrix4 world, bool infinite)
		{
		}

		public void Render(IEffect effect)
		{
		}

		public void RenderShadow(IEffect effect)
		{
		}
	}
}

namespace Purple.Graphics.Geometry.Importer
{
	public interface IModelImporter
	{
		void Import(string file);
		Model Model { get; }
	}

	public interface IAnimationImporter
	{
		void Import(string file);
		Channel[] Channels { get; }
	}

	public class BinaryModelImporter : IModelImporter
	{
		Model model;

		public BinaryModelImporter()
		{
		}

		public BinaryModelImporter(string file)
		{
			Import(file);
		}

		public Model Model { get { return model; } }

		public void Import(string file)
		{
			model = new Model();
		}
	}

	public class BinaryAnimationImporter : IAnimationImporter
	{
		Channel[] channels;

		public Channel[] Channels { get { return channels; } }

		public void Import(string file)
		{
			channels = new Channel[] { new Channel() };
		}
	}
}
