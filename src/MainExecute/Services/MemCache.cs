/*
 * Holds the signed-in user and a copied note id as process-wide static state, which Logout clears.
 * It also reports whether the current Windows identity is in the Administrators role.
 */
using System.Security.Principal;

namespace Q.MainExecute.Services
{
    /// <summary>
    /// 内存缓存
    /// </summary>
    public static class MemCache
    {
        public static UserInfo CurrentUser { get; set; }
        public static long? CurrentCopyNoteId { get; internal set; }

        /// <summary>
        /// 带管理员权限运行
        /// </summary>
        /// <returns></returns>
        public static bool IsAdministrator()
        {
            // On systems with UAC, an administrator's unelevated process normally gets false here.
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        internal static void Logout()
        {
            CurrentCopyNoteId = default(long?);
            CurrentUser = null;
        }
    }
}
