using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxvaNex
{
	// Encrypts the lines of the config and info files. Each line is AES encrypted with a key made
	// from the given key string and written as one line of Base64 text, the IV in front.
	public static class Security
	{
		public static string Encrypt(string text, string key)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
				byte[] data = Encoding.UTF8.GetBytes(text);
				byte[] cipher = aes.EncryptCbc(data, aes.IV);
				byte[] line = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo(line, 0);
				cipher.CopyTo(line, aes.IV.Length);
				return Convert.ToBase64String(line);
			}
		}

		public static string Decrypt(string text, string key)
		{
			byte[] line = Convert.FromBase64String(text);
			using (Aes aes = Aes.Create())
			{
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
				byte[] iv = line[..16];
				return Encoding.UTF8.GetString(aes.DecryptCbc(line[16..], iv));
			}
		}
	}
}
