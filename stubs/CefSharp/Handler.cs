// A stand-in for CefSharp 63's CefSharp.Handler namespace (an embedded Chromium, which can't be had here): the project only imports it, so it holds one internal marker type.
namespace CefSharp.Handler
{
    internal static class NamespaceMarker
    {
    }
}
