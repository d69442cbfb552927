using System.Text.RegularExpressions;

namespace Q.MainExecute.Services
{
	internal static class Validator
	{
		public static bool IsEmail(string text)
		{
			return text != null && Regex.IsMatch(text, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
		}

		/// <summary>
		/// A mainland mobile number: 11 digits starting with 1.
		/// </summary>
		public static bool IsMobilePhoneNumber(string text)
		{
			return text != null && Regex.IsMatch(text, @"^1\d{10}$");
		}

		/// <summary>
		/// A mobile number, or a fixed line with an optional area code.
		/// </summary>
		public static bool IsPhoneNumber(string text)
		{
			return IsMobilePhoneNumber(text) || (text != null && Regex.IsMatch(text, @"^(0\d{2,3}-?)?\d{7,8}$"));
		}
	}
}
