using System;
using System.Security.Cryptography;
using System.Text;

namespace EncryptionUtility
{
	/// <summary>
	/// Encrypts stored passwords (of system users and directory service accounts) with AES under a key made
	/// from the two values the callers pass (e.g. domain and user name); text in, base64 out.
	/// </summary>
	public class Encryptor
	{
		private readonly byte[] m_key;
		private readonly byte[] m_iv;

		public Encryptor(string keyPart1, string keyPart2)
		{
			// Both parts are lower-cased and a null part counts as empty, so "Domain"/"domain"
			// give the same key. The salt depends only on keyPart2.
			byte[] salt = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("WFM|" + (keyPart2 ?? string.Empty).ToLowerInvariant()));
			using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes((keyPart1 ?? string.Empty).ToLowerInvariant() + "|" + (keyPart2 ?? string.Empty).ToLowerInvariant(), salt, 1000))
			{
				// The key is the first 32 bytes of the derived stream and the IV the next 16.
				// Swapping or resizing these reads changes both, and values stored earlier no
				// longer decrypt.
				m_key = derive.GetBytes(32);
				m_iv = derive.GetBytes(16);
			}
		}

		public string Encrypt(string plainText)
		{
			// Null or empty text is returned unchanged rather than encrypted, so an empty stored
			// password stays empty.
			if (string.IsNullOrEmpty(plainText))
				return plainText;
			using (Aes aes = Aes.Create())
			using (ICryptoTransform enc = aes.CreateEncryptor(m_key, m_iv))
			{
				byte[] data = Encoding.UTF8.GetBytes(plainText);
				return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
			}
		}

		public string Decrypt(string cipherText)
		{
			// Null or empty input comes back as is, matching Encrypt.
			if (string.IsNullOrEmpty(cipherText))
				return cipherText;
			using (Aes aes = Aes.Create())
			using (ICryptoTransform dec = aes.CreateDecryptor(m_key, m_iv))
			{
				byte[] data = Convert.FromBase64String(cipherText);
				return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
			}
		}
	}
}
