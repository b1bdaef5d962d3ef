using System;
using System.Collections.Generic;

namespace Purple.Sound.OggVorbis
{
	/// <summary>Class to represent a sound object in an OggVorbis context.</summary>
	public partial class SoundObject : ISoundObject
	{
		/// <summary>The channel this object is linked to.</summary>
		protected Channel channelObject;
		/// <summary>A pointer to the sound buffer this object holds.</summary>
		protected unsafe IDirectSoundBuffer* buffer;
		/// <summary>The description of this object's sound buffer.</summary>
		protected _DSBUFFERDESC desc;
		/// <summary>The format of the sound object's sound buffer.</summary>
		protected tWAVEFORMATEX format;
		/// <summary>The panning of this sound object in relation to it's channel.</summary>
		protected float panning;
		/// <summary>The volume of this sound object in relation to it's channel.</summary>
		protected float volume;
		/// <summary>Whether or not the sound object is looping.</summary>
		protected bool looping;
		/// <summary>Whether or not the sound object is currently paused.</summary>
		protected bool paused;

		/// <summary>The panning of this sound object.</summary>
		public virtual float Pan
		{
			get { return panning; }
		}

		/// <summary>The absolute panning of this sound object, calculated by factoring in this object's channel.</summary>
		public float AbsolutePan
		{
			get
			{
				// With no channel the object's own pan is used unchanged.
				if (channelObject == null) return panning;
				// The channel pan takes up part of the range and the object pan scales the rest.
				// With channel pan 0.5 and object pan 1, the result is 0.5 * 1 + 0.5 = 1; with
				// object pan -1 it is -0.5 + 0.5 = 0. The result is clamped to the range -1 to 1.
				return Math.Basic.Clamp((1 - Math.Basic.Abs(channelObject.Pan)) * panning + channelObject.Pan, -1.0f, 1.0f);
			}
		}

		/// <summary>The volume of this sound object.</summary>
		public virtual float Volume
		{
			get { return volume; }
		}

		/// <summary>The absolute volume of this sound object, calculated by factoring in this object's channel.</summary>
		public float AbsoluteVolume
		{
			get
			{
				if (channelObject == null) return volume;
				// Volumes multiply, so a channel at 0.5 and an object at 0.8 give 0.4.
				return channelObject.Volume * volume;
			}
		}

		/// <summary>The channel this object is linked to.</summary>
		public virtual Channel Channel
		{
			get { return channelObject; }
			set
			{
				// Leaving the old channel first keeps an object registered with at most one
				// channel at a time; assigning null only detaches it.
				if (channelObject != null) channelObject.Remove(this);
				channelObject = value;
				if (channelObject != null) channelObject.Add(this);
			}
		}

		/// <summary>Disposes the sound object's resources.</summary>
		public virtual void Dispose()
		{
			// Passes true to release the object's resources through the shared disposal path.
			Dispose(true);
		}

		/// <summary>Returns whether or not the sound object is currently paused.</summary>
		public virtual bool Paused
		{
			get { return paused; }
		}
	}

	/// <summary>Class to represent a streaming sound object in an OggVorbis context.</summary>
	public class Stream : SoundObject, IStreamObject
	{
		/// <summary>Our OggVorbis file.</summary>
		private unsafe OggVorbis_File* oggFile;
		/// <summary>Our OggVorbis buffer handle.</summary>
		private unsafe byte* oggBuffer;
		/// <summary>The buffer size.</summary>
		private uint bufferSize;
		/// <summary>A pointer to a sound buffer interface.</summary>
		private unsafe IDirectSoundBuffer8* buffer8;
		/// <summary>A pointer to this object's sound buffer notification interface.</summary>
		private unsafe IDirectSoundNotify* notify;
		/// <summary>The first half notification event of our sound object.</summary>
		private unsafe void* firstHalfEvent;
		/// <summary>The second half notification event of our sound object.</summary>
		private unsafe void* secondHalfEvent;
		/// <summary>The stop playback notification event of our sound object.</summary>
		private unsafe void* stopPlaybackEvent;
		/// <summary>Whether or not to stop playing at the next half.</summary>
		private bool stopAtNextHalf;
		/// <summary>The size of the ogg buffer.</summary>
		private uint oggBufferSize;
	}

	/// <summary>Class to represent a sample sound object in an OggVorbis context.</summary>
	public class Sample : SoundObject, ISampleObject
	{
		/// <summary>A sample constructor.</summary>
		public unsafe Sample(IDirectSoundBuffer* _buffer, _DSBUFFERDESC* _desc, tWAVEFORMATEX* _format)
			: base(_buffer, _desc, _format)
		{
			
		}
	}
}
