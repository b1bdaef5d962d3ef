// Stand-in for the engine library (Purple), which is not available: the sound facade with its
// channels. No sound plug-in is built, so sounds hold their values and play nothing.
using System.Collections.Generic;
using System.IO;
using Purple.Actions;
using Purple.IO;

namespace Purple.Sound
{
	public interface ISoundObject
	{
		float Volume { get; set; }
		void Play();
		void Stop();
		bool IsPlaying();
	}

	public interface ISampleObject : ISoundObject
	{
		bool Looping { set; }
		float Length { get; }
		int Frequency { set; }
	}

	public interface IStreamObject : ISoundObject
	{
		bool Looping { set; }
	}

	/// <summary>A silent sound: remembers volume, looping and whether it was started.</summary>
	class SoundObject : ISampleObject, IStreamObject
	{
		bool playing;

		public float Volume { get; set; } = 1;
		public bool Looping { get; set; }
		public float Length { get; set; }
		public int Frequency { get; set; } = 44100;

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}

		public bool IsPlaying()
		{
			return playing;
		}
	}

	/// <summary>A channel ("Sound", "Music") with its own volume that loads sounds from the engine's
	/// sound file system.</summary>
	public class SoundChannel
	{
		readonly SoundEngine engine;

		internal SoundChannel(SoundEngine engine)
		{
			this.engine = engine;
		}

		public float Volume { get; set; } = 1;

		public ISampleObject Load(Stream stream, string name)
		{
			return new SoundObject();
		}

		/// <summary>All files named like the given one with something between its last "_" and its
		/// extension, e.g. "name_.ogg" gives name_1.ogg, name_2.ogg ...</summary>
		public ISoundObject[] LoadAll(string fileName)
		{
			string folder = Purple.IO.Path.GetFolder(fileName);
			string file = fileName.Substring(folder.Length);
			string pattern = System.IO.Path.GetFileNameWithoutExtension(file) + "*" + System.IO.Path.GetExtension(file);
			List<ISoundObject> list = new List<ISoundObject>();
			if (engine.FileSystem.ExistsDirectory(folder))
				foreach (string found in engine.FileSystem.GetFiles(folder, pattern))
					list.Add(new SoundObject());
			return list.ToArray();
		}

		/// <summary>Null when the file does not exist.</summary>
		public ISoundObject LoadStream(string fileName)
		{
			if (!engine.FileSystem.Exists(fileName))
				return null;
			return new SoundObject();
		}
	}

	public class SoundEngine
	{
		static SoundEngine instance;
		readonly Dictionary<string, SoundChannel> channels = new Dictionary<string, SoundChannel>();

		public static SoundEngine Instance
		{
			get
			{
				if (instance == null)
					instance = new SoundEngine();
				return instance;
			}
		}

		SoundEngine()
		{
			FileSystem = RefFileSystem.Instance;
		}

		public IFileSystem FileSystem { get; set; }

		public SoundChannel this[string channel]
		{
			get
			{
				SoundChannel result;
				if (!channels.TryGetValue(channel, out result))
					channels[channel] = result = new SoundChannel(this);
				return result;
			}
		}

		public void Close()
		{
			channels.Clear();
		}
	}

	/// <summary>Fades a sound's volume from StartVolume to EndVolume; stops the sound at the end when
	/// StopSound is set.</summary>
	public class VolumeFade : Action
	{
		readonly ISoundObject sound;

		public float StartVolume;
		public float EndVolume;
		public bool StopSound;

		VolumeFade(ISoundObject sound, float duration, float startVolume, float endVolume, bool stopSound)
			: base("VolumeFade", duration, sound)
		{
			this.sound = sound;
			StartVolume = startVolume;
			EndVolume = endVolume;
			StopSound = stopSound;
		}

		public ISoundObject SoundObject
		{
			get { return sound; }
		}

		/// <summary>Starts the sound silent and raises it to full volume.</summary>
		public static VolumeFade FadeIn(ISoundObject sound, float duration)
		{
			sound.Volume = 0;
			sound.Play();
			return new VolumeFade(sound, duration, 0, 1, false);
		}

		/// <summary>Lowers the sound from its volume to silence, then stops it.</summary>
		public static VolumeFade FadeOut(ISoundObject sound, float duration)
		{
			return new VolumeFade(sound, duration, sound.Volume, 0, true);
		}

		protected override void Progress(float t)
		{
			sound.Volume = StartVolume + (EndVolume - StartVolume) * t;
			if (t >= 1 && StopSound)
				sound.Stop();
			base.Progress(t);
		}
	}
}
