using System.Windows;

namespace Q.MainExecute.Services.Ex
{
	internal static class ViewUtil
	{
		/// <summary>
		/// 确认框：确定为true
		/// </summary>
		public static bool? ShowMsg(Window owner, string title, string message)
		{
			return MessageBox.Show(owner, message, title, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
		}
	}
}
