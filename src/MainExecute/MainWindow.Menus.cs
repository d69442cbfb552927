/*
 * Handles the main window's menu, toolbar and tree events for folders, tags, the recycle bin,
 * search, sorting, import, locking, help and logs, and reads the system idle time. Server
 * operations follow one pattern: a request item is created, its Complated and Errored events are
 * subscribed, and Start is called. Most completion handlers then change the local QDB database and
 * call SyncService.Current.Sync. The note list is held in ListVM, and NoteListBox and
 * NoteListBox_Icon are bound to the same collection so that an index in one names the same note in
 * the other. Search and sorting work on whatever ListVM currently holds, whether that is a
 * folder's notes or the recycle bin.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using DataModels;
using System.Data;
using Newtonsoft.Json;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services.WebAPI;
using System.Collections.ObjectModel;
using Q.MainExecute.Views.Wnds;
using Q.MainExecute.Views.UCs;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using System.Timers;
using LinqToDB;

namespace Q.MainExecute
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Matches the layout of the native LASTINPUTINFO structure that GetIdleTick passes by
        /// reference to GetLastInputInfo, so the fields must stay in this order with these sizes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct LASTINPUTINFO
        {
            /// <summary>
            /// Size of the structure in bytes, which the native call requires the caller to set
            /// before the call.
            /// </summary>
            public int cbSize;
            /// <summary>
            /// Tick count, in milliseconds, of the last keyboard or mouse input, filled in by the
            /// native call.
            /// </summary>
            public uint dwTime;
        }

        #region 清空垃圾桶

        /// <summary>
        /// Runs after the server confirms that a recycle-bin note was deleted: it removes the
        /// matching local QNote row and then requests a sync.
        /// </summary>
        void DeleteTrashItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            using (QDB qdb = new QDB())
            {
                // The handler relies on being raised by a DeleteTrashItem, whose note_id is a
                // string; the row's Id is turned into a string for the comparison.
                var nid = (sender as DeleteTrashItem).note_id;
                qdb.QNote.Delete(d => d.Id.ToString() == nid);
            }
            // Invoke runs Sync on the window's UI thread, whichever thread raised Complated, and
            // blocks until it returns.
            Dispatcher.Invoke(() =>
            {
                SyncService.Current.Sync();
            });
        }
        #endregion

        #region 文件夹相关操作

        //删除文件夹
        public void DelFolder(long? id = null)
        {
            // With no argument the currently open folder (CurrentFolderId) is deleted; otherwise
            // the given id is sent as a string.
            var oItem = new DeleteFolderItem()
            {
                folder_id = id == null ? CurrentFolderId : id.ToString()
            };
            // The handlers are attached before Start so they are in place whenever the result
            // arrives.
            oItem.Errored += DelFolderItem_Errored;
            oItem.Complated += DelFolderItem_Complated;
            // Complated has two subscribers, invoked in the order added: the local delete-and-sync
            // handler first, then DelFolderItem.
            oItem.Complated += DelFolderItem;
            oItem.Start();
        }

        /// <summary>
        /// 删除笔记本(文件夹)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DelFolder_Click(object sender, RoutedEventArgs e)
        {
            // Calls DelFolder with no id, so the target is CurrentFolderId.
            DelFolder();
        }

        /// <summary>
        /// 删除文件夹失败
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DelFolderItem_Errored(object sender, TEventArgs<string> e)
        {
            // Shows the error text that the request item placed in e.Data.
            this.ShowErrorTip(e.Data);
        }

        /// <summary>
        /// 删除文件夹成功
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DelFolderItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            // Mirrors DeleteTrashItem_Complated for folders: it deletes the local QFolder row
            // whose Id string equals folder_id, then syncs on the UI thread.
            DeleteFolderItem deleteFolderItem = sender as DeleteFolderItem;
            using (QDB qdb = new QDB())
            {
                var nid = deleteFolderItem.folder_id;
                qdb.QFolder.Delete(d => d.Id.ToString() == nid);
            }

            Dispatcher.Invoke(() =>
            {
                SyncService.Current.Sync();
            });
        }

        /// <summary>
        /// 从树中移除整个文件夹
        /// </summary>
        /// <param name="folderParent"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        private bool RemoveDelFolder(NoteFolderTreeViewItem folderParent, string folderId)
        {
            // Depth-first search of the tree below folderParent, which removes the first folder
            // node whose id matches. For example, with root > A(id 5) > B(id 9) and folderId "9",
            // A does not match, so the search recurses into A, removes B from A.Items and returns
            // true up the chain. Every item must be a TreeViewItem for the foreach cast to
            // succeed.
            foreach (TreeViewItem item in folderParent.Items)
            {
                // Non-folder children, such as the loading placeholder, are skipped.
                if (item is NoteFolderTreeViewItem)
                {
                    NoteFolderTreeViewItem folder = item as NoteFolderTreeViewItem;
                    var itemFolderId = folder.id;
                    // A null id gives null from ?.ToString(), which never equals a non-null
                    // folderId.
                    if (itemFolderId?.ToString() == folderId)
                    {
                        // Returning right after Remove stops the foreach from advancing over the
                        // changed collection, which would throw.
                        folderParent.Items.Remove(item);
                        return true;
                    }
                    else
                    {
                        // Descends only into nodes that have children and stops as soon as a
                        // deeper call reports a removal.
                        if (item.HasItems && RemoveDelFolder(folder, folderId))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion

        #region 右键菜单相关
        /// <summary>
        /// TreeViewRightMenuRes 弹出之前
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewRightMenuRes_Openned(object sender, RoutedEventArgs e)
        {
            // PlacementTarget is the tree node the menu was opened on. Selecting it makes commands
            // that read MainTreeView.SelectedItem, such as MoveToNewFolder_Click, act on the
            // right-clicked node.
            var treeViewItem = (sender as ContextMenu).PlacementTarget as TreeViewItem;
            treeViewItem.IsSelected = true;
        }
        #endregion

        #region 同步
        /// <summary>
        /// 手动同步按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshNowBtn_Click(object sender, RoutedEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation();
            // The cast to long makes the division integral, which rounds the current angle down to
            // whole turns before adding five turns. For example, an angle of 450 gives 450/360 =
            // 1, then 1*360 + 1800 = 2160. Because From is not set, the spin starts from the
            // current 450.
            animation.To = (long)SyncBtnContentRotate.Angle / 360 * 360 + 360 * 5;
            animation.Duration = TimeSpan.FromSeconds(3);
            SyncBtnContentRotate.BeginAnimation(RotateTransform.AngleProperty, animation);
            // The sync starts right away; the animation is only visual and is not tied to when the
            // sync finishes.
            SyncService.Current.Sync();
        }
        #endregion

        #region 树节点展开
        /// <summary>
        /// Drops a collapsed folder's loaded children and puts back a single loading placeholder.
        /// </summary>
        private void Folder_Collapsed(object sender, RoutedEventArgs e)
        {
            // Collapsed bubbles up through the ancestor TreeViewItems, so marking it handled stops
            // parent folders from resetting themselves too.
            e.Handled = true;
            var tsender = sender as NoteFolderTreeViewItem;
            // When the only child is already the placeholder there is nothing to drop.
            if (tsender.Items.Count == 1
                && tsender.Items[0].GetType() == typeof(NoteLoadingTreeViewItem))
            {
                return;
            }
            // Only folders with child folders get the placeholder, and it keeps the expand arrow
            // visible; other folders keep their items.
            if (tsender.HasChildFolder)
            {
                tsender.Items.Clear();
                tsender.Items.Add(new NoteLoadingTreeViewItem());
            }
        }
        #endregion 

        #region 加密相关
        /// <summary>
        /// Locks the app by hiding the window, but only once a lock password exists.
        /// </summary>
        public void LockAppBtn_Click(object sender, RoutedEventArgs e)
        {
            if (SettingService.Current.LockPassword == null)
            {
                this.ShowNormalTip("请先设置加密密码");
                // Opens the settings window modally so a password can be set; the lock continues
                // only if one was set when it closes.
                new OptionalWnd(3)
                {
                    Owner = this
                }.ShowDialog();

                //取消则不锁定
                if (SettingService.Current.LockPassword == null)
                {
                    return;
                }
            }
            // Hide keeps the window and its state alive instead of closing it.
            Hide();
        }
        #endregion

        /// <summary>
        /// 个人账户 点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccuntChangeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the account window modally, owned by the main window.
            new AccountInfoWnd()
            {
                Owner = this
            }.ShowDialog();
        }

        /// <summary>
        /// TXT
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImportTXT_Click(object sender, RoutedEventArgs e)
        {
            // Only .txt files are offered, and a single file can be chosen.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "TXT 文档(*.txt)|*.txt",
                Multiselect = false
            };
            var res = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only true (a file was chosen) continues.
            if (res == true)
            {
                // Encoding.Default decodes a file that has no byte-order mark with the system
                // default encoding; the HTML import below uses StreamReader's own default instead.
                using (StreamReader sr = new StreamReader(dialog.FileName, System.Text.Encoding.Default))
                {
                    var str = sr.ReadToEnd();
                    // The file name, extension included, becomes the note's title argument, and
                    // the whole file text becomes its content.
                    AddNewNote(Path.GetFileName(dialog.FileName), str);
                }
            }
        }
        /// <summary>
        /// HTML
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImportHTML_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "HTML 文档(*.html)|*.html",
                Multiselect = false
            };
            var res = dialog.ShowDialog();
            if (res == true)
            {
                // No encoding is given, so StreamReader uses its default UTF-8 unless a byte-order
                // mark says otherwise.
                using (StreamReader sr = new StreamReader(dialog.FileName))
                {
                    var str = sr.ReadToEnd();

                    AddNewNote(Path.GetFileName(dialog.FileName), str);
                }
            }
        }

        /// <summary>
        /// 遇到问题
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Problem_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://help.example/user/user_bug.html");
        }

        /// <summary>
        /// 检查新版本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckNewVersion_Click(object sender, RoutedEventArgs e)
        {
            // Opens the version-check window modally.
            new CheckVersionUpdateWnd()
            {
                Owner = this
            }.ShowDialog();
        }

        /// <summary>
        /// 关于菜单被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AboutQ_Click(object sender, RoutedEventArgs e)
        {
            // Passes null for both arguments, so About_MenuItem_Click must not use sender or e.
            About_MenuItem_Click(null, null);
        }

        /// <summary>
        /// 使用帮助
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QUs_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://help.example/user/quser_user_help.html");
        }

        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 searches inside the open note; any other index filters the note list.
            if (comSearchType.SelectedIndex == 0)
            {
                //正文查找
                if (!rightEditGrid.IsVisible)
                {
                    // The editor grid is visible only when a note is open, so without one there is
                    // nothing to search.
                    this.ShowNormalTip("请选择笔记");
                    return;
                }
                rightEditGrid.Find(txtSearchText.Text);
            }
            else
            {
                //笔记搜索
                ObservableCollection<MainListItemVM> vms = new ObservableCollection<MainListItemVM>();
                // The filter runs over ListVM, which this method does not replace, so each new
                // search starts again from the full list and not from the previous results.
                foreach (var item in ListVM)
                {
                    // && binds tighter than ||, so a note matches on its summary or its title.
                    // IndexOf is case-sensitive, and empty search text matches every note with a
                    // non-null summary or title, because IndexOf("") returns 0.
                    if (item.Summary != null && item.Summary.IndexOf(txtSearchText.Text) != -1
                    || item.Title != null && item.Title.IndexOf(txtSearchText.Text) != -1)
                    {
                        // Matched items store the search text.
                        item.SearchText = txtSearchText.Text;
                        vms.Add(item);
                    }
                }
                // Both views are given the same result collection so that their indexes stay
                // aligned.
                NoteListBox_Icon.ItemsSource = vms;
                NoteListBox.ItemsSource = vms;
                //搜索时暂停新建
                if (vms.Count == 0)
                {
                    //未找到搜索项 隐藏新建按钮
                    btnAddBtn.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The add button is shown again whenever the search finds at least one note.
                    btnAddBtn.Visibility = Visibility.Visible;
                }
            }
        }

        private void txtSearchText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter runs the search; null arguments are fine because SearchBtn_Click uses
                // neither.
                SearchBtn_Click(null, null);
            }
        }

        /// <summary>
        /// 导入按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImportBtn_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        #region 垃圾筒相关操作
        /// <summary>
        /// 回收桶界面Selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Recy_Selected(object sender, RoutedEventArgs e)
        {
            // No new notes can be added from the recycle-bin view, so the add button is hidden
            // while the trash list loads.
            btnAddBtn.Visibility = Visibility.Collapsed;
            var oItem = new GetTrashItem();
            oItem.Complated += GetTrashItem_Complated;
            oItem.Errored += GetTrashItem_Errored;
            oItem.Start();
        }

        private void GetTrashItem_Errored(object sender, TEventArgs<string> e)
        {
        }

        /// <summary>
        /// Builds the list of recycle-bin notes from the server result and shows it in both views.
        /// </summary>
        private void GetTrashItem_Complated(object sender, TEventArgs<NoteListModel> e)
        {
            Dispatcher.Invoke(() =>
            {
                //数据渲染
                var list = new ObservableCollection<MainListItemVM>();
                // Each server note becomes a view model with the same ids, times, title and
                // summary.
                foreach (var item in e.Data.notes)
                {
                    // Notes in the recycle bin are read-only, so deleting one purges it.
                    list.Add(new MainListItemVM
                    {
                        CreateTime = item.create_at,
                        Time = item.update_at,
                        IsReadOnly = true,
                        ParentId = item.folder_id,
                        Summary = item.summary,
                        Title = item.title,
                        Id = item.id

                    });
                }
                // Replacing ListVM means that search and sort now work on the recycle-bin list.
                ListVM = list;
                NoteListBox.ItemsSource = ListVM;
                NoteListBox_Icon.ItemsSource = ListVM;
            });
        }
        #endregion

        #region 笔记列表项相关
        /// <summary>
        /// 列表模式下的选中项目发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NoteListBox_SelectionChanged2(object sender, SelectionChangedEventArgs e)
        {
            // While IsChangingSelection is true, the icon list's selection changes are ignored.
            if (IsChangingSelection == true)
            {
                return;
            }
            // -1 means the icon list has no selection, for example after its ItemsSource was
            // replaced, so there is nothing to copy.
            if (NoteListBox_Icon.SelectedIndex == -1)
            {
                return;
            }
            if (NoteListBox.SelectedIndex == NoteListBox_Icon.SelectedIndex)
            {
                //图标模式选中时 由于选中项之前选中的就是这一项 将不会触发SelectionChanged事件
                //需要在图标模式的选中中进行切换到列表模式操作
                IconToList();
                return;
            }
            // Copying the index makes NoteListBox raise its own SelectionChanged, so the list
            // view's handling takes over; the shared ItemsSource makes the same index the same
            // note.
            NoteListBox.SelectedIndex = NoteListBox_Icon.SelectedIndex;
        }
        #endregion

        #region 移动到新的文件夹
        /// <summary>
        /// 移动到新的笔记本菜单项点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveToNewFolder_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the tree's current selection, which TreeViewRightMenuRes_Openned sets to the
            // right-clicked node.
            if (MainTreeView.SelectedItem is NoteFolderTreeViewItem)
            {
                var selectedItemVM = MainTreeView.SelectedItem as NoteFolderTreeViewItem;
                if (selectedItemVM.ItemType == NoteTreeViewType.Folder)
                {


                    // A folder with no id, or with id 0, is refused with a tip.
                    if (selectedItemVM.id == null || selectedItemVM.id == 0)
                    {
                        this.ShowNormalTip("无法移动此笔记本");
                        return;
                    }
                    // The dialog is told which folder is being moved and that it is a folder move
                    // rather than a note move.
                    MoveToFolderTreeViewWnd wnd = new MoveToFolderTreeViewWnd()
                    {
                        CurrentFolderId = selectedItemVM.id.Value,
                        IsMoveFolder = true,
                        Owner = this
                    };
                    // Only a confirmed dialog (true) sends the move; a cancelled or closed dialog
                    // does nothing.
                    var res = wnd.ShowDialog();
                    if (res == true)
                    {
                        var oItem = new MoveFolderItem();
                        // Both ids are sent as strings: the moved folder and the chosen new
                        // parent.
                        oItem.folder_id = selectedItemVM.id.ToString();
                        oItem.parent_id = wnd.SelectedFolderId.ToString();
                        oItem.Complated += MoveFolderItem_Complated;
                        oItem.Errored += MoveFolderItem_Errored;
                        oItem.Start();
                    }

                }
            }
        }

        private void MoveFolderItem_Errored(object sender, TEventArgs<string> e)
        {
            // The error tip is shown through the dispatcher because Errored may be raised off the
            // UI thread.
            Dispatcher.Invoke(() =>
            {
                this.ShowErrorTip(e.Data);
            });
        }

        private void MoveFolderItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            // A sync is requested after the server accepts the move.
            SyncService.Current.Sync();
        }
        #endregion

        #region 程序意外崩溃
        /// <summary>
        /// 用户要求打开异常日志菜单被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenLogFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Logs are expected in a Logs folder under the application's base directory.
            var logPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            if (System.IO.Directory.Exists(logPath))
            {
                // Today's log file is named by the current date in year-month-day form with a .txt
                // extension.
                var last = $"{DateTime.Now.ToString("yyyy-MM-dd")}.txt";
                if (File.Exists(System.IO.Path.Combine(logPath, last)))
                {
                    // When today's file exists, the folder and that file name are passed to
                    // Explorer with its /select switch.
                    Process.Start(new ProcessStartInfo("Explorer.exe", $"/select, {logPath},{last}"));
                }
                else
                    Process.Start(logPath);
            }
            else
            {
                // With no Logs folder at all, the user is told that there are no error logs.
                MessageBox.Show("无错误日志记录");
            }
        }
        #endregion
        #region 排序方式
        //排序方式选择下拉框
        private void comListSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while the window is still loading its XAML, before the
            // list exists, so it is ignored until the window is loaded.
            if (!IsLoaded)
                return;
            // When a folder is selected, OpenFolder is called instead of sorting ListVM here.
            if (IsSelectedFolderNote())
            {
                OpenFolder();
                return;
            }

            ObservableCollection<MainListItemVM> col = null;
            // Every order is descending: 0 sorts by creation time (newest first), 1 by update
            // time, and 2 by title with the default string comparer. Any other index, including
            // -1, leaves col null, so both views and ListVM are set to null.
            switch (comListSort.SelectedIndex)
            {
                case 0:
                    col = new ObservableCollection<MainListItemVM>(ListVM.OrderByDescending(d => d.CreateTime));
                    break;
                case 1:
                    col = new ObservableCollection<MainListItemVM>(ListVM.OrderByDescending(d => d.Time));
                    break;
                case 2:
                    col = new ObservableCollection<MainListItemVM>(ListVM.OrderByDescending(d => d.Title));
                    break;
            }
            NoteListBox.ItemsSource = col;
            NoteListBox_Icon.ItemsSource = col;
            // ListVM is replaced by the sorted copy, so later searches see the new order.
            ListVM = col;
        }
        #endregion

        #region 快捷键命令
        /// <summary>
        /// 应用程序加密命令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LockCmd_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // The keyboard command goes through the same password check as the lock button.
            LockAppBtn_Click(null, null);
        }
        #endregion
        /// <summary>
        /// 21 02 25 系统信息查看
        /// </summary>
        /// <returns></returns>
        public static long GetIdleTick()
        {
            // Returns the milliseconds since the last user input, or 0 when the native call fails.
            LASTINPUTINFO vLastInputInfo = new LASTINPUTINFO();
            // GetLastInputInfo requires cbSize to hold the structure's size before the call.
            vLastInputInfo.cbSize = Marshal.SizeOf(vLastInputInfo);
            if (!GetLastInputInfo(ref vLastInputInfo))
            {
                // A failed call is reported as 0, which cannot be told apart from input that has
                // only just happened.
                return 0;
            }
            else
            {
                // dwTime and TickCount share the same millisecond tick source, so the difference
                // is the number of milliseconds since the last keyboard or mouse input. For
                // example, TickCount 50000 minus dwTime 47000 gives 3000. Both are taken as
                // unsigned, so the difference holds after TickCount turns negative.
                return (uint)Environment.TickCount - vLastInputInfo.dwTime;
            }
        }

        #region 标签菜单与右键菜单
        public void rightEditGrid_NewTagCreated(object sender, EventArgs e)
        {
            // Asks the server for the tag list; the result goes to Tags_Complated, and no Errored
            // handler is attached.
            var oItem = new GetTagListItem();
            oItem.Complated += Tags_Complated;
            oItem.Start();
        }

        /// <summary>
        /// 清空垃圾桶
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void AllDelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            #region 2021 03 03  垃圾桶清空通知接口
            // The server is asked to clear the trash only when a user is logged in; offline, the
            // method goes straight to the local purge with no confirmation.
            if (MemCache.CurrentUser != null)
            {
                // Anything other than true from the confirmation dialog leaves the trash
                // untouched.
                var result = ViewUtil.ShowMsg(this, "操作提示", "此操作无法恢复，是否继续?");
                if (result == true)
                {
                    GetClearTrashItem getClearTrashItem = new GetClearTrashItem();
                    // Awaiting keeps the UI responsive while the server clears the trash; the rest
                    // of the method then continues on the UI thread.
                    var response = await getClearTrashItem.Start();
                    // A null response means no reply was received. In cloud mode this stops with a
                    // network tip; in local mode the local purge goes ahead.
                    if (response == null)
                    {
                        if (SettingService.Current.IsCloud)
                        {
                            this.ShowNormalTip("操作提示", "网络异常，请检查网络重试");
                            return;
                        }
                    }
                    // A reply with a code other than 200 stops with the server's message in cloud
                    // mode only.
                    if (response != null && response.code != 200)
                    {
                        if (SettingService.Current.IsCloud)
                        {
                            this.ShowNormalTip("操作提示", response.message);
                            return;
                        }
                    }
                }
                else
                {
                    return;
                }
            }

            #endregion
            // An empty collection is bound to both views at the end, so the list shows empty after
            // the purge.
            NoteListItem = new BatchObservableCollection<MainListItemVM>();
            using (var db = new QDB())
            {
                //20210209 拓宽百分百删除功能，可以删除sqlite主库中所有标记为1的数据
                int[] trashStatuses = { 1 };
                // Status 1 marks items in the trash. ToArray loads them all before any row is
                // changed, so the updates and deletes do not disturb the query.
                var folderList = db.QFolder.Where(d => trashStatuses.Contains(d.Status)).ToArray();
                var noteList = db.QNote.Where(d => trashStatuses.Contains(d.Status)).ToArray();
                foreach (var note in noteList)
                {
                    // Re-reads each note by Id and skips one that no longer exists.
                    var oNote = db.QNote.Find(note.Id);
                    if (oNote == null)
                    {
                        continue;
                    }
                    // Offline or in local mode the note is kept with Status 2; only a logged-in
                    // user in cloud mode removes the row.
                    if (MemCache.CurrentUser == null)
                    {
                        //离线
                        note.Status = 2;
                        db.Update(note);
                    }
                    else
                    {
                        //已登录
                        if (SettingService.Current.IsCloud)
                        {
                            //云端 
                            db.Delete(note);
                        }
                        else
                        {
                            //本地
                            note.Status = 2;
                            db.Update(note);
                        }
                    }
                }
                foreach (var folder in folderList)
                {
                    // Folders are checked through QFolderService rather than this connection, and
                    // missing ones are skipped.
                    var oFolder = QFolderService.Current.Get(folder.Id);
                    if (oFolder == null)
                    {
                        continue;
                    }
                    // Folders follow the same rule as notes: Status 2 when offline or local, and a
                    // real delete only when logged in with cloud mode.
                    if (MemCache.CurrentUser == null)
                    {
                        //离线
                        folder.Status = 2;
                        db.Update(folder);
                    }
                    else
                    {
                        //已登录
                        if (SettingService.Current.IsCloud)
                        {
                            //云端 
                            db.Delete(folder);
                        }
                        else
                        {
                            //本地
                            folder.Status = 2;
                            db.Update(folder);
                        }
                    }
                }
                // Both views are bound to the empty collection created above.
                NoteListBox.ItemsSource = NoteListItem;
                NoteListBox_Icon.ItemsSource = NoteListItem;
            }
        }

        /// <summary>
        /// Tag 展开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tag_Expanded(object sender, RoutedEventArgs e)
        {
            // Reloads the tag list each time the tag node is expanded.
            rightEditGrid_NewTagCreated(null, null);
        }

        private void Tag_Collapsed(object sender, RoutedEventArgs e)
        {
            // Collapsing drops the loaded tags and leaves a loading placeholder, which keeps the
            // expand arrow visible.
            TagRoot.Items.Clear();
            TagRoot.Items.Add(new NoteLoadingTreeViewItem());
        }

        /// <summary>
        /// 新建标签菜单项点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddNewTag_Click(object sender, RoutedEventArgs e)
        {
            // Opens the tag-name window modally; only a confirmed result (true) creates the tag.
            NewTagWnd wnd = new NewTagWnd();
            wnd.Owner = this;
            var res = wnd.ShowDialog();
            if (res == true)
            {
                CreateTagItem createTagItem = new CreateTagItem();
                createTagItem.name = wnd.TagName;
                createTagItem.Complated += NewTagItem_Complated;
                // Errors are passed to NewFolderItem_Errored.
                createTagItem.Errored += NewFolderItem_Errored;
                createTagItem.Start();
            }
        }


        /// <summary>
        /// Shared by tag creation and renaming to refresh the tag tree on the UI thread.
        /// </summary>
        private void NewTagItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                //- -  增加刷新列表开关
                TagChanged = true;
                // Requests the tag list again right away.
                rightEditGrid_NewTagCreated(null, null);

                // If the node was open, setting false and then true raises a Collapsed/Expanded
                // pair: Tag_Collapsed resets the node to the placeholder and Tag_Expanded asks for
                // the tags again. A closed node gets only the Expanded step.
                TagRoot.IsExpanded = false;
                TagRoot.IsExpanded = true;

            });
        }



        /// <summary>
        /// 重命名标签菜单项点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RenameTag_Click(object sender, RoutedEventArgs e)
        {
            // The tag node is taken from the context menu's PlacementTarget, so the menu item must
            // sit directly inside that ContextMenu on a NoteFolderTreeViewItem.
            var selectedItemVM = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as NoteFolderTreeViewItem;
            var nwnd = new NewTagWnd()
            {
                TagName = selectedItemVM.Header as string
            };
            nwnd.Owner = this;
            var res = nwnd.ShowDialog();
            if (res == true)
            {
                ChangeTagItem changeTagItem = new ChangeTagItem();
                changeTagItem.name = nwnd.TagName;
                // A node with no id sends a null tag_id.
                changeTagItem.tag_id = selectedItemVM.id == null ? null : selectedItemVM.id.ToString();
                // A successful rename refreshes the tag tree through the same handler as creation.
                changeTagItem.Complated += NewTagItem_Complated;
                changeTagItem.Errored += NewFolderItem_Errored;
                changeTagItem.Start();
            }
        }
        #endregion
    }
}
