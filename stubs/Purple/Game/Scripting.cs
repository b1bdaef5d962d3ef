// Stand-in for the engine library (Purple), which is not available: resource scripts. The script
// language is not interpreted: a script is read and yields no variables.
using System.Collections;
using System.IO;

namespace Purple.Scripting
{
	/// <summary>The named objects a resource script defines.</summary>
	public class Variables : Hashtable
	{
	}
}

namespace Purple.Scripting.Resource
{
	public class ResourceParser
	{
		/// <summary>Reads the script from the engine's file system (the script is not interpreted).</summary>
		public void LoadFile(string fileName)
		{
			using (Stream stream = Engine.Instance.FileSystem.Open(fileName))
			using (StreamReader reader = new StreamReader(stream))
				reader.ReadToEnd();
		}

		public Variables Execute()
		{
			return new Variables();
		}
	}
}
