/*
 * Stores SecureString secrets as Base64 text protected by Windows DPAPI in the current user's
 * scope with fixed extra entropy, and converts between SecureString and plain text. Encryption
 * goes from SecureString to plain string, then to UTF-16 bytes, then Protect, then Base64;
 * decryption reverses the chain into a read-only SecureString. Only the same Windows user, using
 * the same entropy, can decrypt.
 */
using log4net;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Mellera.OnlineBackup.Common.Helpers
{
	public static class EncryptionHelper
	{
		static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Must stay identical between encryption and decryption; values protected with different
		/// entropy fail to decrypt and come back empty.
		/// </summary>
		static readonly byte[] entropy = Encoding.Unicode.GetBytes("{ENTROPY-PLACEHOLDER}");

		public static string EncryptString(this SecureString input)
		{
			if (input == null)
				return null;

			return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(ToInsecureString(input)), entropy, DataProtectionScope.CurrentUser));
		}

		public static SecureString DecryptString(this string encryptedData)
		{
			if (encryptedData == null)
				return null;

			try
			{
				var decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), entropy, DataProtectionScope.CurrentUser);
				return ToSecureString(Encoding.Unicode.GetString(decryptedData));

			}
			catch (Exception e)
			{
				// Invalid Base64, data protected by another user and changed entropy all end here,
				// so callers see an empty secret and only the log shows the failure.
				logger.Error("Could not decrypt data, returning empty SecureString.", e);
				return new SecureString();
			}
		}

		public static SecureString ToSecureString(this IEnumerable<char> input)
		{
			if (input == null)
				return null;

			var secure = new SecureString();
			
			foreach (var c in input)
				secure.AppendChar(c);

			secure.MakeReadOnly();
			return secure;
		}

		public static string ToInsecureString(this SecureString input)
		{
			if (input == null)
				return null;

			string returnValue;
			var ptr = Marshal.SecureStringToBSTR(input);
			try
			{
				returnValue = Marshal.PtrToStringBSTR(ptr);
			}
			finally
			{
				// ZeroFreeBSTR clears and frees the unmanaged copy even if conversion throws; the
				// returned managed string itself is never cleared.
				Marshal.ZeroFreeBSTR(ptr);
			}

			return returnValue;
		}
	}
}
