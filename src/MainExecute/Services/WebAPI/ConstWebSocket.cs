/*
 * Holds shared request settings: a changeable host that starts as "www", the session token key,
 * and an init flag that only this assembly sets.
 */
namespace Q.MainExecute.Services.WebAPI
{
    public static class ConstWebSocket
    {
        public static string Host = "www";
        public const string www = nameof(www);
        public const string AccessToken = "session_token";

        static bool _IsIniting;
        public static bool IsIniting
        {
            get { return _IsIniting; }
            internal set { _IsIniting = value; }
        }
    }
}
