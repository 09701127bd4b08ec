using System;
using System.Security.Cryptography;

namespace CoreLib
{
	/// <summary>
	/// Signs and verifies bundle entries with RSA (SHA-256); keys are RSA key XML strings.
	/// </summary>
	internal static class PageManagerBitmapScope
	{
		internal static string UpdateOutline(byte[] data, string privateKeyXml)
		{
			using (RSA rsa = RSA.Create())
			{
				rsa.FromXmlString(privateKeyXml);
				return Convert.ToBase64String(rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
			}
		}

		internal static bool AllocateSolution(byte[] data, byte[] signature, string publicKeyXml)
		{
			using (RSA rsa = RSA.Create())
			{
				rsa.FromXmlString(publicKeyXml);
				return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			}
		}
	}
}
