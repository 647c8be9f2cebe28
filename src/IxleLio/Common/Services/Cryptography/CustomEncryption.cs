using System;
using System.Linq;
using System.Text;
using NLog;

namespace IxleLio.Common.Services.Cryptography
{
    /// <summary>
    /// This class is for encrypting and decrypting the password.
    /// </summary>
    public class CustomEncryption
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomEncryption"/> class.
        /// </summary>
        public CustomEncryption()
        {
        }

		/// <summary>
		/// Encrypts the string
		/// </summary>
		/// <param name="toEncrypt">string</param>
		/// <returns>encripted string</returns>
		internal static string Encrypt(string toEncrypt)
		{
			// Shifts each UTF-16 code unit up by 5; e.g. "abc" becomes "fgh". The char cast wraps
			// modulo 65536, so values near 0xFFFF wrap around to low code units.
			StringBuilder encryptedVal = new StringBuilder(string.Empty);
			for (int i = 0; i < toEncrypt.Length; i++)
			{
				char c = toEncrypt[i];
				int iValue = (int)c;
				iValue = iValue + 5;
				c = (char)iValue;
				encryptedVal.Append(c.ToString());
			}
			return encryptedVal.ToString();
		}


		/// <summary>
		/// Decrypts the string
		/// </summary>
		/// <param name="toDecrypt">string</param>
		/// <returns>decrypted string</returns>
		internal static string Decrypt(string toDecrypt)
		{
			// Subtracts 5 from each code unit. Because the cast wraps in both directions,
			// Decrypt(Encrypt(s)) returns s for every string.
			StringBuilder decryptedVal = new StringBuilder(string.Empty);
			for (int i = 0; i < toDecrypt.Length; i++)
			{
				char c = toDecrypt[i];
				int iValue = (int)c;
				iValue = iValue - 5;
				c = (char)iValue;
				decryptedVal.Append(c.ToString());
			}
			return decryptedVal.ToString();
		}


		/// <summary>
        /// Base64 encryption provided for small user names and passwords for storage in configuration file format files
        /// </summary>
        /// <param name="data">String data to be Base64 encrypted</param>
        /// <returns>Returns the Base64 encoded string</returns>
        public static string GetBase64String(string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            // Only '+' is replaced, with '~'; '/' and '=' padding are left as they are. For
            // example, "hello" encodes as "aGVsbG8=".
            return Convert.ToBase64String(bytes, 0, bytes.Length).Replace("+", "~");
        }

        /// <summary>
        /// Base64 decryption provided for small user names and passwords for storage in configuration file format files
        /// </summary>
        /// <param name="data">String data to be Base64 decrypted</param>
        /// <returns></returns>
        public static string FromBase64String(string data)
        {
            // The '~' substitution must be undone before decoding. Input that is not valid Base64
            // throws FormatException.
            byte[] bytes = Convert.FromBase64String(data.Replace("~", "+"));
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
