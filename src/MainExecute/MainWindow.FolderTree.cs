/*
 * Fills the window's tag and folder trees from result callbacks, opens the folder tree along a
 * list of ancestor ids, reorders the note list and handles a few window menu commands. Folder
 * nodes are created with a loading placeholder child, and expanding a node lets Folder_Expanded
 * replace it with real children. OpenFolderByPath depends on that replacement to go down one level
 * at a time. GetFolderTreeList reads parent ids from the local database and builds the
 * outermost-last list that OpenFolderByPath uses from its end. IsRefreshFolders is raised while
 * nodes are being added or selected by code and lowered afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Views.UCs;
using Q.MainExecute.Views.Wnds;
using DataModels;
using Q.MainExecute.Services;
using LinqToDB;

namespace Q.MainExecute
{
    public partial class MainWindow : Window
    {


        private void GetAllTag_Callback(object sender, Services.TEventArgs<TagListItemModel> e)
        {
            // Each callback starts from an empty tag root, so repeated results replace the tags
            // instead of appending to them. Tag nodes get no placeholder child, so they have
            // nothing to expand.
            TagRoot.Items.Clear();
            foreach (var item in e.Data.tags)
            {
                NoteFolderTreeViewItem NewItem = new NoteFolderTreeViewItem();
                NewItem.Header = item.name;
                NewItem.ChildCount = item.count.ToString();
                NewItem.IconPath = Application.Current.Resources["Icon_Tag"];
                NewItem.ItemType = NoteTreeViewType.Tag;
                NewItem.id = item.id;
                // FindResource searches up through element and application resources and throws if
                // the key is missing. The folder branch below instead uses this window's Resources
                // indexer, which gives null on a miss.
                NewItem.ContextMenu = this.FindResource("FolderContextMenu") as ContextMenu;
                NewItem.Selected += Tag_Selected;
                TagRoot.Items.Add(NewItem);
            }

        }

        /// <summary>
        /// 文件夹树绑定回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetFoldersItem_Callback(object sender, Services.TEventArgs<FoldersItemModel> e)
        {
            // The flag stays raised only while the target node is refilled and is lowered before
            // the reselection at the end.
            IsRefreshFolders = true;

            // ClearTreeViewItem gets the sender's folder_id as a string, or null when the request
            // had none. It returns the node that the new folders are added under.
            TreeViewItem FolderCursor = ClearTreeViewItem(FolderRoot, (sender as GetFoldersItem).folder_id?.ToString());

            foreach (var item in e.Data.folders)
            {
                NoteFolderTreeViewItem NewItem = new NoteFolderTreeViewItem();
                NewItem.Header = item.name;
                NewItem.ChildCount = item.count.ToString();
                NewItem.IconPath = Application.Current.Resources["Icon_Folder"];
                NewItem.id = item.id;
                NewItem.ItemType = NoteTreeViewType.Folder;
                NewItem.ContextMenu = this.Resources["FolderContextMenu"] as ContextMenu;
                // Only folders fetched for a given folder_id get a ParentId; top-level results
                // keep the default value.
                if ((sender as GetFoldersItem).folder_id != null)
                {
                    NewItem.ParentId = (sender as GetFoldersItem).folder_id;
                }
                NewItem.Expanded += Folder_Expanded;
                NewItem.Selected += Folder_Selected;
                NewItem.Collapsed += Folder_Collapsed;
                //节点增加等待项
                NewItem.Items.Add(new NoteLoadingTreeViewItem());

                FolderCursor.Items.Add(NewItem);
            }

            IsRefreshFolders = false;

            // After a rebuild the previously current folder is selected again by searching from
            // the root.
            if (CurrentFolderId != null)
            {
                SetFolderSelected(FolderRoot);
            }
        }


        /// <summary>
        /// 通过路径打开文件夹
        /// </summary>
        /// <param name="pathList"></param>
        /// <param name="beginItem"></param>
        private async void OpenFolderByPath(List<long> pathList, TreeViewItem beginItem, Action action = null)
        {
            // pathList is used from its end and changed in place. Each call removes the last id,
            // finds it among beginItem's children, selects and expands that node, and calls itself
            // on it with the shorter list. Example: [9, 4] finds 4 under beginItem, then 9 under
            // 4, then runs action. The recursive call is not awaited, so this call returns before
            // the deeper levels finish.
            TreeViewItem currentItem;
            long folderId;
            if (pathList.Count > 0)
            {
                currentItem = beginItem;

                IsRefreshFolders = true;

                folderId = pathList[pathList.Count - 1];

                pathList.RemoveAt(pathList.Count - 1);

                for (int i = 0; i < currentItem.Items.Count; i++)
                {
                    var child = currentItem.Items[i];

                    // Meeting the loading placeholder expands the node, waits until children
                    // appear, then restarts the scan at index 0. Folder_Expanded replaces the
                    // placeholder on this thread after its database read, so the wait yields.
                    if (child.GetType() == typeof(NoteLoadingTreeViewItem))
                    {
                        currentItem.IsExpanded = true;
                        while (currentItem.Items.Contains(child)) await Task.Delay(50);
                        i = -1;
                        continue;
                    }

                    if (((NoteFolderTreeViewItem)child).id == folderId)
                    {
                        ((NoteFolderTreeViewItem)child).IsSelected = true;
                        ((NoteFolderTreeViewItem)child).IsExpanded = true;
                        IsRefreshFolders = false;
                        // When the last id is matched the scan stops and action runs below;
                        // otherwise the deeper call walks on and runs it.
                        if (pathList.Count == 0)
                        {
                            break;
                        }
                        OpenFolderByPath(pathList, ((NoteFolderTreeViewItem)child), action);

                        return;
                    }
                }

            }

            // Reached on an empty input list, after the deepest id matches, or when the scan finds
            // no match. In the last case action still runs if the removed id was the only one
            // left, but a longer list leaves action unrun.
            if (pathList.Count == 0 && action != null)
            {
                action();
            }

        }




        /// <summary>
        /// 按最新修改时间排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSortByEdit(object sender, RoutedEventArgs e)
        {
            // ListVM is replaced rather than sorted in place, so both list views must be rebound
            // to the new collection or they keep showing the old order. Newest edit comes first,
            // and OrderByDescending keeps ties in their previous order.
            IEnumerable<MainListItemVM> ndata = ListVM.OrderByDescending(m => m.Time);

            ListVM = new ObservableCollection<MainListItemVM>(ndata);

            NoteListBox.ItemsSource = ListVM;
            NoteListBox_Icon.ItemsSource = ListVM;
        }

        /// <summary>
        /// 按最新创建时间排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSortByCreate(object sender, RoutedEventArgs e)
        {
            // Same rebinding as the edit sort, ordered newest creation time first.
            IEnumerable<MainListItemVM> ndata = ListVM.OrderByDescending(m => m.CreateTime);

            ListVM = new ObservableCollection<MainListItemVM>(ndata);

            NoteListBox.ItemsSource = ListVM;
            NoteListBox_Icon.ItemsSource = ListVM;
        }

        /// <summary>
        /// 按笔记标题排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSortByTitle(object sender, RoutedEventArgs e)
        {
            // Ascending order using the default string comparison for titles.
            IEnumerable<MainListItemVM> ndata = ListVM.OrderBy(m => m.Title);

            ListVM = new ObservableCollection<MainListItemVM>(ndata);

            NoteListBox.ItemsSource = ListVM;
            NoteListBox_Icon.ItemsSource = ListVM;
        }

        /// <summary>
        /// 获取文件夹路径
        /// </summary>
        /// <param name="meFolderId"></param>
        /// <param name="folderTreeList"></param>
        /// <returns></returns>
        List<long> GetFolderTreeList(long meFolderId, List<long> folderTreeList = null)
        {
            // Each pass reads the ParentId of the current id and appends it, so ancestors are
            // listed nearest first and outermost last. meFolderId itself is not added. The loop
            // ends when no row has the current id, so the last entry is an id with no folder row.
            // Example: 7 with parent 5, 5 with parent 2, and 2 with parent p, where no row exists
            // for p, gives [5, 2, p].
            if (folderTreeList == null)
            {
                folderTreeList = new List<long>();
            }

            // The database connection lives only for the walk and is disposed before the list is
            // returned.
            using (var QDB = new QDB())
            {
                while (true)
                {
                    var parentTreeId = QDB.QFolder.Where(x => x.Id == meFolderId).Select(s => s.ParentId);
                    if (parentTreeId.Count() == 0)
                    {
                        break;
                    }

                    meFolderId = parentTreeId.First();

                    folderTreeList.Add(meFolderId);
                }
            }

            return folderTreeList;
        }

        #region 按钮及菜单事件


        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMinScreen(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        /// <summary>
        /// 程序关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuExitClick(object sender, RoutedEventArgs e)
        {
            // Ends the process directly with exit code 0 instead of closing the window through
            // WPF.
            Environment.Exit(0);
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnMenuPrintClick(object sender, RoutedEventArgs e)
        {
            // Waits half a second, yielding the UI thread, and then calls the editor's print
            // handler with a null sender and null event args.
            await Task.Delay(500);
            rightEditGrid.PrintNote_Click(null, null);
        }



        #endregion
    }
}
