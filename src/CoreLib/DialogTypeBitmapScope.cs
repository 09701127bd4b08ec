using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CoreLib
{
	/// <summary>
	/// Encrypts and decrypts bundles with AES under a key made from a pass phrase; the random IV
	/// leads the encrypted data.
	/// </summary>
	internal static class DialogTypeBitmapScope
	{
		/// <summary>
		/// Gives null when the data cannot be decrypted with the pass phrase.
		/// </summary>
		internal static byte[] CloneFile(byte[] data, string passPhrase)
		{
			try
			{
				using (Aes aes = CreateAes(passPhrase))
				{
					int ivLength = aes.BlockSize / 8;
					byte[] iv = new byte[ivLength];
					System.Array.Copy(data, iv, ivLength);
					aes.IV = iv;
					using (ICryptoTransform decryptor = aes.CreateDecryptor())
					{
						return decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
					}
				}
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		internal static byte[] ExtractTemplate(byte[] data, string passPhrase)
		{
			using (Aes aes = CreateAes(passPhrase))
			using (System.IO.MemoryStream output = new System.IO.MemoryStream())
			{
				output.Write(aes.IV, 0, aes.IV.Length);
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					byte[] encrypted = encryptor.TransformFinalBlock(data, 0, data.Length);
					output.Write(encrypted, 0, encrypted.Length);
				}
				return output.ToArray();
			}
		}

		internal static void AllocateSolution(string sourceFile, string targetFile, string passPhrase)
		{
			File.WriteAllBytes(targetFile, ExtractTemplate(File.ReadAllBytes(sourceFile), passPhrase));
		}

		private static Aes CreateAes(string passPhrase)
		{
			Aes aes = Aes.Create();
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(passPhrase));
			return aes;
		}
	}
}
