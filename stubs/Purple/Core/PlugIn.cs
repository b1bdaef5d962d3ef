// Stand-in for the engine library (Purple), which is not available: the plug-in signing check.
using System.Reflection;

namespace Purple.PlugIn
{
	public static class PlugIn
	{
		/// <summary>True when the assembly carries the given public key token, i.e. it is signed with
		/// the matching key.</summary>
		public static bool IsSigned(Assembly assembly, byte[] publicKeyToken)
		{
			byte[] token = assembly.GetName().GetPublicKeyToken();
			if (token == null || publicKeyToken == null || token.Length == 0 || token.Length != publicKeyToken.Length)
				return false;
			for (int i = 0; i < token.Length; i++)
				if (token[i] != publicKeyToken[i])
					return false;
			return true;
		}
	}
}
