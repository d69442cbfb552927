// A stand-in for CefSharp 63's browser extension methods (an embedded Chromium, which can't be had here), with only the members this project calls.
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CefSharp.WinForms;

namespace CefSharp
{
    public static class WebBrowserExtensions
    {
        private const string NoScriptEngine = "No script engine runs here: this CefSharp stand-in has no browser process.";

        /// <summary>
        /// Accepted and run nowhere.
        /// </summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
        {
        }

        /// <summary>
        /// Accepted and run nowhere.
        /// </summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
        }

        /// <summary>
        /// Runs nowhere: the response always reports failure.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string script, TimeSpan? timeout = null)
        {
            return Task.FromResult(new JavascriptResponse
            {
                Success = false,
                Message = NoScriptEngine
            });
        }

        public static bool LoadHtml(this IWebBrowser browser, string html, string url)
        {
            return AsChromium(browser).LoadPage(html);
        }

        /// <summary>
        /// The page as it was loaded.
        /// </summary>
        public static Task<string> GetSourceAsync(this IWebBrowser browser)
        {
            return Task.FromResult(AsChromium(browser).Page);
        }

        /// <summary>
        /// The text of the page: head, style and script left out, line breaks for br, p and div
        /// ends, other tags dropped and entities decoded.
        /// </summary>
        public static Task<string> GetTextAsync(this IWebBrowser browser)
        {
            string text = AsChromium(browser).Page;
            text = Regex.Replace(text, @"<(head|style|script)\b[^>]*>.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\b[^>]*>|</p\s*>|</div\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            return Task.FromResult(System.Net.WebUtility.HtmlDecode(text));
        }

        /// <summary>
        /// Does nothing: there is no page to search.
        /// </summary>
        public static void Find(this IWebBrowser browser, int identifier, string searchText, bool forward, bool matchCase, bool findNext)
        {
        }

        /// <summary>
        /// Does nothing: there is no page to search.
        /// </summary>
        public static void StopFinding(this IWebBrowser browser, bool clearSelection)
        {
        }

        /// <summary>
        /// Does nothing: there is no page to print.
        /// </summary>
        public static void Print(this IWebBrowser browser)
        {
        }

        private static ChromiumWebBrowser AsChromium(IWebBrowser browser)
        {
            if (browser == null)
            {
                throw new ArgumentNullException(nameof(browser));
            }
            var chromium = browser as ChromiumWebBrowser;
            if (chromium == null)
            {
                throw new ArgumentException("Only this stand-in's ChromiumWebBrowser keeps a page.", nameof(browser));
            }
            return chromium;
        }
    }
}
