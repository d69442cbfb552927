/*
 * Reads one folder by its key from the local database, opening a QDB context for the call and
 * disposing it before the caller uses the result.
 */
using DataModels;

namespace Q.MainExecute.Services
{
    /// <summary>
    /// 本地文件夹
    /// </summary>
    internal class QFolderService
    {
        public static QFolderService Current { get; } = new QFolderService();

        /// <summary>
        /// 本地库中的文件夹，不存在时为null
        /// </summary>
        public QFolder Get(long id)
        {
            using (var db = new QDB())
            {
                return db.QFolder.Find(id);
            }
        }
    }
}
