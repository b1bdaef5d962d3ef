// Stand-in for the engine library (Purple), which is not available: the string table of the
// game's texts, one XML file per language:
// <Texts language="English"><Text name="Key">text</Text>...</Texts>
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Purple.Tools
{
	public class Texts
	{
		public static readonly Texts Instance = new Texts();
		readonly Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();

		Texts()
		{
			Language = "English";
		}

		/// <summary>The language whose texts the indexer returns.</summary>
		public string Language { get; set; }

		/// <summary>Adds the texts of a file of the engine's file system to the table of the file's
		/// language (the current language if the file names none).</summary>
		public void AddFile(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			using (Stream stream = Engine.Instance.FileSystem.Open(fileName))
				doc.Load(stream);
			string language = doc.DocumentElement.GetAttribute("language");
			if (language == "")
				language = Language;
			Dictionary<string, string> table = Table(language);
			foreach (XmlElement text in doc.DocumentElement.GetElementsByTagName("Text"))
				table[text.GetAttribute("name")] = text.InnerText;
		}

		public bool Contains(string name)
		{
			return Table(Language).ContainsKey(name);
		}

		public string this[string name]
		{
			get
			{
				string text;
				if (!Table(Language).TryGetValue(name, out text))
					throw new KeyNotFoundException("No " + Language + " text: " + name);
				return text;
			}
		}

		Dictionary<string, string> Table(string language)
		{
			Dictionary<string, string> table;
			if (!languages.TryGetValue(language, out table))
				languages[language] = table = new Dictionary<string, string>();
			return table;
		}
	}
}
