// Stand-in for the engine library (Purple), which is not available: the file-system interface
// of Purple.IO and the disk file system RefFileSystem.
using System;
using System.IO;

namespace Purple.IO
{
	public class FileProperties
	{
		public FileProperties(long size)
		{
			Size = size;
		}

		public long Size { get; private set; }
	}

	public interface IFileSystem : IDisposable
	{
		bool ReadOnly { get; }
		Stream Open(string fileName);
		Stream Create(string fileName);
		void CreateDirectory(string directory);
		bool Exists(string fileName);
		FileProperties GetProperties(string path);
		bool ExistsDirectory(string directory);
		string GetFullPath(string fileName);
		string[] GetFiles(string path);
		string[] GetFiles(string path, string pattern);
		string[] GetDirectories(string path);
		string[] GetDirectories(string path, string pattern);
		void RemoveDirectory(string path, bool force);
		void Remove(string fileName);
		void Copy(string from, string to, bool overwrite);
	}

	/// <summary>Something that reads its files through a file system.</summary>
	public interface IFileSystemContainer
	{
	}

	/// <summary>The disk; relative paths are taken from the program's folder.</summary>
	public class RefFileSystem : IFileSystem
	{
		public static readonly RefFileSystem Instance = new RefFileSystem();
		readonly string root;

		protected RefFileSystem() : this(AppDomain.CurrentDomain.BaseDirectory)
		{
		}

		/// <summary>The disk, with relative paths taken from the folder root.</summary>
		public RefFileSystem(string root)
		{
			this.root = root;
		}

		public bool ReadOnly
		{
			get { return false; }
		}

		public string GetFullPath(string fileName)
		{
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(root, fileName));
		}

		public Stream Open(string fileName)
		{
			return File.OpenRead(GetFullPath(fileName));
		}

		public Stream Create(string fileName)
		{
			return File.Create(GetFullPath(fileName));
		}

		public void CreateDirectory(string directory)
		{
			Directory.CreateDirectory(GetFullPath(directory));
		}

		public bool Exists(string fileName)
		{
			return File.Exists(GetFullPath(fileName));
		}

		public FileProperties GetProperties(string path)
		{
			return new FileProperties(new FileInfo(GetFullPath(path)).Length);
		}

		public bool ExistsDirectory(string directory)
		{
			return Directory.Exists(GetFullPath(directory));
		}

		public string[] GetFiles(string path)
		{
			return Listed(path, Directory.GetFiles(GetFullPath(path)));
		}

		public string[] GetFiles(string path, string pattern)
		{
			return Listed(path, Directory.GetFiles(GetFullPath(path), pattern));
		}

		public string[] GetDirectories(string path)
		{
			return Listed(path, Directory.GetDirectories(GetFullPath(path)));
		}

		public string[] GetDirectories(string path, string pattern)
		{
			return Listed(path, Directory.GetDirectories(GetFullPath(path), pattern));
		}

		/// <summary>Listings name each entry as path/name, as the caller asked for it.</summary>
		static string[] Listed(string path, string[] entries)
		{
			return Array.ConvertAll(entries, e => path.TrimEnd('/', '\\') + "/" + System.IO.Path.GetFileName(e));
		}

		public void RemoveDirectory(string path, bool force)
		{
			Directory.Delete(GetFullPath(path), force);
		}

		public void Remove(string fileName)
		{
			File.Delete(GetFullPath(fileName));
		}

		public void Copy(string from, string to, bool overwrite)
		{
			File.Copy(GetFullPath(from), GetFullPath(to), overwrite);
		}

		public void Dispose()
		{
		}
	}
}
