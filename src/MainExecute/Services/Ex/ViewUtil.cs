/*
 * Asks a yes/no question and returns true only when ShowAsk returns 1; any other answer gives
 * false, never null.
 */
using System.Windows;
using Q.MainExecute.Views.Wnds;

namespace Q.MainExecute.Services.Ex
{
	internal static class ViewUtil
	{
		/// <summary>
		/// 确认框（CloseMessageBox.ShowAsk）：确定为true
		/// </summary>
		public static bool? ShowMsg(Window owner, string title, string message)
		{
			return CloseMessageBox.ShowAsk(message) == 1;
		}
	}
}
