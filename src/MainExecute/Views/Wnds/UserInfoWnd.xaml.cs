/*
 * Shows the signed-in user's account details, read from MemCache.CurrentUser once when the window
 * loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using Newtonsoft.Json.Linq;
using log4net;
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// UserInfoWnd.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoWnd : Window
    {
        public UserInfoWnd()
        {
            InitializeComponent();
            this.Loaded += UserInfoWnd_Loaded;
        }

        private void UserInfoWnd_Loaded(object sender, RoutedEventArgs e)
        {
            DC.AccountName = MemCache.CurrentUser.AccountName;
            DC.EMail = MemCache.CurrentUser.Email;
            DC.NickName = MemCache.CurrentUser.UserName;
            DC.Phone = MemCache.CurrentUser.Phone;
            DC.TotalSpan = MemCache.CurrentUser.TotalSpace.ToComputerSizeText();
            // Free space is total minus used before formatting, so 10 GB total with 3 GB used
            // gives 7 GB, which ToComputerSizeText then turns into text.
            DC.UnusedSpace = (MemCache.CurrentUser.TotalSpace - MemCache.CurrentUser.UsedSpace).ToComputerSizeText();
            DC.UsedSpace = MemCache.CurrentUser.UsedSpace.ToComputerSizeText();
            // Passing this.Close lets DC.Close shut this window.
            DC.Close = this.Close;
        }
    }
}
