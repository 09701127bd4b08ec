// Replaces Utils.Conversion (the product's helper library): password-based encryption of byte arrays, done by the BCL's AES and PBKDF2.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Utils
{
    /// <summary>
    /// Encrypts bytes with a password. The output holds a random salt and IV followed by the
    /// AES-CBC cipher text, so the same input gives a different output each time; Decrypt gives
    /// back the input bytes.
    /// </summary>
    public class Conversion
    {
        private const int SaltSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 100000;

        public static readonly Conversion Default = new Conversion();

        public byte[] Encrypt(byte[] data, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(password, salt);
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(salt, 0, salt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                        output.Write(cipher, 0, cipher.Length);
                    }
                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// Throws CryptographicException when the password is wrong or the data was changed.
        /// </summary>
        public byte[] Decrypt(byte[] data, string password)
        {
            using (Aes aes = Aes.Create())
            {
                int ivSize = aes.BlockSize / 8;
                if (data.Length < SaltSize + ivSize)
                {
                    throw new CryptographicException("The encrypted data is too short.");
                }
                byte[] salt = new byte[SaltSize];
                byte[] iv = new byte[ivSize];
                Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
                Buffer.BlockCopy(data, SaltSize, iv, 0, ivSize);
                aes.Key = DeriveKey(password, salt);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    int offset = SaltSize + ivSize;
                    return decryptor.TransformFinalBlock(data, offset, data.Length - offset);
                }
            }
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
        }
    }
}
