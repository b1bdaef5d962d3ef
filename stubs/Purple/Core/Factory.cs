// Stand-in for the engine library (Purple), which is not available: the plug-in factory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Purple.PlugIn
{
	/// <summary>Creates plug-in objects registered by name (dll file and type name).</summary>
	public class Factory
	{
		class Entry
		{
			public string File;
			public string Type;
		}

		public static readonly Factory Instance = new Factory();
		readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

		Factory()
		{
		}

		/// <summary>Registers a plug-in type under a name; a path that is not rooted is taken relative to the program's folder.</summary>
		public void Register(string name, string file, string type)
		{
			entries[name] = new Entry { File = file, Type = type };
		}

		/// <summary>Reads a plain XML list of plug-ins: &lt;PlugIns&gt;&lt;PlugIn name="" file="" type=""/&gt;&lt;/PlugIns&gt;.</summary>
		public void Load(string xmlFile)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.IsPathRooted(xmlFile) ? xmlFile : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, xmlFile));
			foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("PlugIn"))
				Register(e.GetAttribute("name"), e.GetAttribute("file"), e.GetAttribute("type"));
		}

		/// <summary>Creates the plug-in registered under name with a public constructor fitting args,
		/// else returns its static Instance (plug-in singletons).</summary>
		public object Create(string name, params object[] args)
		{
			Entry entry;
			if (!entries.TryGetValue(name, out entry))
				throw new ArgumentException("No plug-in registered as: " + name);
			string file = Path.IsPathRooted(entry.File) ? entry.File : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, entry.File);
			Type type = Assembly.LoadFrom(file).GetType(entry.Type, true);
			Type[] types = Array.ConvertAll(args, a => a == null ? typeof(object) : a.GetType());
			if (type.GetConstructor(types) != null)
				return Activator.CreateInstance(type, args);
			PropertyInfo instance = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			if (instance == null)
				throw new MissingMethodException(entry.Type + " has neither a fitting constructor nor a static Instance");
			return instance.GetValue(null, null);
		}
	}
}
