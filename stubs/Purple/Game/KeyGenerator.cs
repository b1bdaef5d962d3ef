// Stand-in for the engine library (Purple), which is not available: key generation for the game's
// encrypted data. By the owner's rule that data is not decoded here, so both calls refuse.
using System;
using System.Security.Cryptography;

namespace Purple.Security
{
	public static class KeyGenerator
	{
		public static ICryptoTransform CreateEncryptor(SymmetricAlgorithm algorithm, string passPhrase)
		{
			throw new NotSupportedException("Encrypted data is not supported");
		}

		public static ICryptoTransform CreateDecryptor(SymmetricAlgorithm algorithm, string passPhrase)
		{
			throw new NotSupportedException("Encrypted data is not supported");
		}
	}
}
