/*
 * Loads a folder's contents into the main window's note list and keeps the left folder tree in
 * step with it. LoadNoteList reads the folder's notes and subfolders from the local database on
 * worker threads and sorts the notes by the sort box choice. It builds one list with folders first
 * and notes after, binds it to both list boxes and, when nothing is selected in the tree, expands
 * the tree from the top down to that folder. Folder_Expanded fills tree nodes on demand. Logout
 * and OpenScreenEditor share the same window state, chiefly ListVM, CurrentFolderId and CurrentId.
 */
using GalaSoft.MvvmLight.Command;
using LinqToDB;
using Q.MainExecute.Services;
using Q.MainExecute.Views.UCs;
using Q.MainExecute.Views.Utils;
using Q.MainExecute.Views.Wnds;
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 加载笔记列表内容
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="noteId"></param>
        private async void LoadNoteList(long? folderId, long? noteId, List<string> fileNames = null)
        {
            this.txtSearchText.Text = "";

            // A null folderId falls back to CurrentFolderId, so that string must hold a number
            // here or long.Parse throws.
            if (!folderId.HasValue) { folderId = long.Parse(this.CurrentFolderId); }
            NoteListLoading.Visibility = System.Windows.Visibility.Visible;

            // The index is read before the first await, so the sort uses the choice made when
            // loading began.
            var sortIndex = comListSort.SelectedIndex;
            List<DataModels.QNote> notes = await Task.Run(() =>
            {
                return GetNotes_new(folderId.Value);
            });
            if (sortIndex == 0)//按创建时间，默认的
            {
                // The comparison is negated to give newest first: CreateAt 5 against 3 compares as
                // positive, and negated it puts 5 ahead. Any index other than 0, 1 or 2 keeps the
                // database order.
                notes.Sort((x, y) => (-x.CreateAt.CompareTo(y.CreateAt)));
            }
            else if (sortIndex == 1)//按修改时间 
            {
                notes.Sort((x, y) => (-x.UpdateAt.CompareTo(y.UpdateAt)));
            }
            else if (sortIndex == 2)//按标题名称
            {
                // Null titles count as empty strings, so they sort ahead of every titled note, in
                // ascending order.
                notes.Sort((x, y) => ((x.Title ?? "").CompareTo(y.Title ?? "")));
            }

            var folders = await Task.Run(() =>
            {
                return GetFolders_new(folderId.Value);
            });

            // A new collection is built rather than clearing the old one, and both list boxes are
            // pointed at it further down.
            ListVM = new ObservableCollection<Views.UCs.MainListItemVM>();
            CurrentFolderId = folderId?.ToString();
            foreach (var item in folders)
            {
                // Folders carry no size and no editor command, and their Time is their creation
                // time.
                var tmpItem = new Views.UCs.MainListItemVM
                {
                    IsFolder = true,
                    Id = item.Id,
                    ParentId = item.ParentId,
                    Title = item.Name,
                    CanCopy = false,
                    NoteSize = 0,
                    ScreenEditorOpenCmd = null,
                    CreateTime = item.CreateAt,
                    Time = item.CreateAt
                };
                ListVM.Add(tmpItem);
            }
            // Stays -1 unless a note matches noteId; that sentinel decides whether a selection is
            // made below.
            var currentSelectedIndex = -1;
            foreach (var item in notes)
            {
                var _tmpItem = new Views.UCs.MainListItemVM
                {
                    IsFolder = false,
                    Id = item.Id,
                    ParentId = item.FolderId,
                    Summary = item.Summary,
                    Time = item.UpdateAt,
                    HasAttment = item.IsAttachment,
                    CreateTime = item.CreateAt,
                    Title = item.Title,
                    ScreenEditorOpenCmd = new RelayCommand(() =>
                    {
                        // Each command captures that loop's own note, so every item opens its own
                        // note.
                        OpenScreenEditor(item.Id);
                    }),
                    CanCopy = true,
                    NoteSize = item.Size
                };
                ListVM.Add(_tmpItem);
                // A null noteId never matches, so no note is selected.
                if (noteId == _tmpItem.Id)
                {//如果是当前选择的id
                    // The index counts the folders placed ahead of the notes: with 3 folders, the
                    // second note sits at index 4.
                    currentSelectedIndex = ListVM.IndexOf(_tmpItem);
                    CurrentId = _tmpItem.Id.ToString();
                }
            }
            NoteListBox.ItemsSource = ListVM;
            NoteListBox_Icon.ItemsSource = ListVM;

            // Only the list view gets the selection; the icon view is left unselected.
            if (currentSelectedIndex != -1 && IsNoteListNotIcon)
            { NoteListBox.SelectedIndex = currentSelectedIndex; }

            NoteListLoading.Visibility = System.Windows.Visibility.Collapsed;

            if (null != fileNames)
            {
                foreach (var item in fileNames)
                {
                    // Each given file is uploaded in turn as an attachment through the right-hand
                    // editor, after the list is shown.
                    this.rightEditGrid.NoteEditor_txtContent_UploadAttachment(null, item);
                }
            }

            #region 左侧文件树单主动 选择当前文件夹
            // The tree is synced only when it has no selection, so a folder chosen in the tree is
            // not reselected.
            if (MainTreeView.SelectedItem == null)
            {
                #region 左侧文件树
                var meFolderId = folderId.Value;
                var folderTreeList = new List<long> { meFolderId };
                await Task.Run(() =>
                {
                    long? parentId_find = meFolderId;
                    var meParentId = SearchParentFolder(meFolderId);
                    // Climbs the parent chain until SearchParentFolder gives null (no such folder)
                    // or 0 (the root). For folder 7 with parent 4, whose parent is 0, the list
                    // becomes [7, 4].
                    do
                    {
                        if (meParentId != null && meParentId != 0)
                        {
                            folderTreeList.Add((long)meParentId); //do search parent tree
                            parentId_find = meParentId;
                            meParentId = SearchParentFolder((long)meParentId);
                        }
                        else
                        {
                            parentId_find = null;
                        }

                    } while (parentId_find != null);
                });

                // Reversed so the walk starts at the topmost folder, [4, 7] in the example.
                folderTreeList.Reverse();
                var root_vm = FolderRoot;
                foreach (var item in folderTreeList)
                {
                    if (!root_vm.IsExpanded)
                    {
                        root_vm.IsExpanded = true;
                        // Expanding runs Folder_Expanded, which loads children asynchronously, and
                        // the fixed wait gives them time to appear. If no child matches, root_vm
                        // stays on the current node and the next id is searched under it.
                        await Task.Delay(200);//延迟200毫米，等待目录树加载
                    }
                    foreach (var item_root in root_vm.Items)
                    {
                        if (item_root is NoteFolderTreeViewItem && (item_root as NoteFolderTreeViewItem).id == item)
                        {
                            root_vm = item_root as NoteFolderTreeViewItem;
                            break;
                        }
                    }
                }
                // The flag is true only while this selection is set from code.
                IsExFolerTree = true;
                root_vm.IsSelected = true;
                IsExFolerTree = false;
            }
            #endregion
            #endregion
        }

        private async void Folder_Expanded(object sender, RoutedEventArgs e)
        {
            // Marking the routed Expanded event handled stops it from bubbling to parent folder
            // items, which share this handler and would reload their own children.
            e.Handled = true;
            var s = sender as NoteFolderTreeViewItem;
            List<FolderTmp> folders = await Task.Run(() =>
            {
                using (var context = new DataModels.QDB())
                {
                    // A null id stands for the root, which is queried as ParentId 0.
                    var folders_ = context.QFolder.Where(item => item.ParentId == (s.id ?? 0)
                    && item.UserId == Services.MemCache.CurrentUser.UserId)
                    .Select(item => new FolderTmp { Name = item.Name, Id = item.Id }).ToList();
                    foreach (var item_folders in folders_)
                    {
                        // ChildCount is the folder's note count, stored as text. HasChildFolder is
                        // true when at least one folder names this one as its parent.
                        item_folders.ChildCount = context.QNote.Where(x => x.FolderId == item_folders.Id).Select(x => x.Id).Count().ToString();
                        item_folders.HasChildFolder = (context.QFolder.Where(x => x.ParentId == item_folders.Id).Select(x => x.Id).Count() != 0);
                    }
                    return folders_;
                }
            });
            // An empty root keeps its existing items. Any other node goes on and is cleared, which
            // removes its loading placeholder.
            if ((folders.Count == 0) && (s.id ?? 0) == 0) { return; }

            // Clearing first means every expansion reloads the children from the database.
            s.Items.Clear();
            foreach (var item in folders)
            {
                var tmpItem = new NoteFolderTreeViewItem
                {
                    Header = item.Name,
                    ChildCount = item.ChildCount,
                    IconPath = Application.Current.Resources["IconQN17"],
                    id = item.Id,
                    ItemType = NoteTreeViewType.Folder,
                    ContextMenu = this.Resources["FolderTreeViewItemMenu"] as ContextMenu
                };
                // Children of the root, whose id is null, get no ParentId.
                if (s.id.HasValue) tmpItem.ParentId = s.id.Value.ToString();
                tmpItem.Expanded += Folder_Expanded;
                tmpItem.Selected += Folder_Selected;
                tmpItem.Collapsed += Folder_Collapsed;
                if (item.HasChildFolder == true) //添加默认Loading
                {
                    tmpItem.HasChildFolder = true;
                    // The placeholder child makes the expander show, and it is replaced when the
                    // node is expanded.
                    tmpItem.Items.Add(new NoteLoadingTreeViewItem());
                }
                s.Items.Add(tmpItem);
            }
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public async void Logout()
        {
            // Browser instances are removed on a worker thread before any login data is cleared.
            await Task.Run(() => { CefSharpWrapper.RemoveAllCef(); });

            if (File.Exists(App.AutoLoginFile))
            {
                File.Delete(App.AutoLoginFile);
            }

            using (var QDB = new DataModels.QDB())
            {
                // The update has no filter, so Token and Password are blanked in every
                // LoginHistory row.
                QDB.LoginHistory.Update(p => new DataModels.LoginHistory
                {
                    Id = p.Id,
                    Token = String.Empty,
                    Password = String.Empty
                });
            }

            Services.MemCache.Logout();
            // The login window becomes the main window and is shown before this window closes.
            System.Windows.Application.Current.MainWindow = new Views.Wnds.LoginWnd();
            System.Windows.Application.Current.MainWindow.Show();

            // Both flags are set before Close, so they already hold when the closing code runs.
            this.isMustCloseMainWindow = true;
            this.isGoBackToLoginWnd = true;
            this.Close();
        }

        /// <summary>
        /// 当前用户在指定文件夹中的笔记（0为根目录）
        /// </summary>
        private List<DataModels.QNote> GetNotes_new(long folderId)
        {
            using (var context = new DataModels.QDB())
            {
                // Filters by MemCache.CurrentUser, so a user must be logged in. Folder 0 returns
                // the root's notes.
                return context.QNote.Where(x => x.FolderId == folderId && x.UserId == Services.MemCache.CurrentUser.UserId).ToList();
            }
        }

        /// <summary>
        /// 当前用户在指定文件夹中的子文件夹（0为根目录）
        /// </summary>
        private List<DataModels.QFolder> GetFolders_new(long folderId)
        {
            using (var context = new DataModels.QDB())
            {
                return context.QFolder.Where(x => x.ParentId == folderId && x.UserId == Services.MemCache.CurrentUser.UserId).ToList();
            }
        }

        /// <summary>
        /// 上级文件夹，不存在时为null
        /// </summary>
        private long? SearchParentFolder(long folderId)
        {
            using (var context = new DataModels.QDB())
            {
                // Returns null when no folder has this id, and 0 for a top-level folder.
                return context.QFolder.Where(x => x.Id == folderId).Select(x => (long?)x.ParentId).FirstOrDefault();
            }
        }

        /// <summary>
        /// 全屏编辑笔记
        /// </summary>
        private async void OpenScreenEditor(long id)
        {
            // The note is fetched through the web API, and when no detail comes back no window
            // opens.
            var detail = await new Services.WebAPI.GetNoteDetailItem { note_id = id.ToString() }.StartAsync();
            if (detail == null)
            {
                return;
            }
            var wnd = new FullScreenEditWnd();
            wnd.Show();
            // As FullScreenOpen: the note is filled into the window once it is on screen.
            await Task.Delay(400);
            // Uses the note's list item when the current list has it. Otherwise a minimal item is
            // built from the id and the fetched title.
            wnd.Editor.FillNote(detail.note, ListVM.FirstOrDefault(m => m.Id == id) ?? new MainListItemVM { Id = id, Title = detail.note.title }, false);
            wnd.Editor.CurrentNote.IsNoFullScreenEdit = false;
        }
    }
}
