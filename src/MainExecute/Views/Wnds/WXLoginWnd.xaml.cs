/*
 * Runs a WeChat QR-code login in an embedded browser: the page is loaded on Loaded, the redirect
 * carrying the authorization code is caught in Navigating, and GetWXUserInfo trades the code for
 * tokens and a profile, which fill a new ThirdLoginWnd. IsRealClosed decides what closing means:
 * left false, closing falls back to the password login window; set true after a successful login,
 * so that fallback is skipped.
 */
using Newtonsoft.Json;
using Q.MainExecute.Services.WebAPI;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// WXLoginWnd.xaml 的交互逻辑
    /// </summary>
    public partial class WXLoginWnd : Window
    {
        string app_id;
        string redirect_uri;

        /// <summary>
        /// 是否真正关闭
        /// </summary>
        public bool IsRealClosed { get; private set; } = false;

        public WXLoginWnd()
        {
            this.app_id = "YOUR_WX_APP_ID";
            // Encoded because it travels as a query value inside the QR page address.
            this.redirect_uri = WebUtility.UrlEncode("https://auth.example/wx_login/success");
            InitializeComponent();
            this.Loaded += WXLoginWnd_Loaded;
            this.Closing += WXLoginWnd_Closing;
        }

        /// <summary>
        /// 登录界面关闭前 转入账号+密码 登录界面
        /// </summary>
        private void WXLoginWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsRealClosed)
            {
                LoginWnd wnd = new LoginWnd();
                App.Current.MainWindow = wnd;
                wnd.Show();
            }
        }

        private void WXLoginWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // The QR code page sends the browser to redirect_uri with "?code=" once the user confirms.
            MainWebBrowser.Source = new Uri(string.Format("https://open.weixin.qq.com/connect/qrconnect?appid={0}&redirect_uri={1}&response_type=code&scope=snsapi_login", app_id, redirect_uri));
        }

        /// <summary>
        /// 网页正在被导航时
        /// </summary>
        private async void MainWebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Any navigation whose address contains the redirect address is caught here, whatever
            // follows it.
            if (e.Uri.ToString().Contains("https://auth.example/wx_login"))
            {
                // Cancelled so the browser never loads the redirect page itself; only its query is
                // needed.
                e.Cancel = true;
                string code = "";
                // For a query "?code=abc&state=x" the code is "abc"; with no code item it stays
                // empty, and with several the last one wins.
                foreach (var item in e.Uri.Query.TrimStart('?').Split('&'))
                {
                    if (item.StartsWith("code="))
                    {
                        code = item.Substring(5);
                    }
                }

                // Blocks further clicks on the page while the two web requests run.
                this.MainWebBrowser.IsEnabled = false;
                var result = await this.GetWXUserInfo(code);
                ThirdLoginWnd wnd = new ThirdLoginWnd();
                wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                wnd.AccessToken = result.access_token;
                wnd.RefreshToken = result.refresh_token;
                wnd.ThirdId = result.unionid;
                wnd.ThirdName = result.nickname;
                wnd.Cate = ThirdType.WX;
                // The new window becomes MainWindow before this one closes.
                App.Current.MainWindow = wnd;
                wnd.Show();
                // Set before Close, because the Closing handler reads it and would otherwise open
                // LoginWnd as well.
                this.IsRealClosed = true;
                this.Close();
            }
        }

        /// <summary>
        /// 获取微信用户详细信息
        /// </summary>
        protected async Task<WXUser> GetWXUserInfo(string code)
        {
            HttpClient hc = new HttpClient();
            // Exchanges the code, with the app id and secret, for access_token, refresh_token,
            // openid and unionid; the second request needs the token and openid from this reply.
            var rsp = await hc.GetStringAsync(string.Format("https://api.weixin.qq.com/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type=authorization_code", app_id, "YOUR_WX_APP_SECRET", code));
            var user = JsonConvert.DeserializeObject<WXUser>(rsp);
            // The profile reply adds the nickname to the fields of the token reply.
            JsonConvert.PopulateObject(await hc.GetStringAsync(string.Format("https://api.weixin.qq.com/sns/userinfo?access_token={0}&openid={1}", user.access_token, user.openid)), user);
            return user;
        }
    }

    /// <summary>
    /// The token reply and the profile reply, read into one object.
    /// </summary>
    public class WXUser
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string openid { get; set; }
        public string unionid { get; set; }
        public string nickname { get; set; }
    }
}
