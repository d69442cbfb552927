/*
 * Builds every local path from one root, a Q.Note folder under the user's roaming application
 * data, and reports the assembly version. Each path is recomputed on every read and no directory
 * is created here, so callers must create folders before writing.
 */
using System;
using System.IO;

namespace Q.MainExecute.Services
{
    /// <summary>
    /// 客户端版本与本地路径
    /// </summary>
    internal class ConstantsService
    {
        public static ConstantsService current { get; } = new ConstantsService();

        /// <summary>
        /// 客户端版本（程序集版本）
        /// </summary>
        public Version ClientVersion => typeof(ConstantsService).Assembly.GetName().Version;

        /// <summary>
        /// 用户数据目录
        /// </summary>
        public string AppdataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Q.Note");

        /// <summary>
        /// 升级窗口下载的安装包
        /// </summary>
        public string UpdateTempFilePath => Path.Combine(AppdataPath, "update.tmp");

        /// <summary>
        /// 确认升级后运行的安装包
        /// </summary>
        public string UpdateFileName => Path.Combine(AppdataPath, "update.exe");

        /// <summary>
        /// 笔记文件的本地路径：用户目录\文件夹\笔记id
        /// </summary>
        public string NoteFilesStoragePath(long userId, long noteId, string folderId = "0")
        {
            // With userId 5, noteId 12 and the default folder "0", this gives the root followed by
            // 5\0\12.html.
            return Path.Combine(AppdataPath, userId.ToString(), folderId, noteId + ".html");
        }
    }
}
