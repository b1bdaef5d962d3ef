// Stand-in for the engine's data-archive plug-in (Purple.IO.SharpZipLib), which is not available:
// a read-only file system over a zip archive, handing on to the SharpZipLib package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;

namespace Purple.IO.SharpZipLib
{
	/// <summary>The files of a zip archive. Names use "/" and are relative to the archive's root, and
	/// listings hand back names as "path/name".</summary>
	public class FileSystem : IFileSystem
	{
		readonly string archive;
		readonly ZipFile zip;

		public FileSystem(string archive)
		{
			this.archive = archive;
			zip = new ZipFile(File.OpenRead(archive));
		}

		static string Normalize(string name)
		{
			name = name.Replace('\\', '/');
			while (name.StartsWith("./"))
				name = name.Substring(2);
			return name.Trim('/');
		}

		ZipEntry Entry(string fileName)
		{
			ZipEntry entry = zip.GetEntry(Normalize(fileName));
			return entry != null && entry.IsFile ? entry : null;
		}

		public bool ReadOnly
		{
			get { return true; }
		}

		/// <summary>The file's bytes, read into memory.</summary>
		public Stream Open(string fileName)
		{
			ZipEntry entry = Entry(fileName);
			if (entry == null)
				throw new FileNotFoundException("File not found in " + archive + ": " + fileName, fileName);
			MemoryStream stream = new MemoryStream();
			lock (zip)
			{
				using (Stream input = zip.GetInputStream(entry))
					input.CopyTo(stream);
			}
			stream.Position = 0;
			return stream;
		}

		public bool Exists(string fileName)
		{
			return Entry(fileName) != null;
		}

		public FileProperties GetProperties(string path)
		{
			ZipEntry entry = Entry(path);
			if (entry == null)
				throw new FileNotFoundException("File not found in " + archive + ": " + path, path);
			return new FileProperties(entry.Size);
		}

		public bool ExistsDirectory(string directory)
		{
			string prefix = Normalize(directory);
			if (prefix.Length == 0)
				return true;
			prefix += "/";
			foreach (ZipEntry entry in zip)
				if (entry.Name.StartsWith(prefix))
					return true;
			return false;
		}

		public string GetFullPath(string fileName)
		{
			return System.IO.Path.GetFullPath(archive) + "/" + Normalize(fileName);
		}

		/// <summary>The files (or folders) directly inside path whose names fit the pattern.</summary>
		string[] List(string path, string pattern, bool folders)
		{
			string folder = Normalize(path);
			string prefix = folder.Length == 0 ? "" : folder + "/";
			Regex fits = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
			List<string> result = new List<string>();
			foreach (ZipEntry entry in zip)
			{
				string name = entry.Name;
				if (!name.StartsWith(prefix) || name.Length == prefix.Length)
					continue;
				string rest = name.Substring(prefix.Length);
				int slash = rest.IndexOf('/');
				string child;
				if (folders)
				{
					if (slash < 0)
						continue;
					child = rest.Substring(0, slash);
				}
				else
				{
					if (slash >= 0 || !entry.IsFile)
						continue;
					child = rest;
				}
				string item = (path.Length == 0 ? "" : path.TrimEnd('/', '\\') + "/") + child;
				if (fits.IsMatch(child) && !result.Contains(item))
					result.Add(item);
			}
			return result.ToArray();
		}

		public string[] GetFiles(string path)
		{
			return List(path, "*", false);
		}

		public string[] GetFiles(string path, string pattern)
		{
			return List(path, pattern, false);
		}

		public string[] GetDirectories(string path)
		{
			return List(path, "*", true);
		}

		public string[] GetDirectories(string path, string pattern)
		{
			return List(path, pattern, true);
		}

		public Stream Create(string fileName)
		{
			throw new NotSupportedException("The archive " + archive + " is read-only");
		}

		public void CreateDirectory(string directory)
		{
			throw new NotSupportedException("The archive " + archive + " is read-only");
		}

		public void RemoveDirectory(string path, bool force)
		{
			throw new NotSupportedException("The archive " + archive + " is read-only");
		}

		public void Remove(string fileName)
		{
			throw new NotSupportedException("The archive " + archive + " is read-only");
		}

		public void Copy(string from, string to, bool overwrite)
		{
			throw new NotSupportedException("The archive " + archive + " is read-only");
		}

		public void Dispose()
		{
			zip.Close();
		}
	}
}
