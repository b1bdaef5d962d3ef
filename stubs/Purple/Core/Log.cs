// Stand-in for the engine library (Purple), which is not available: the engine's log.
using System;

namespace Purple
{
	/// <summary>The engine's log: writes each message with its level to the console's error stream.</summary>
	public static class Log
	{
		/// <summary>Further listeners, e.g. Log.Logger.Listeners += new FileListener("Log.txt").</summary>
		public static readonly Purple.Logging.Logger Logger = new Purple.Logging.Logger();

		public static void Error(string text)
		{
			Write("Error", text);
		}

		public static void Warning(string text)
		{
			Write("Warning", text);
		}

		public static void Spam(string text)
		{
			Write("Spam", text);
		}

		static void Write(string level, string text)
		{
			Console.Error.WriteLine(level + ": " + text);
			Logger.Write(level, text);
		}
	}
}
