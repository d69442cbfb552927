/*
 * Formats a byte count as text with two decimals and a K, M or G suffix, dividing by 1024 for each
 * step.
 */
using System.Runtime.CompilerServices;

namespace Q.MainExecute.Services.Ex
{
	internal static class LongEx
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ToComputerSizeText(this long size)
		{
			//不区分Bit字节Byte

			//首先判断是否小于1M
			if (size < 1024000)
				return (size / 1024.0).ToString("f2") +"K";

			//再判断是是否小于1G
			if (size < 1048576000)
				return (size / 1024.0 / 1024.0).ToString("f2") +"M";



			return (size / 1024.0 / 1024.0 / 1024.0).ToString("f2") +"G";
		}

	}
}
