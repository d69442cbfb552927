using System.Collections.ObjectModel;

namespace Q.MainExecute.Views.UCs
{
    /// <summary>
    /// 笔记列表的集合
    /// </summary>
    class BatchObservableCollection<T> : ObservableCollection<T>
    {
    }
}
