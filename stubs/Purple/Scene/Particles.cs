// Stand-in for the engine library (Purple), which is not available: particle systems, particles,
// emitters and affectors. Plain: a system runs its emitters, keeps no particle and draws nothing.
using System;
using System.Collections;
using System.IO;
using System.Text;
using Purple.Graphics.Core;
using Purple.Graphics.Effect;
using Purple.Math;

namespace Purple.Graphics.Particles
{
	public interface IParticle
	{
		Vector2 Size { get; set; }
		float LifeTime { get; set; }
	}

	public interface IParticleColor
	{
		float Alpha { set; }
		int Color { set; }
	}

	public interface IParticleSystem
	{
		void Emit(IParticle particle);
	}

	public interface IParticleEmitter
	{
		bool Enabled { set; }
		void Update(IParticleSystem particleSystem, float deltaTime);
	}

	public interface IParticleAffector
	{
	}

	public class Particle : IParticle, IParticleColor, ICloneable
	{
		public Vector3 Position { get; set; }
		public Vector2 Size { get; set; }
		public float LifeTime { get; set; }
		public int TextureIndex { get; set; }
		public float Alpha { get; set; }
		public int Color { get; set; }

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	public class Particle2d : Particle
	{
		public Particle2d()
		{
		}

		public Particle2d(Vector2 position, Vector2 speed)
		{
			Position = new Vector3(position.X, position.Y, 0);
			Speed = speed;
		}

		public Vector2 Speed { get; set; }
	}

	public class LineParticle : Particle
	{
	}

	/// <summary>Fades the particles out over their lifetime.</summary>
	public class FadeAffector : IParticleAffector
	{
	}

	/// <summary>Steps the particles through their sub-textures, one every frameTime seconds.</summary>
	public class AnimationAffector : IParticleAffector
	{
		public AnimationAffector(float frameTime)
		{
		}
	}

	/// <summary>Emits copies of the default particle between Start and End while enabled.</summary>
	public class LineEmitter : IParticleEmitter
	{
		public LineEmitter(IParticle defaultParticle)
		{
			DefaultParticle = defaultParticle;
		}

		public IParticle DefaultParticle { get; private set; }
		public int ParticleCount { get; set; }
		public bool TimeBased { get; set; }
		public bool Enabled { get; set; }
		public Vector3 Start { get; set; }
		public Vector3 End { get; set; }

		public virtual void Update(IParticleSystem particleSystem, float deltaTime)
		{
			if (Enabled)
				for (int i = 0; i < ParticleCount; i++)
					particleSystem.Emit(CreateParticle(deltaTime));
		}

		protected virtual IParticle CreateParticle(float frameTime)
		{
			return (IParticle)((ICloneable)DefaultParticle).Clone();
		}
	}

	/// <summary>Update runs the emitters; the particles they emit are not kept, as nothing is drawn.</summary>
	public abstract class ParticleSystemBase : IParticleSystem, IRenderAble
	{
		readonly ArrayList affectors = new ArrayList();
		readonly ArrayList emitters = new ArrayList();

		/// <summary>The system comes with an effect of its own, compiled by the current device's plug-in:
		/// one pass that sets nothing.</summary>
		protected ParticleSystemBase(int capacity)
		{
			Effect = Device.Instance.PlugIn.EffectCompiler.Compile(new MemoryStream(Encoding.ASCII.GetBytes("technique Particles { pass P0 { } }")));
		}

		public ArrayList Affectors { get { return affectors; } }
		public ArrayList Emitters { get { return emitters; } }
		public ITexture2d Texture { get; set; }
		public IEffect Effect { get; set; }

		public void Emit(IParticle particle)
		{
		}

		public void Update(float deltaTime)
		{
			foreach (IParticleEmitter emitter in emitters)
				emitter.Update(this, deltaTime);
		}

		public void Render(IEffect effect)
		{
		}
	}

	public class ParticleSystem : ParticleSystemBase
	{
		public ParticleSystem(int capacity) : base(capacity)
		{
		}

		public SubTexture[] SubTextures { get; set; }
	}

	public class ParticleSystem2d : ParticleSystemBase
	{
		public ParticleSystem2d(int capacity) : base(capacity)
		{
		}
	}

	public class LineParticleSystem : ParticleSystemBase
	{
		public LineParticleSystem(int capacity) : base(capacity)
		{
		}
	}
}
