// Stand-in for the engine library (Purple), which is not available: file systems built on other
// file systems (a folder inside one, a collection of several) and path helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Purple.IO
{
	public static class Path
	{
		/// <summary>The folder part of a path with its trailing "/", e.g. "data/" for "data/GameData.dat";
		/// "" if the path has no folder.</summary>
		public static string GetFolder(string path)
		{
			int index = path.LastIndexOfAny(new char[] { '/', '\\' });
			return index < 0 ? "" : path.Substring(0, index + 1);
		}
	}

	/// <summary>A folder inside another file system: every name is taken relative to the folder, and
	/// names handed back are relative to it again.</summary>
	public class Folder : IFileSystem
	{
		readonly IFileSystem parent;
		readonly string folder;

		/// <summary>A folder in the engine's file system.</summary>
		public Folder(string folder) : this(Engine.Instance.FileSystem, folder)
		{
		}

		public Folder(IFileSystem parent, string folder)
		{
			this.parent = parent;
			folder = folder.Replace('\\', '/').TrimStart('/');
			if (folder.Length > 0 && !folder.EndsWith("/"))
				folder += "/";
			this.folder = folder;
		}

		string Full(string name)
		{
			return folder + name.Replace('\\', '/').TrimStart('/');
		}

		string[] Relative(string[] names)
		{
			for (int i = 0; i < names.Length; i++)
			{
				string name = names[i].Replace('\\', '/');
				if (name.StartsWith(folder))
					names[i] = name.Substring(folder.Length);
			}
			return names;
		}

		public bool ReadOnly
		{
			get { return parent.ReadOnly; }
		}

		public Stream Open(string fileName)
		{
			return parent.Open(Full(fileName));
		}

		public Stream Create(string fileName)
		{
			return parent.Create(Full(fileName));
		}

		public void CreateDirectory(string directory)
		{
			parent.CreateDirectory(Full(directory));
		}

		public bool Exists(string fileName)
		{
			return parent.Exists(Full(fileName));
		}

		public FileProperties GetProperties(string path)
		{
			return parent.GetProperties(Full(path));
		}

		public bool ExistsDirectory(string directory)
		{
			return parent.ExistsDirectory(Full(directory));
		}

		public string GetFullPath(string fileName)
		{
			return parent.GetFullPath(Full(fileName));
		}

		public string[] GetFiles(string path)
		{
			return Relative(parent.GetFiles(Full(path)));
		}

		public string[] GetFiles(string path, string pattern)
		{
			return Relative(parent.GetFiles(Full(path), pattern));
		}

		public string[] GetDirectories(string path)
		{
			return Relative(parent.GetDirectories(Full(path)));
		}

		public string[] GetDirectories(string path, string pattern)
		{
			return Relative(parent.GetDirectories(Full(path), pattern));
		}

		public void RemoveDirectory(string path, bool force)
		{
			parent.RemoveDirectory(Full(path), force);
		}

		public void Remove(string fileName)
		{
			parent.Remove(Full(fileName));
		}

		public void Copy(string from, string to, bool overwrite)
		{
			parent.Copy(Full(from), Full(to), overwrite);
		}

		/// <summary>The folder does not own its parent, so nothing is released.</summary>
		public void Dispose()
		{
		}
	}

	/// <summary>Several file systems seen as one: the first file system that has a file wins; listings
	/// are joined; writes go to the first file system that is not read-only.</summary>
	public class FileSystemCollection : IFileSystem
	{
		readonly List<IFileSystem> fileSystems = new List<IFileSystem>();

		public void Add(IFileSystem fileSystem)
		{
			fileSystems.Add(fileSystem);
		}

		IFileSystem Having(string fileName)
		{
			foreach (IFileSystem fs in fileSystems)
				if (fs.Exists(fileName))
					return fs;
			throw new FileNotFoundException("File not found: " + fileName, fileName);
		}

		IFileSystem Writable
		{
			get
			{
				foreach (IFileSystem fs in fileSystems)
					if (!fs.ReadOnly)
						return fs;
				throw new IOException("No writable file system");
			}
		}

		static string[] Join(Func<IFileSystem, bool> has, Func<IFileSystem, string[]> list, List<IFileSystem> fileSystems)
		{
			List<string> result = new List<string>();
			foreach (IFileSystem fs in fileSystems)
				if (has(fs))
					foreach (string name in list(fs))
						if (!result.Contains(name))
							result.Add(name);
			result.Sort(StringComparer.Ordinal);
			return result.ToArray();
		}

		public bool ReadOnly
		{
			get { return fileSystems.TrueForAll(fs => fs.ReadOnly); }
		}

		public Stream Open(string fileName)
		{
			return Having(fileName).Open(fileName);
		}

		public Stream Create(string fileName)
		{
			return Writable.Create(fileName);
		}

		public void CreateDirectory(string directory)
		{
			Writable.CreateDirectory(directory);
		}

		public bool Exists(string fileName)
		{
			return fileSystems.Exists(fs => fs.Exists(fileName));
		}

		public FileProperties GetProperties(string path)
		{
			return Having(path).GetProperties(path);
		}

		public bool ExistsDirectory(string directory)
		{
			return fileSystems.Exists(fs => fs.ExistsDirectory(directory));
		}

		public string GetFullPath(string fileName)
		{
			return Having(fileName).GetFullPath(fileName);
		}

		public string[] GetFiles(string path)
		{
			return Join(fs => fs.ExistsDirectory(path), fs => fs.GetFiles(path), fileSystems);
		}

		public string[] GetFiles(string path, string pattern)
		{
			return Join(fs => fs.ExistsDirectory(path), fs => fs.GetFiles(path, pattern), fileSystems);
		}

		public string[] GetDirectories(string path)
		{
			return Join(fs => fs.ExistsDirectory(path), fs => fs.GetDirectories(path), fileSystems);
		}

		public string[] GetDirectories(string path, string pattern)
		{
			return Join(fs => fs.ExistsDirectory(path), fs => fs.GetDirectories(path, pattern), fileSystems);
		}

		public void RemoveDirectory(string path, bool force)
		{
			Writable.RemoveDirectory(path, force);
		}

		public void Remove(string fileName)
		{
			Writable.Remove(fileName);
		}

		/// <summary>Reads the file wherever it is found and writes the copy to the writable file system.</summary>
		public void Copy(string from, string to, bool overwrite)
		{
			IFileSystem target = Writable;
			if (!overwrite && target.Exists(to))
				throw new IOException("File exists: " + to);
			using (Stream source = Open(from))
			using (Stream destination = target.Create(to))
				source.CopyTo(destination);
		}

		public void Dispose()
		{
			foreach (IFileSystem fs in fileSystems)
				fs.Dispose();
		}
	}

	/// <summary>Files embedded as manifest resources in assemblies, named like "PunchNCrunch/foolscap.png"
	/// for the resource "PunchNCrunch.foolscap.png".</summary>
	public class ResourceFileSystem
	{
		public static readonly ResourceFileSystem Instance = new ResourceFileSystem();
		readonly List<Assembly> assemblies = new List<Assembly>();

		ResourceFileSystem()
		{
		}

		public void Add(Assembly assembly)
		{
			if (!assemblies.Contains(assembly))
				assemblies.Add(assembly);
		}

		public Stream Open(string fileName)
		{
			string resource = fileName.Replace('/', '.').Replace('\\', '.');
			foreach (Assembly assembly in assemblies)
			{
				Stream stream = assembly.GetManifestResourceStream(resource);
				if (stream != null)
					return stream;
			}
			throw new FileNotFoundException("Resource not found: " + fileName, fileName);
		}
	}
}
