using System;
using System.IO;
using System.Reflection;

namespace CoreLib
{
	/// <summary>
	/// Unpacks an embedded resource stream: reads a header, then optionally DES-decrypts and/or
	/// inflates the payload. Static buffers are shared, so calls must be serialized.
	/// </summary>
	internal class ToolbarQueue
	{
		
		private static readonly object syncRoot = new object();
		private static readonly int decryptCapacity = 2147483647;
		private static readonly int inflateCapacity = -2147483648;
		private static readonly System.IO.MemoryStream decryptBuffer = new System.IO.MemoryStream(0);
		private static readonly System.IO.MemoryStream inflateBuffer = new System.IO.MemoryStream(0);
		private static readonly byte reserved;
		
		private static string GetAssemblyShortName(Assembly assembly)
		{
			string name = assembly.FullName;
			int commaIndex = name.IndexOf(',');
			if (commaIndex >= 0)
			{
				name = name.Substring(0, commaIndex);
			}
			return name;
		}
		private static byte[] GetPublicKeyToken(Assembly assembly)
		{
			try
			{
				string fullName = assembly.FullName;
				int tokenIndex = fullName.IndexOf("PublicKeyToken=");
				if (tokenIndex < 0)
				{
					tokenIndex = fullName.IndexOf("publickeytoken=");
				}
				if (tokenIndex < 0)
				{
					return null;

				}
				// 15 is the length of "PublicKeyToken=", so the index now points at the token's
				// first hex digit.
				tokenIndex += 15;
				// 110 and 78 are 'n' and 'N', i.e. a "null" token, which yields no key.
				if (fullName[tokenIndex] == 110 || fullName[tokenIndex] == 78)
				{
					return null;

				}
				// A token is 16 hex digits (8 bytes); Parse yields a little-endian long on common
				// hardware, so the bytes are reversed back to text order.
				string text = fullName.Substring(tokenIndex, 16);
				long token = long.Parse(text, System.Globalization.NumberStyles.HexNumber);
				byte[] tokenBytes = BitConverter.GetBytes(token);
				Array.Reverse(tokenBytes);
				return tokenBytes;
			}
			catch {}
			return null;
		}
		internal static byte[] AllocateSolution(Stream source)
		{
			// decryptBuffer and inflateBuffer are static and reused, so concurrent calls would mix
			// their contents.
			lock (syncRoot)
			{
				byte[] result = ExtractTemplate(97L, source);
				return result;
			}
		}
		internal static byte[] RegisterPackage(long id, Stream source)
		{
			try
			{
				return AllocateSolution(source);
			}
			catch (System.Security.HostProtectionException)
			{
				// This retry runs without the lock.
				return ExtractTemplate(97L, source);
			}
		}
		internal static byte[] ExtractTemplate(long id, Stream source)
		{
			Stream stream = source;
			System.IO.MemoryStream memoryStream = null;
			// Skips three header bytes; only the fourth byte carries flags.
			for (int i = 1; i < 4; i++)
			{
				source.ReadByte();
			}
			ushort flags = (ushort)source.ReadByte();
			// Flags are stored inverted; bit 2 means encrypted, bit 8 means deflated.
			flags = (ushort)~flags;
			if ((flags & 2) != 0)
			{
				System.Security.Cryptography.DESCryptoServiceProvider dESCryptoServiceProvider = new System.Security.Cryptography.DESCryptoServiceProvider();
				byte[] iv = new byte[8];
				source.Read(iv, 0, 8);
				dESCryptoServiceProvider.IV = iv;
				byte[] key = new byte[8];
				source.Read(key, 0, 8);
				// An all-zero stored key means the key comes from the executing assembly's public
				// key token.
				bool keyIsEmpty = true;
				byte[] keyBytes = key;
				for (int j = 0; j < keyBytes.Length; j++)
				{
					byte b = keyBytes[j];
					if (b != 0)
					{
						keyIsEmpty = false;
						break;
					}
				}
				if (keyIsEmpty)
				{
					key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
				}
				dESCryptoServiceProvider.Key = key;
				// Position is reset but the buffer is not truncated, so ToArray can return stale
				// tail bytes from a longer earlier payload.
				decryptBuffer.Position = 0L;
				System.Security.Cryptography.ICryptoTransform cryptoTransform = dESCryptoServiceProvider.CreateDecryptor();
				int inputBlockSize = cryptoTransform.InputBlockSize;
				int outputBlockSize = cryptoTransform.OutputBlockSize;
				byte[] outputBlock = new byte[cryptoTransform.OutputBlockSize];
				byte[] inputBlock = new byte[cryptoTransform.InputBlockSize];
				int position;
				// Stops while at least one block remains, so the last partial or full block goes
				// to TransformFinalBlock for padding removal.
				for (position = (int)source.Position; position + inputBlockSize < source.Length; position += inputBlockSize)
				{
					source.Read(inputBlock, 0, inputBlockSize);
					int written = cryptoTransform.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
					decryptBuffer.Write(outputBlock, 0, written);
				}
				source.Read(inputBlock, 0, (int)(source.Length - position));
				byte[] finalBlock = cryptoTransform.TransformFinalBlock(inputBlock, 0, (int)(source.Length - position));
				decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
				stream = decryptBuffer;
				stream.Position = 0L;
				memoryStream = decryptBuffer;
			}
			if ((flags & 8) != 0)
			{
				inflateBuffer.Position = 0L;
				// Reads from the decrypted buffer when bit 2 was set, otherwise straight from
				// source.
				System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Decompress);
				int bufferSize = 1000;
				byte[] buffer = new byte[bufferSize];
				int read;
				do
				{
					read = deflateStream.Read(buffer, 0, bufferSize);
					if (read > 0)
					{
						inflateBuffer.Write(buffer, 0, read);
					}
				}
				while (read >= bufferSize);
				memoryStream = inflateBuffer;
			}
			if (memoryStream != null)
			{
				return memoryStream.ToArray();
			}
			// Neither flag set: returns the raw bytes after the 4-byte header.
			byte[] remaining = new byte[source.Length - source.Position];
			source.Read(remaining, 0, remaining.Length);
			return remaining;
		}
	}
}
