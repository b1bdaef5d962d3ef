// Stand-in for the engine library (Purple), which is not available: finds types by their full name
// in the loaded assemblies (used by the serializer to read type names back).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Purple.Tools
{
	public static class TypeRegistry
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static bool includeFramework;

		/// <summary>Registers the types of all loaded assemblies (of the .NET framework's own assemblies
		/// too if includeFramework is set) and of assemblies loaded later.</summary>
		public static void Init(bool includeFramework)
		{
			lock (types)
			{
				TypeRegistry.includeFramework = includeFramework;
				AppDomain.CurrentDomain.AssemblyLoad -= OnAssemblyLoad;
				AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					Register(assembly);
			}
		}

		static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			lock (types)
				Register(args.LoadedAssembly);
		}

		static void Register(Assembly assembly)
		{
			if (!includeFramework && assembly.GlobalAssemblyCache)
				return;
			Type[] list;
			try
			{
				list = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				list = ex.Types;
			}
			foreach (Type type in list)
				if (type != null && type.FullName != null)
					types[type.FullName] = type;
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
			lock (types)
			{
				if (types.TryGetValue(fullName, out type))
					return type;
			}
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
