using System;

namespace Q.MainExecute.Services.Ex
{
	internal static class DateTimeEx
	{
		static readonly DateTime UnixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Seconds since 1970-01-01 UTC; ToDateTime turns them back into local time.
		/// </summary>
		public static long ToTimeStamp(this DateTime time)
		{
			return (long)(time.ToUniversalTime() - UnixStart).TotalSeconds;
		}

		public static DateTime ToDateTime(this long timeStamp)
		{
			return UnixStart.AddSeconds(timeStamp).ToLocalTime();
		}

		public static string ToQString(this DateTime time)
		{
			return time.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}
