/*
 * Reuses the download and close-with-true flow of UpgradeWnd, changing only the title and the
 * cancel button's label.
 */
using Q.MainExecute.Services.WebAPI;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// 强制升级：与 UpgradeWnd 相同，取消即退出程序。
    /// </summary>
    public class ForceUpgradeWnd : UpgradeWnd
    {
        internal ForceUpgradeWnd(ClientVersionDataModel version) : base(version)
        {
            Title = "必须升级到新版本";
            btnCancel.Content = "退出";
        }
    }
}
