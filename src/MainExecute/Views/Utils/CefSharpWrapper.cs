/*
 * Empties NoteContentEditUC's shared list of editors when the user logs out, so the next session
 * starts with none.
 */
using Q.MainExecute.Views.UCs;

namespace Q.MainExecute.Views.Utils
{
    internal static class CefSharpWrapper
    {
        /// <summary>
        /// 注销时移除所有编辑器。浏览器随窗口关闭而释放；CEF不关闭，同一进程内不能再次初始化。
        /// </summary>
        public static void RemoveAllCef()
        {
            NoteContentEditUC.UsedUCList.Clear();
        }
    }
}
