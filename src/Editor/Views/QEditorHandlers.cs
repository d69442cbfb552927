/*
 * CefSharp handlers for an embedded Chromium editor. The keyboard handler turns Ctrl+S into a Save
 * event and swallows the key. The find handler calls a callback when a search reports zero
 * matches. The context menu handler replaces Chromium's menu with a WPF ContextMenu, which offers
 * opening the link only on a link target and cancels the CEF callback when it closes. Work that
 * touches WPF objects is marshalled through Application.Current.Dispatcher.Invoke.
 */
using System;
using Aspose.Words;
using CefSharp;
using CefSharp.WinForms;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;

namespace Q.Editor.Views
{
    class QEditorKbHandler : IKeyboardHandler
    {
        /// <summary>
        /// Needs a subscriber before the browser sees Ctrl+S, because it is invoked without a null
        /// check.
        /// </summary>
        public event EventHandler Save;

        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            // Returning false lets every key event continue to the page.
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // Matches the key-down of S with Ctrl held, so the key-up doesn't save a second time;
            // other modifiers such as Shift or Alt do not block the match.
            if (type == KeyType.RawKeyDown && (modifiers & CefEventFlags.ControlDown) == CefEventFlags.ControlDown && windowsKeyCode == 'S')
            {
                Save.Invoke(this, EventArgs.Empty);
                // Marks Ctrl+S as handled so the page does not receive it as well.
                return true;
            }
            return false;
        }
    }

    class QEditorFindHandler : IFindHandler
    {
        /// <summary>
        /// Given at construction and called on each find result that reports a count of zero.
        /// </summary>
        Action notFoundAction;
        public QEditorFindHandler(Action NotFoundAction)
        {
            notFoundAction = NotFoundAction;
        }

        public void OnFindResult(IWebBrowser browserControl, IBrowser browser, int identifier, int count, CefSharp.Rect selectionRect, int activeMatchOrdinal, bool finalUpdate)
        {
            if (count == 0)
            {
                notFoundAction.Invoke();
            }
        }
    }

    class QEditorMenuHandler : IContextMenuHandler
    {

        /// <summary>
        /// Leaves the model unchanged; the menu the user sees is built entirely in RunContextMenu.
        /// </summary>
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {

        }

        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefSharp.CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            // Reports every command as handled, so Chromium runs none of its own menu actions.
            return true;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
            // Assumes the handler is attached to a WinForms ChromiumWebBrowser; any other
            // IWebBrowser throws InvalidCastException here.
            var chromiumWebBrowser = (ChromiumWebBrowser)browserControl;
            Application.Current.Dispatcher.Invoke(() => {
                chromiumWebBrowser.ContextMenu = null;
            });
        }

        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            ChromiumWebBrowser cwb = (ChromiumWebBrowser)browserControl;
            // The parameters are copied into locals on the calling thread, and the dispatched
            // lambda reads only these copies.
            ContextMenuEditState editState = parameters.EditStateFlags;
            ContextMenuType linkFlag = parameters.TypeFlags;
            string linkUrl = parameters.LinkUrl;
            bool isEditable = parameters.IsEditable;

            System.Action showMenu = () =>
            {
                ContextMenu editorContextMenu = new ContextMenu();
                RoutedEventHandler handler = null;
                // The handler removes itself and cancels the CEF callback so Chromium learns the
                // menu has ended; the IsDisposed check avoids cancelling a callback that is
                // already released.
                handler = (s, e) =>
                {
                    editorContextMenu.Closed -= handler;
                    if (!callback.IsDisposed)
                    {
                        callback.Cancel();
                    }
                };
                editorContextMenu.Closed += handler;

                // An equality test on a flags value, so only a plain link matches; a link combined
                // with other flags, such as Link plus Media on a linked image, gets no item.
                if (linkFlag == ContextMenuType.Link)
                {
                    if (linkUrl != null)
                    {
                        if (!string.IsNullOrEmpty(linkUrl))
                        {
                            editorContextMenu.Items.Add(NewMenuItem("使用 IE 打开此链接", () =>
                            {
                                // Only absolute http or https URLs are started, so clicking the
                                // item for a mailto or file link does nothing.
                                if (IsWebLink(linkUrl))
                                {
                                    System.Diagnostics.Process.Start(linkUrl);
                                }
                            }));
                        }
                    }
                }

                editorContextMenu.IsOpen = true;
            };

            // Invoke blocks until the menu is open, and returning true tells CEF that this handler
            // shows the menu instead of the default one.
            Application.Current.Dispatcher.Invoke(showMenu);
            return true;
        }
        private MenuItem NewMenuItem(string header, Action handler)
        {
            var menuItem = new MenuItem() { Header = header };
            menuItem.Click += (s, e) => { handler(); };
            return menuItem;
        }

        private static bool IsWebLink(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
