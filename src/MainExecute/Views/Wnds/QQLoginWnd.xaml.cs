/*
 * Signs a user in through QQ in an embedded browser and hands the result to a third-party login
 * window. On load, the browser's script error dialogs are silenced and the QQ authorize page is
 * opened with response_type=token. The Navigating handler takes the token from the redirect,
 * cancels that navigation and calls GetQQUserInfo. GetQQUserInfo looks up the openid and unionid,
 * then fetches the profile through QQGetUserInfoItem. Closing the window without a completed
 * sign-in brings back LoginWnd, and IsRealClosed tells the two cases apart.
 */
using Newtonsoft.Json;
using Q.MainExecute.Services.WebAPI;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// QQLoginWnd.xaml 的交互逻辑
    /// </summary>
    public partial class QQLoginWnd : Window
    {
        /// <summary>
        /// Sent unencoded, both as client_id and as oauth_consumer_key in the profile request.
        /// </summary>
        string app_id ;
        string redirect_uri ;

        /// <summary>
        /// 是否真正关闭
        /// </summary>
        public bool IsRealClosed { get; private set; } = false;

        public QQLoginWnd()
        {
            this.app_id = "YOUR_QQ_APP_ID";
            // Encoded here because it is placed inside the authorize URL's query string.
            this.redirect_uri = WebUtility.UrlEncode("https://auth.example/oauth2.0/login/success");
            InitializeComponent();
            this.Loaded += QQLoginWnd_Loaded;
            this.Closing += QQLoginWnd_Closing;

        }


        /// <summary>
        /// 登录界面关闭前 转入账号+密码 登录界面
        /// </summary>
        private void QQLoginWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // IsRealClosed is set only after the handoff to ThirdLoginWnd, so closing the window
            // before signing in returns the user to the account and password login, which becomes
            // the main window.
            if (!IsRealClosed)
            {
                LoginWnd wnd = new LoginWnd();
                App.Current.MainWindow = wnd;
                wnd.Show();
            }
        }

        /// <summary>
        /// Reaches the private ActiveX browser behind the WPF control by reflection and sets its
        /// Silent property. If the field is missing or still null, it returns with no change.
        /// </summary>
        public void SuppressScriptErrors(WebBrowser wb, bool Hide)
        {
            FieldInfo fiComWebBrowser = typeof(System.Windows.Controls.WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
            {
                return;
            }
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null)
            {
                return;
            }
            objComWebBrowser.GetType().InvokeMember("Silent",
                 BindingFlags.SetProperty,
                 null,
                 objComWebBrowser,
                 new object[] { Hide });
        }

        private void QQLoginWnd_Loaded(object sender, RoutedEventArgs e)
        {
            SuppressScriptErrors(this.MainWebBrowser, true);
            // With response_type=token the token comes back in the redirect's URL fragment, which
            // MainWebBrowser_Navigating reads.
            MainWebBrowser.Source = new Uri(string.Format("https://graph.qq.com/oauth2.0/authorize?client_id={0}&response_type=token&display=mobile&scope=all&redirect_uri={1}", app_id, redirect_uri));
        }

        /// <summary>
        /// 网页被导航时
        /// </summary>
        private void MainWebBrowser_Navigated(object sender, NavigationEventArgs e)
        {

        }

        /// <summary>
        /// 网页正在被导航时
        /// </summary>
        private async void MainWebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {

            string fragment = e.Uri.Fragment;
            string tokenKey = "access_token";

            if (fragment.Contains(tokenKey))
            {
                string access_token = "";
                var spl = fragment.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in spl)
                {
                    if (item.Contains(tokenKey))
                    {
                        // The fragment keeps its leading '#', so a pair such as
                        // "#access_token=ABC" loses 2 + 12 = 14 characters and leaves "ABC". If
                        // several pairs contain the key, the last one wins.
                        access_token = item.Substring(2 + tokenKey.Length);
                    }
                }

                // Cancels the navigation to the redirect address, which the browser never needs to
                // load; set before the await, while the event can still take it.
                e.Cancel = true;
                // Blocks input to the page while both lookups run; it is re-enabled only on
                // failure.
                this.MainWebBrowser.IsEnabled = false;
                // A failed lookup (null for a nonzero profile code, or an exception) gives the
                // browser back so the user can sign in again.
                QQUser result = null;
                try
                {
                    result = await this.GetQQUserInfo(access_token);
                }
                catch (Exception)
                {
                }
                if (result == null)
                {
                    this.MainWebBrowser.IsEnabled = true;
                    OMessageBox.Show("获取QQ用户信息失败");
                    return;
                }
                ThirdLoginWnd wnd = new ThirdLoginWnd();
                wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                wnd.AccessToken = access_token;
                wnd.ThirdId = result.UnionId;
                wnd.ThirdName = result.nickname;
                wnd.Cate = ThirdType.QQ;
                App.Current.MainWindow = wnd;
                wnd.Show();
                // Set before Close so the Closing handler does not also open LoginWnd.
                this.IsRealClosed = true;
                this.Close();
            }
        }


        /// <summary>
        /// 获取qq用户详细信息
        /// </summary>
        protected async Task<QQUser> GetQQUserInfo(string Access_token)
        {

            QQCallBack _qqCallBack = null;
            string rsp;
            using (HttpClient hc = new HttpClient())
            using (var response = await hc.GetAsync("https://api.lookup.example?access_key="+Access_token))
            {
                rsp = await response.Content.ReadAsStringAsync();
            }

            // Drops the first 10 and last 4 characters before parsing, so a 50-character response
            // yields the 36 characters from index 10. A response shorter than 14 characters makes
            // Substring throw, and the caller catches that as a failed lookup.
            _qqCallBack = JsonConvert.DeserializeObject<QQCallBack>(rsp.Substring(10, rsp.Length - 14));

            // The three values go into the request's Paramters through its properties, with app_id
            // as the consumer key.
            var qqUser = await new QQGetUserInfoItem()
            {
                access_token = Access_token,
                openid = _qqCallBack.openid,
                oauth_consumer_key = app_id
            }.StartAsync();
            // The ids come from the first lookup and not from the profile, so they are copied onto
            // it only when Code is zero.
            if (qqUser.Code == 0)
            {
                qqUser.OpenId = _qqCallBack.openid;
                qqUser.UnionId = _qqCallBack.unionid;

                return qqUser;
            }

            return null;
        }

    }

    /// <summary>
    /// GET request for the QQ profile. Each property reads and writes a named entry in the
    /// inherited Paramters, and StartAsync returns a QQUser.
    /// </summary>
    internal class QQGetUserInfoItem : HttpWebAPI_Base<QQUser>
    {
        public string access_token
        {
            get { return (this.Paramters)["access_token"]; }
            set { this.Paramters["access_token"] = value; }
        }

        public string openid
        {
            get { return (this.Paramters)["openid"]; }
            set { this.Paramters["openid"] = value; }
        }

        public string oauth_consumer_key
        {
            get { return (this.Paramters)["oauth_consumer_key"]; }
            set { this.Paramters["oauth_consumer_key"] = value; }
        }

        public QQGetUserInfoItem()
        {
            this.Url = "https://openapi.qq.com/user/get_user_info";
            this.Method = MainExecute.Services.WebAPI.HttpMethod.GET;

            this.IsAuthor = false;
        }
    }
}
