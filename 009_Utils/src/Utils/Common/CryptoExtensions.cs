/*
 * Provides password-based encryption with Rijndael, RSA signing over SHA-1 and an MD5 hex digest.
 * Encrypt derives the key from password and salt with Rfc2898DeriveBytes, draws a random IV and
 * emits a 4-byte IV length, the IV and then the ciphertext. Decrypt reads that header back with
 * GetIV, so both sides need the same password and salt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utils.Common
{
	public static class CryptoExtensions
	{
		/// <summary>
		/// Encrypt data
		/// </summary>
		/// <param name="data">Data</param>
		/// <param name="password">Password</param>
		/// <param name="salt">Salt</param>
		public static byte[] Encrypt(this byte[] data, string password, byte[] salt)
		{
			if (data == null) throw new ArgumentNullException("data");
			if (password == null) throw new ArgumentNullException("password");
			if (salt == null) throw new ArgumentNullException("salt");

			// This constructor uses 1000 iterations and rejects a salt shorter than 8 bytes.
			var pdb = new Rfc2898DeriveBytes(password, salt);

			var symmetricKey = Rijndael.Create();

			// KeySize is in bits, so the default 256 yields 32 derived bytes.
			symmetricKey.Key = pdb.GetBytes(symmetricKey.KeySize / 8);
			symmetricKey.GenerateIV();

			using (var encryptor = symmetricKey.CreateEncryptor(symmetricKey.Key, symmetricKey.IV))
			using (var stream    = new MemoryStream())
			{
				// With the default 128-bit block the IV is 16 bytes, giving a 20-byte header.
				stream.Write(BitConverter.GetBytes(symmetricKey.IV.Length), 0, 4);
				stream.Write(symmetricKey.IV, 0, symmetricKey.IV.Length);

				using (var crypt = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
				{
					crypt.Write(data, 0, data.Length);
					// Writes the padded last block, so the buffer holds the full ciphertext before
					// ToArray.
					crypt.FlushFinalBlock();

					return stream.ToArray();
				}
			}
		}

		/// <summary>
		/// Decrypt data
		/// </summary>
		/// <param name="data">Data</param>
		/// <param name="password">Password</param>
		/// <param name="salt">Salt</param>
		public static byte[] Decrypt(this byte[] data, string password, byte[] salt)
		{
			if (data == null) throw new ArgumentNullException("data");
			if (password == null) throw new ArgumentNullException("password");

			var pdb = new Rfc2898DeriveBytes(password, salt);

			var symmetricKey = Rijndael.Create();
			symmetricKey.Key = pdb.GetBytes(symmetricKey.KeySize / 8);

			using (var stream = new MemoryStream(data))
			{
				// Reading the header first leaves the stream at the ciphertext for the
				// CryptoStream.
				symmetricKey.IV = GetIV(stream);

				using (var encryptor = symmetricKey.CreateDecryptor(symmetricKey.Key, symmetricKey.IV))
				using (var crypt     = new CryptoStream(stream, encryptor, CryptoStreamMode.Read))
				using (var result    = new MemoryStream())
				{
					crypt.CopyTo(result);

					return result.ToArray();
				}
			}
		}

		public static byte[] GetSign(this byte[] data, byte[] privateKey)
		{
			if (data == null) throw new ArgumentNullException("data");
			if (privateKey == null) throw new ArgumentNullException("privateKey");

			using (var rsa = new RSACryptoServiceProvider())
			{
				// privateKey must be a CSP blob holding the private key, as ExportCspBlob(true)
				// gives.
				rsa.ImportCspBlob(privateKey);

				return rsa.SignData(data, new SHA1CryptoServiceProvider());
			}
		}

		public static bool CheckSign(this byte[] data, byte[] sign, byte[] publicKey)
		{
			if (data == null) throw new ArgumentNullException("data");
			if (sign == null) throw new ArgumentNullException("sign");
			if (publicKey == null) throw new ArgumentNullException("publicKey");

			using (var rsa = new RSACryptoServiceProvider())
			{
				rsa.ImportCspBlob(publicKey);

				// A mismatch returns false rather than throwing.
				return rsa.VerifyData(data, new SHA1CryptoServiceProvider(), sign);
			}
		}

		public static string GetMd5Hash(this string value)
		{
			if (value == null) throw new ArgumentNullException("value");

			using (var md5 = MD5.Create())
			{
				var bytes = value.ToBytes(Encoding.UTF8);

				return md5.ComputeHash(bytes).ToHexString();
			}
		}

		/// <summary>
		/// Reads a 4-byte length, then that many IV bytes. A short read at either step throws, e.g.
		/// on input under 4 bytes.
		/// </summary>
		static byte[] GetIV(Stream stream)
		{
			var buffer = new byte[4];

			if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
				throw new SystemException("IV");

			var result = new byte[BitConverter.ToInt32(buffer, 0)];

			if (stream.Read(result, 0, result.Length) != result.Length)
				throw new SystemException("IV");

			return result;
		}
	}
}
