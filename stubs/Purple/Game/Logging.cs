// Stand-in for the engine library (Purple), which is not available: the log's listeners.
using System;
using System.Collections.Generic;
using System.IO;

namespace Purple.Logging
{
	public interface ILogListener
	{
		void Write(string level, string text);
	}

	/// <summary>Appends each log line to a file.</summary>
	public class FileListener : ILogListener
	{
		readonly string fileName;

		public FileListener(string fileName)
		{
			this.fileName = fileName;
		}

		public void Write(string level, string text)
		{
			lock (this)
				File.AppendAllText(fileName, DateTime.Now.ToString("s") + " " + level + ": " + text + Environment.NewLine);
		}
	}

	/// <summary>The listeners a log writes to; "listeners += listener" adds one.</summary>
	public class Listeners
	{
		readonly List<ILogListener> list = new List<ILogListener>();

		public static Listeners operator +(Listeners listeners, ILogListener listener)
		{
			lock (listeners.list)
				listeners.list.Add(listener);
			return listeners;
		}

		internal void Write(string level, string text)
		{
			ILogListener[] all;
			lock (list)
				all = list.ToArray();
			foreach (ILogListener listener in all)
				listener.Write(level, text);
		}
	}

	public class Logger
	{
		public Listeners Listeners = new Listeners();

		public void Write(string level, string text)
		{
			Listeners.Write(level, text);
		}
	}
}
