using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Q.MainExecute.Services.Ex
{
	internal static class StringEx
	{
		public static Stream AsStream(this string text)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// Protects text for the current Windows user (DPAPI), as Base64.
		/// </summary>
		public static string Protect(this string text)
		{
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
		}

		/// <summary>
		/// Reverses <see cref="Protect"/>; text that was never protected (written before) comes back unchanged.
		/// </summary>
		public static string Unprotect(this string text)
		{
			try
			{
				return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
			}
			catch (FormatException)
			{
				return text;
			}
			catch (CryptographicException)
			{
				return text;
			}
		}
	}
}
