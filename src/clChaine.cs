using System;
using System.Security.Cryptography;
using System.Text;

namespace jalravex
{
	/// <summary>
	/// Encrypts text with AES-GCM under a key derived from the passphrase (PBKDF2, random salt).
	/// The output is Base64 of salt, IV, tag and cipher text; a wrong passphrase throws.
	/// </summary>
	public class clChaine
	{
		const int SaltSize = 16, IvSize = 12, TagSize = 16;

		static byte[] Key(string passphrase, byte[] salt)
		{
			return Rfc2898DeriveBytes.Pbkdf2(passphrase, salt, 10000, HashAlgorithmName.SHA256, 32);
		}

		public static string passwordEncrypt(string text, string passphrase)
		{
			byte[] plain = Encoding.UTF8.GetBytes(text);
			byte[] output = new byte[SaltSize + IvSize + TagSize + plain.Length];
			RandomNumberGenerator.Fill(output.AsSpan(0, SaltSize + IvSize));
			using (var aes = new AesGcm(Key(passphrase, output[..SaltSize]), TagSize))
			{
				aes.Encrypt(output.AsSpan(SaltSize, IvSize), plain, output.AsSpan(SaltSize + IvSize + TagSize), output.AsSpan(SaltSize + IvSize, TagSize));
			}
			return Convert.ToBase64String(output);
		}

		public static string passwordDecrypt(string cipher, string passphrase)
		{
			byte[] input = Convert.FromBase64String(cipher);
			byte[] plain = new byte[input.Length - SaltSize - IvSize - TagSize];
			using (var aes = new AesGcm(Key(passphrase, input[..SaltSize]), TagSize))
			{
				aes.Decrypt(input.AsSpan(SaltSize, IvSize), input.AsSpan(SaltSize + IvSize + TagSize), input.AsSpan(SaltSize + IvSize, TagSize), plain);
			}
			return Encoding.UTF8.GetString(plain);
		}
	}
}
