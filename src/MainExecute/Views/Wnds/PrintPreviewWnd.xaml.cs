/*
 * Shows a note's HTML in an embedded CefSharp browser for print preview and prints it from there.
 * The caller sets HtmlContent, NoteTitle, CreateTime and Tags before the window loads, and Loaded
 * sets three print check boxes from the live settings and loads the page built by
 * HtmlEditors.FillPage. When the page finishes loading, script sets the document title and a
 * creation and tag line, then applies the check box state as body CSS classes. Changing those
 * check boxes only restyles this preview and does not write back to the settings.
 */
using CefSharp;
using Newtonsoft.Json;
using Q.Editor.Views;
using Q.MainExecute.Models;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// PrintPreviewWnd.xaml 的交互逻辑
    /// </summary>
    public partial class PrintPreviewWnd : Window
    {
        /// <summary>
        /// html内容
        /// </summary>
        string htmlcontent;
        /// <summary>
        /// html内容
        /// </summary>
        public string HtmlContent
        {
            get { return htmlcontent; }
            set { htmlcontent = value; }
        }

        /// <summary>
        /// 笔记标题
        /// </summary>
        public string NoteTitle
        {
            get;
            internal set;
        }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get;
            internal set;
        }
        /// <summary>
        /// 标签串
        /// </summary>
        public string Tags
        {
            get;
            internal set;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PrintPreviewWnd()
        {
            InitializeComponent();
            this.AddWindowBorderNoneToResize();
            this.Loaded += PrintPreviewWnd_Loaded;
        }

        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PrintPreviewWnd_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化
            chkPrint1.IsChecked = SingletonService<SettingService>.Current.Print1;
            // These read the shared settings object directly, not a copy, and nothing in this
            // window writes them back.
            chkPrint3.IsChecked = SingletonService<SettingService>.Current.Print3;
            chkPrint4.IsChecked = SingletonService<SettingService>.Current.Print4;
            //加载浏览器
            WebB.LoadHtml(HtmlEditors.FillPage("Print.html", HtmlContent), HtmlEditors.GetCommonUrl());
            // The handler is added after LoadHtml starts the load; it sets the title and message
            // only once the page exists.
            WebB.FrameLoadEnd += WebB_FrameLoadEnd;
        }

        /// <summary>
        /// 浏览器加载完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WebB_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            // CefSharp raises FrameLoadEnd for each frame that finishes, so this work may run more
            // than once per load.
            string title = JsEscape(NoteTitle);
            // Tags go into innerHTML, so they are HTML-encoded first and then escaped for the JS
            // literal; for example, a<b becomes a&lt;b. The title goes to document.title as plain
            // text and only needs the JS escape.
            string tags = JsEscape(System.Net.WebUtility.HtmlEncode(Tags));
            // Both values sit inside single-quoted JS literals, which is why they go through
            // JsEscape first; the script runs asynchronously with no result awaited.
            WebB.ExecuteScriptAsync($"document.title = '{title}';document.getElementById('print_message').innerHTML = '创建于{CreateTime.ToString("yyyy-MM-dd HH:mm:ss")}，标签（{tags}）';");
            // FrameLoadEnd arrives on a CefSharp thread, so reading the WPF check boxes has to be
            // marshalled to the window's dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                PrintCheckBox_Click(null, null);
            });
        }

        /// <summary>
        /// 转义为单引号js字符串内容
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string JsEscape(string value)
        {
            // JsonConvert.ToString with a single-quote delimiter escapes quotes, backslashes and
            // control characters, then wraps the result; e.g. it's becomes 'it\'s', and the
            // Substring strips the outer quotes to leave it\'s. Null becomes '' and then the empty
            // string.
            string quoted = JsonConvert.ToString(value ?? string.Empty, '\'');
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// 打印checkbox勾选changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PrintCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Clicks during construction, before the page exists, are ignored; FrameLoadEnd calls
            // this again later with null arguments to apply the starting state.
            if (!IsLoaded)
                return;
            // With no box checked, the body gets the same set of classes as with every box
            // checked, so the preview never ends up with none of them.
            if ((chkPrint1.IsChecked ?? false) == false
                && (chkPrint3.IsChecked ?? false) == false
                && (chkPrint4.IsChecked ?? false) == false)
            {
                WebB.ExecuteScriptAsync(@"document.getElementById('body').className = 'body-cecHmksKxQ registers-cecHmksKxQ receipt-cecHmksKxQ'");
            }
            else
            {
                WebB.ExecuteScriptAsync(string.Format(@"document.getElementById('body').className = 'body-cecHmksKxQ {0} {1} {2}'",
                    (chkPrint1.IsChecked ?? false) ? "registers-cecHmksKxQ" : "",
                    (chkPrint3.IsChecked ?? false) ? "registers-cecHmksKxQ" : "",
                    (chkPrint4.IsChecked ?? false) ? "receipt-cecHmksKxQ" : ""));
            }
        }

        /// <summary>
        /// 打印按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PrintBtn_Click(object sender, RoutedEventArgs e)
        {
            // Sends the page as currently styled by the check boxes to the browser's print
            // function.
            WebB.Print();
        }
        /// <summary>
        /// 窗体拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Rectangle_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left mouse button is down, so dragging starts only while
            // it is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
