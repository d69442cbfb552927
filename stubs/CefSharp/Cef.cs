// A stand-in for CefSharp 63's start-up settings (an embedded Chromium, which can't be had here), with only the members this project calls.
namespace CefSharp
{
    /// <summary>
    /// Initialize only records that it was called: no browser process is started.
    /// </summary>
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            IsInitialized = true;
            return true;
        }
    }

    public class CefSettings
    {
        public int RemoteDebuggingPort { get; set; }
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    public class BindingOptions
    {
        public bool CamelCaseJavascriptNames { get; set; }
    }
}
