// Stand-in for the engine library (Purple), which is not available: finds types by their full name
// in the loaded assemblies (used by the serializer to read type names back).
using System;
using System.Reflection;

namespace Purple.Tools
{
	public static class TypeRegistry
	{
		/// <summary>Types are looked up in the loaded assemblies when asked for, so nothing is registered
		/// ahead.</summary>
		public static void Init(bool includeFramework)
		{
		}

		/// <summary>The type with the given full name ("Name[]" for arrays); null if none is known.</summary>
		public static Type GetType(string fullName)
		{
			if (fullName.EndsWith("[]"))
			{
				Type element = GetType(fullName.Substring(0, fullName.Length - 2));
				return element == null ? null : element.MakeArrayType();
			}
			Type type = Type.GetType(fullName);
			if (type != null)
				return type;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(fullName);
				if (type != null)
					return type;
			}
			return null;
		}
	}
}
