/*
 * Provides one lazily created sound engine that opens sound files through a replaceable file
 * system and uses the file extension to decide whether a file can be loaded whole or streamed.
 * Load and LoadStream check support, open the file, pass the stream to overloads that take a
 * stream, and always close it afterwards. Sound objects are tracked through weak references, and
 * dead entries are swept out each time one is added. Ogg data is copied into natively allocated
 * memory before being opened there.
 */
namespace Purple.Sound.OggVorbis
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using Purple;
	using Purple.Exceptions;
	using System.Collections;
	using Purple.IO;

	public partial class SoundEngine : ISoundEngine
	{
		/// <summary>
		/// Set on first access of Instance; the constructor is private, so that getter is the only
		/// way to obtain an engine.
		/// </summary>
		private static SoundEngine instance = null;
		private unsafe IntPtr directSound;
		private IFileSystem fileSystem;
		private IDictionary extensions;
		private IDictionary streamExtensions;
		private ArrayList soundObjects;

		public virtual void Dispose() 
		{
			Dispose(true);
		}

		public static SoundEngine Instance
		{
			get
			{
				if (instance == null) 
				{
					instance = new SoundEngine();
				}
				return instance;
			}
		}

		public bool Initialized
		{
			get
			{
				return instance != null;
			}
		}

		public virtual IFileSystem FileSystem
		{
			get 
			{
				return fileSystem;
			}
			set
			{
				fileSystem = value;
			}
		}

		public virtual ISampleObject Load(string fileName)
		{
			System.IO.Stream inputStream = null;
			// Unsupported extensions are rejected before the file system is touched.
			if (!Supports(fileName)) 
			{
				throw new SoundException(fileName);
			}
			try 
			{
				inputStream = fileSystem.Open(fileName);
			}
			catch (Exception) 
			{
				// Any failure to open is reported as StreamException with the file name, and the
				// original exception is dropped.
				throw new StreamException(fileName);
			}
			ISampleObject result;
			try 
			{
				result = this.Load(inputStream, fileName);
			}
			finally 
			{
				inputStream.Close();
			}
			return result;
		}

		public virtual IStreamObject LoadStream(string fileName)
		{
			System.IO.Stream inputStream = null;
			if (!this.Supports(fileName)) 
			{
				throw new SoundException(fileName);
			}
			try 
			{
				inputStream = fileSystem.Open(fileName);
			}
			catch (Exception) 
			{
				throw new StreamException(fileName);
			}
			IStreamObject result;
			try 
			{
				result = this.LoadStream(inputStream, fileName);
			}
			finally 
			{
				inputStream.Close();
			}
			return result;
		}

		public virtual ICDObject GetCD(string drive)
		{
			return null;
		}

		public virtual ICDObject GetCD()
		{
			return null;
		}

		public virtual bool Supports(string fileName)
		{
			// The extension keeps its leading dot and is lowercased, so "Song.OGG" gives ".ogg"
			// and matches the tables.
			string ext = new FileInfo(fileName).Extension.ToLower();
			return extensions.Contains(ext);
		}
		
		public virtual bool SupportsStreaming(string fileName)
		{
			string ext = new FileInfo(fileName).Extension.ToLower();
			return streamExtensions.Contains(ext);
		}
		
		internal void AddObject(ISoundObject soundObject)
		{
			this.TidyUpSoundObjects();
			// A weak reference keeps this list from holding sound objects alive.
			WeakReference weakSoundObject = new WeakReference(soundObject);
			soundObjects.Add(weakSoundObject);
		}
		
		private void TidyUpSoundObjects()
		{
			int i = 0;
			while (i < soundObjects.Count)
			{
				if ( ((WeakReference)soundObjects[i]).Target == null )
				{
					// Swaps the last entry into slot i and drops the tail without advancing i, so
					// the moved entry is checked next; [A, dead, C] becomes [A, C].
					soundObjects[i] = soundObjects[soundObjects.Count - 1];
					soundObjects.RemoveAt(soundObjects.Count-1);
				} 
				else 
				{
					i++;
				}
			}
		}

		private unsafe SoundEngine()
		{
			this.directSound = IntPtr.Zero;
			this.fileSystem = RefFileSystem.Instance;
			this.soundObjects = new ArrayList();
			this.InitExtensionTable();
		}
		
		private void InitExtensionTable()
		{
			this.extensions = new Hashtable();
			this.streamExtensions = new Hashtable();
			this.extensions.Add(".ogg", typeof(Sample));
			this.streamExtensions.Add(".ogg", typeof(Purple.Sound.OggVorbis.Stream));
		}

		private unsafe IntPtr ReadNativeStream(System.IO.Stream stream)
		{
			// The whole stream is copied into memory at once.
			int length = (int)stream.Length;
			if (length == 0) 
			{
				return IntPtr.Zero;
			}
			byte[] buffer = new byte[length];
			buffer.Initialize();
			stream.Read(buffer, 0, length);
			// The caller owns this native block and must free it with Module.delete.
			IntPtr ptr = (IntPtr)Module.@new((uint)length);
 			Marshal.Copy(buffer, 0, ptr, length);
			return ptr;
		}

		private unsafe IntPtr ReadCompressedFile(OggVorbis_File *ogg_file, System.IO.Stream stream)
		{
			IntPtr ptr = this.ReadNativeStream(stream);
			if (ptr == IntPtr.Zero) 
			{
				return IntPtr.Zero;
			}
			// A negative result from ov_open means the data was not recognised, so the native
			// buffer is freed here before throwing.
			if (Module.ov_open(null, ogg_file, (sbyte *)((void *)ptr), (int)stream.Length) < 0) 
			{
				Module.delete((void *)ptr);
				throw new StreamException("Stream doesn't appear to be an Ogg bitStream!");
			}
			return ptr;
		}
	}
}
