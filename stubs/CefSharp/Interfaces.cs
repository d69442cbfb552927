// A stand-in for CefSharp 63's browser and handler interfaces (an embedded Chromium, which can't be had here), with only the members this project calls.
namespace CefSharp
{
    /// <summary>
    /// These four interfaces are empty in this stub, unlike CefSharp, where IWebBrowser, IBrowser,
    /// IFrame and IMenuModel declare many members.
    /// </summary>
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IMenuModel
    {
    }

    public interface IKeyboardHandler
    {
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);

        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
    }

    public interface IFindHandler
    {
        void OnFindResult(IWebBrowser browserControl, IBrowser browser, int identifier, int count, Rect selectionRect, int activeMatchOrdinal, bool finalUpdate);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);

        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);

        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);

        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IContextMenuParams
    {
        ContextMenuEditState EditStateFlags { get; }

        ContextMenuType TypeFlags { get; }

        string LinkUrl { get; }

        bool IsEditable { get; }
    }

    public interface IRunContextMenuCallback
    {
        bool IsDisposed { get; }

        void Cancel();
    }
}
