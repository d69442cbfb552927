/*
 * Runs a Weibo OAuth login inside an embedded browser. On load the browser opens the authorize
 * page. When it is about to navigate to the redirect address, that navigation is cancelled and the
 * authorization code is read from the URL. A worker task exchanges the code for an access token
 * and fetches the user's profile, and the result opens a ThirdLoginWnd that becomes the main
 * window. Closing this window any other way brings back LoginWnd, and IsRealClosed tells the two
 * cases apart.
 */
using Newtonsoft.Json;
using Q.MainExecute.Services.WebAPI;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// WBLoginWnd.xaml 的交互逻辑
    /// </summary>
    public partial class WBLoginWnd : Window
    {
        /// <summary>
        /// Set only just before a successful hand-off to ThirdLoginWnd. While it is false, closing
        /// this window returns to LoginWnd.
        /// </summary>
        private bool IsRealClosed = false;
        private string redirect_uri;
        public WBLoginWnd()
        {
            // Encoded once and used both in the authorize URL and in the token request, so the two
            // carry the same redirect address.
            redirect_uri = WebUtility.UrlEncode("http://sso.example/weibo_login/upweibo.php");
            InitializeComponent();
            Loaded += WBLoginWnd_Loaded;
            Closing += WBLoginWnd_Closing;
        }

        private void WBLoginWnd_Closing(object sender, CancelEventArgs e)
        {
            // Cancel is never set, so the window always closes; this only decides whether LoginWnd
            // reappears.
            if (!IsRealClosed)
            {
                var wnd = new LoginWnd();
                // LoginWnd is made the main window before it is shown, so MainWindow no longer
                // points at the window that is closing.
                Application.Current.MainWindow = wnd;
                wnd.Show();
            }
        }

        private void WBLoginWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // Requests response_type=code, so after the user authorizes, the site redirects to
            // redirect_uri with a code and the state value in the query.
            MainWebBrowser.Source = new Uri(string.Format("https://api.weibo.com/oauth2/authorize?client_id={0}&response_type=code&redirect_uri={1}&scope=all&state=mini", "YOUR_WEIBO_APP_KEY", redirect_uri));
        }

        private void MainWebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
        }

        private async void MainWebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            string url = e.Uri.ToString();
            // Only navigations to the redirect address are intercepted; every other page loads
            // normally in the browser.
            if (url.Contains("http://sso.example/weibo_login"))
            {
                // The redirect page itself is never loaded; everything needed is read from the
                // URL.
                e.Cancel = true;

                // The HTTP exchange runs on a worker task so the UI thread is not blocked while
                // waiting for the server.
                WeiboUser wbUser =await Task.Run(() =>
                {
                    try
                    {
                        string code = "";
                        // The slice starts just after the '?', so code holds the whole query. For
                        // a URL ending in ?code=abc&state=mini, code is code=abc&state=mini, and
                        // it is appended below as ready-made form fields.
                        int pos = url.IndexOf("?code=");
                        int len = url.Length;
                        if (pos < len)//消除IndexOutOfRange异常
                        {
                            int codelen = len - pos - 1;
                            code = url.Substring(pos + 1, codelen);
                        }
                        HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create("https://api.weibo.com/oauth2/access_token");
                        webrequest.Method = "POST";
                        // Form-encoded body: redirect_uri is already URL-encoded, and the query
                        // text from the redirect is appended as it came.
                        webrequest.ContentType = "application/x-www-form-urlencoded";
                        string poststring = "";
                        poststring += "client_id=" + "YOUR_WEIBO_APP_KEY";
                        poststring += "&client_secret=" + "YOUR_WEIBO_APP_SECRET";
                        poststring += "&grant_type=" + "authorization_code";
                        poststring += "&redirect_uri=" + redirect_uri;
                        poststring += "&" + code;
                        byte[] postdata = System.Text.Encoding.UTF8.GetBytes(poststring);
                        webrequest.ContentLength = postdata.Length;
                        Stream writestream = webrequest.GetRequestStream();
                        writestream.Write(postdata, 0, postdata.Length);
                        writestream.Close();
                        HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();
                        Stream streamReceive = webresponse.GetResponseStream();
                        var streamReader = new StreamReader(streamReceive);
                        string Access_TokenMessage = streamReader.ReadToEnd();
                        streamReader.Close();
                        streamReceive.Close();
                        webresponse.Close();
                        // The token reply carries both the access token and the uid, and the
                        // profile query below needs both.
                        WeiboAccessToken atmodel = JsonConvert.DeserializeObject<WeiboAccessToken>(Access_TokenMessage);
                        var jsonurl = "https://api.weibo.com/2/users/show.json?access_token=" + atmodel.access_token + "&uid=" + atmodel.uid;
                        WebClient webclient = new WebClient()
                        {
                            Credentials = CredentialCache.DefaultCredentials,
                            Encoding = System.Text.Encoding.UTF8
                        };

                        string jsonresultfrwb = webclient.DownloadString(jsonurl);

                        WeiboUser wbUser = JsonConvert.DeserializeObject<WeiboUser>(jsonresultfrwb);
                        wbUser.AccessToken = atmodel.access_token;
                        return wbUser;
                    }
                    catch (WebException webEx)
                    {
                        string pageContent = "";
                        // If the server sent an error body, that body is shown first. The response
                        // URI and the exception message are shown after it.
                        if (webEx.Response != null)
                        {
                            using (var reader = new StreamReader(webEx.Response.GetResponseStream()))
                            {
                                pageContent = reader.ReadToEnd();
                            }
                        }
                        MessageBox.Show(pageContent);
                        MessageBox.Show("Error: " + webEx.Response?.ResponseUri + " :::: \r\n\r\n" + webEx.Message);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: " + ex.Message);
                    }
                    // Any failure is shown and yields null, which leaves this window open with no
                    // login started.
                    return null;
                });

                if (wbUser != null)
                {
                    // The login then continues in ThirdLoginWnd with the token, the profile's
                    // string ID and name, and the WB type.
                    ThirdLoginWnd wnd = new ThirdLoginWnd();
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    wnd.AccessToken = wbUser.AccessToken;
                    wnd.ThirdId = wbUser.idstr;
                    wnd.ThirdName = wbUser.name;
                    wnd.Cate = ThirdType.WB;
                    Application.Current.MainWindow = wnd;
                    wnd.Show();
                    // Set before Close so the Closing handler does not also bring back LoginWnd.
                    IsRealClosed = true;
                    Close();//登录成功，关闭当前窗口
                }
            }
        }
    }

    /// <summary>
    /// Shape of the token reply, filled by JsonConvert from the matching snake-case names; only
    /// access_token and uid are read.
    /// </summary>
    public class WeiboAccessToken
    {
        public string access_token { get; set; }
        public string remind_in { get; set; }
        public int expires_in { get; set; }
        public string uid { get; set; }
    }

    /// <summary>
    /// Profile reply fields used by the login; JsonConvert skips the reply's other members.
    /// </summary>
    public class WeiboUser
    {
        public string idstr { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Not in the profile reply; copied in afterwards from the token reply.
        /// </summary>
        public string AccessToken { get; set; }
    }
}
