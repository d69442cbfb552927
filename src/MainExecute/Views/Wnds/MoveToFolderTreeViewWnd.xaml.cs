/*
 * Shows the current user's folders as a tree so that one can be picked as a move target, and
 * reports the pick through SelectedFolderId when the dialog ends with true. Once the window loads,
 * it reads the folders on a worker thread, builds the nested view models by recursion from root id
 * 0, and binds the result to the tree. Callers set CurrentFolderId and IsMoveFolder before the
 * window loads, and these decide which node starts selected and which nodes are disabled. The OK
 * button refuses the current folder as a target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// 移动文件夹树状视图
    /// </summary>
    public partial class MoveToFolderTreeViewWnd : Window
    {
        #region 字段属性
        /// <summary>
        /// 当前文件夹ID
        /// </summary>
        public long CurrentFolderId { get; set; } = 31905416;
        /// <summary>
        /// 是否移稼文件夹
        /// </summary>
        public bool IsMoveFolder { get; set; } = true;
        /// <summary>
        /// 当前选中的文件夹ID
        /// </summary>
        public long SelectedFolderId { get; set; }
        #endregion

        public MoveToFolderTreeViewWnd()
        {
            InitializeComponent();
            // The tree is built on Loaded rather than here, so CurrentFolderId and IsMoveFolder
            // set by the caller after construction are already in place.
            this.Loaded += MoveToFolderTreeViewWnd_Loaded;
        }

        //载入事件
        private async void MoveToFolderTreeViewWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // The database read and the tree building run on a worker thread, and the await
            // resumes on the UI thread, where ItemsSource is assigned.
            var list = await Task.Run(()=> FillTreeViewItems());
            FoldersTreeView.ItemsSource = list; 
        }
        /// <summary>
        /// 填充树状子节点
        /// </summary>
        /// <param name="folders"></param>
        /// <param name="parentFolderId"></param>
        /// <param name="isCanSelected"></param>
        /// <returns></returns>
        private List<FolderTreeViewVM> FillFolderTreeViewItems(DataModels.QFolder[] folders, long parentFolderId,bool isCanSelected = true)
        {
            //存放树状列表
            var list = new List<FolderTreeViewVM>();
            // Each level scans the whole array, so a folder whose ParentId is neither 0 nor the id
            // of a listed folder is never reached.
            foreach(var p in folders)
            { 
                //找出父节点Id等当前节点Id
                if(p.ParentId == parentFolderId)
                {
                    //添加当前文件夹树状ViewModle
                    var itemViewModel = new FolderTreeViewVM
                    {
                        IsSelected = CurrentFolderId == p.Id,
                        CanSelect = CurrentFolderId != p.Id,
                        FolderId = p.Id,
                        ParentFolderId = p.ParentId,
                        FolderName = p.Name,
                    };
                    // Example with CurrentFolderId 5 and folder 7 under 5: folder 5 gets
                    // IsSelected true and CanSelect false. When IsMoveFolder is true, 7 and every
                    // descendant inherit false through isCanSelected. Otherwise only 5 is
                    // disabled.
                    if (IsMoveFolder && itemViewModel.CanSelect)
                    {
                        //父节点若不能移动，则子节点也不能移动
                        itemViewModel.CanSelect = isCanSelected;
                    }
                    // 递归调用(更新标题和子节点)
                    itemViewModel.Children = FillFolderTreeViewItems(folders,p.Id, itemViewModel.CanSelect );
                    // 添加子节点。
                    list.Add(itemViewModel);
                }
            }
            return list;
        }
        /// <summary>
        /// 单选按钮被选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            //拿取节点的文件夹ID
            this.SelectedFolderId = (long)(sender as System.Windows.Controls.RadioButton).Tag;
        }

        /// <summary>
        /// 提交移动文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // SelectedFolderId stays 0 if no radio button was checked, so this test then passes
            // unless CurrentFolderId is also 0.
            if (this.SelectedFolderId == this.CurrentFolderId)
            {
                Services.Ex.WindowEx.ShowNormalTip(this, "不能移动到本文件夹");
                return;
            }
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        private List<FolderTreeViewVM> FillTreeViewItems()
        { 
            // ToArray loads the rows before the context is disposed, so the recursion works only
            // on the in-memory array.
            using (var db = new DataModels.QDB())
            {
                //检索Folder表，只选择当前用户的
                var folders = db.QFolder.Where(w => w.UserId == Services.MemCache.CurrentUser.UserId).ToArray();
                //找到父级云文件夹Id==0的，还有此文件夹的子文件夹
                return FillFolderTreeViewItems(folders, 0);
            }
        }
    }
    /// <summary>
    /// 文件夹列表树状视图
    /// </summary>
    class FolderTreeViewVM
    {
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// 是否可选
        /// </summary>
        public bool CanSelect { get; set; }
        /// <summary>
        /// 文件夹ID
        /// </summary>
        public long FolderId { get; set; }
        /// <summary>
        /// 文件夹名称
        /// </summary>
        public string FolderName { get; set; }
        /// <summary>
        /// 父文件夹ID
        /// </summary>
        public long ParentFolderId { get; set; }
        /// <summary>
        /// 文件夹下的子项目
        /// </summary>
        public List<FolderTreeViewVM> Children { get; set; }

    }
}
