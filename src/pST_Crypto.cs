/*
 * Encrypts and decrypts strings with Triple DES in CBC mode, using a key and IV derived once in
 * the constructor from a fixed string. In the default format the plain text is first wrapped with
 * a length prefix and interleaved random characters, and Decrypt strips them again; the old format
 * skips that step. Any failure in either direction gives an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PrivOffUpload
{
	/// <summary>
	/// Класс шифрования/дешифрования
	/// </summary>
	public class pST_Crypto : pSingleton<pST_Crypto>
	{
		private const string Keystring = "ENCRYPTION_KEY_PLACEHOLDER";
		private readonly TripleDESCryptoServiceProvider _des = new TripleDESCryptoServiceProvider();
		public pST_Crypto()
		{
			// The largest legal Triple DES key size, 192 bits, shifted right by 3 gives a 24-byte
			// key.
			var key = new byte[_des.LegalKeySizes[0].MaxSize >> 3];
			var iv = new byte[8];
			int cnt = 0;
			byte[] keyBytes = Encoding.UTF8.GetBytes(Keystring);
			// Fills the key with copies of the string's bytes, inverting every byte with XOR 0xff
			// before each copy, so successive copies alternate between inverted and plain; the
			// last partial chunk takes the bytes as the final pass left them.
			while (key.Length - cnt > keyBytes.Length)
			{
				for (int j = 0; j < keyBytes.Length; j++) keyBytes[j] ^= 0xff;
				Array.Copy(keyBytes, 0, key, cnt, keyBytes.Length);
				cnt += keyBytes.Length;
			}
			Array.Copy(keyBytes, 0, key, cnt, key.Length - cnt);
			for (int i = 0; i < iv.Length; i++)
			{
				// The IV is the last eight key bytes in reverse order, each inverted.
				iv[i] = key[key.Length - i - 1];
				iv[i] ^= 0xff;
			}
			_des.Key = key;
			_des.IV = iv;
			_des.Mode = CipherMode.CBC;
		}
		/// <summary>
		/// Дешифрует строку
		/// </summary>
		/// <param name="pVal">Строка в base64</param>
		/// <param name="pIsOldFormat">Старый или новый формат кодированной строки</param>
		public string Decrypt(string pVal, bool pIsOldFormat = false)
		{
			try
			{
				var inputByteArray = Convert.FromBase64String(pVal);
				var ms = new MemoryStream(inputByteArray);
				var cs = new CryptoStream(ms, _des.CreateDecryptor(), CryptoStreamMode.Read);
				var sr = new StreamReader(cs);
				// Old-format values were encrypted without MixString, so there is nothing to
				// unmix.
				if (pIsOldFormat) return sr.ReadToEnd();
				return RegularString(sr.ReadToEnd());
			}
			catch
			{
				return string.Empty;
			}
		}
		/// <summary>
		/// Шифрует строку
		/// </summary>
		/// <param name="pVal">Строка</param>
		/// <param name="pIsOldFormat">Старый или новый формат кодированной строки</param>
		public string Encrypt(string pVal, bool pIsOldFormat = false)
		{
			try
			{
				var inputByteArray = Encoding.UTF8.GetBytes(pIsOldFormat ? pVal : MixString(pVal));
				var ms = new MemoryStream();
				var cs = new CryptoStream(ms, _des.CreateEncryptor(), CryptoStreamMode.Write);
				cs.Write(inputByteArray, 0, inputByteArray.Length);
				cs.FlushFinalBlock();
				return Convert.ToBase64String(ms.ToArray());
			}
			catch
			{
				return string.Empty;
			}
		}
		private string MixString(string pVal)
		{
			var sb = new StringBuilder();
			// Layout is the length, ##, then each character followed by one GUID character, then
			// what remains of the longer of the two; e.g. abc gives 3##a?b?c? plus the remaining
			// 33 characters of the 36-character GUID text.
			sb.AppendFormat("{0}##", pVal.Length);
			var random = Guid.NewGuid().ToString();
			var smallest = Math.Min(pVal.Length, random.Length);
			int i = 0;
			for (; i < smallest; i++)
				sb.AppendFormat("{0}{1}", pVal[i], random[i]);
			if (smallest == pVal.Length)
				sb.Append(random.Substring(i));
			else sb.Append(pVal.Substring(i));
			return sb.ToString();
		}
		private string RegularString(string pVal)
		{
			try
			{
				// Reverses MixString: reads the length before ##, then takes every second
				// character; a length over 36 means the tail after the interleaved part is the
				// rest of the plain text.
				int indStart = pVal.IndexOf("##", StringComparison.Ordinal);
				var strLength = Int32.Parse(pVal.Substring(0, indStart));
				indStart += 2;
				var smallest = Math.Min(strLength, Guid.NewGuid().ToString().Length);
				var sb = new StringBuilder();
				int i = 0;
				for (; i < smallest; i++)
					sb.Append(pVal[indStart + i * 2]);
				if (strLength > smallest)
					sb.Append(pVal.Substring(indStart + i * 2));
				return sb.ToString();
			}
			catch
			{
				// Text without a readable length prefix is returned as decrypted.
				return pVal;
			}
		}
	}
}
