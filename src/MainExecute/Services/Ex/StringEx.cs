using System.IO;
using System.Text;

namespace Q.MainExecute.Services.Ex
{
	internal static class StringEx
	{
		public static Stream AsStream(this string text)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(text));
		}
	}
}
