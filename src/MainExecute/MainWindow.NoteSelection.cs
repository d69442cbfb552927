/*
 * Folder-tree, list and note-detail handling for the main window. User actions build request
 * objects (GetFoldersItem, CreateFolderItem, GetNoteDetailItem, DeleteNoteItem, DeleteTrashItem),
 * subscribe to their Complated/Errored events and call Start(). The result handlers write to the
 * local QDB database and then update the tree, the list or the right edit pane. Widget changes in
 * GetNoteDetail_Complated, Item_ComplatedNote and the folder refresh run through
 * Dispatcher.Invoke. Selection state kept in CurrentNote, CurrentSelectNoteId and CurrentId is set
 * by the selection and full-screen handlers, and the detail reply checks it before filling the
 * pane.
 */
using LinqToDB;
using log4net;
using Newtonsoft.Json;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Views.UCs;
using Q.MainExecute.Views.Wnds;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Q.MainExecute
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 刷新目录树
        /// </summary>
        /// <param name="treeViewItem">要刷新的目录，null表示所有目录</param>
        private void RefreshFolderTree(NoteFolderTreeViewItem treeViewItem)
        {
            // A null argument refreshes from FolderRoot, so callers without a known parent node
            // still get a reload.
            if (treeViewItem == null)
            {
                treeViewItem = FolderRoot;
            }

            GetFoldersItem getFolders = new GetFoldersItem()
            {
                folder_id = treeViewItem.id.ToString(),
                ParentItem = treeViewItem
            };
            // The callback is wrapped in Dispatcher.Invoke so that GetFoldersItem_Callback runs on
            // the window's dispatcher thread and can touch tree items.
            getFolders.Complated += (s, e) => Dispatcher.Invoke(() => GetFoldersItem_Callback(s, e));
            getFolders.Start();
        }

        /// <summary>
        /// 新建目录
        /// </summary>
        private void AddNewFolder_Click(object sender, RoutedEventArgs e)
        {
            NewFolderWnd newFolder = new NewFolderWnd();
            newFolder.Owner = this;
            // ShowDialog returns bool?, and a null result is treated the same as Cancel, so no
            // request is sent.
            if(newFolder.ShowDialog() ?? false)
            {
                // With pid null the folder is created at top level; that holds unless a
                // folder-type node is selected below.
                CreateFolderItem createFolder = new CreateFolderItem()
                {
                    name = newFolder.FolderName,
                    pid = null
                };
                // A tag or recycle-bin node leaves pid and Parent null, so the folder goes to top
                // level and the later refresh starts from FolderRoot.
                if (this.MainTreeView.SelectedItem is NoteFolderTreeViewItem item && item.ItemType == NoteTreeViewType.Folder)
                {
                    // A folder node whose id is null also yields a null pid, giving a top-level
                    // folder.
                    createFolder.pid = item.id?.ToString();
                    createFolder.Parent = item;
                }
                createFolder.Complated += NewFolderItem_Complated;
                createFolder.Errored += this.NewFolderItem_Errored;
                createFolder.Start();
            }
        }

        private void NewFolderItem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
        }

        private void NewFolderItem_Complated(object sender, TEventArgs<CreateFolderResult> e)
        {
            using (var db = new DataModels.QDB())
            {
                // The local row mirrors the server reply. A null pid becomes ParentId 0, otherwise
                // the pid string is parsed back to long (e.g. "42" gives 42). Deep is fixed at 0
                // and UpdateAt copies create_at.
                db.QFolder.Insert(() => new DataModels.QFolder
                {
                    CreateAt = e.Data.folder.create_at.ToDateTime(),
                    Id = e.Data.folder.id,
                    Name = e.Data.folder.name,
                    ParentId = (sender as CreateFolderItem).pid == null ? 0 : long.Parse((sender as CreateFolderItem).pid),
                    UserId = MemCache.CurrentUser.UserId,
                    Deep = 0,
                    UpdateAt = e.Data.folder.create_at.ToDateTime()
                });
            }
            // Parent is null for top-level folders, which RefreshFolderTree maps to FolderRoot.
            this.RefreshFolderTree((sender as CreateFolderItem).Parent);
        }

        /// <summary>
        /// 基础按钮按下事件(标签...)
        /// </summary>
        private void AddBaseBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no NoteFolderTreeViewItem selected, or an ItemType not listed below, both menu
            // items keep whatever enabled state they had last time.
            if (this.MainTreeView.SelectedItem is NoteFolderTreeViewItem item)
            {
                switch (item.ItemType)
                {
                    case NoteTreeViewType.Tag:
                        this.AddNewNoteMenuItem.IsEnabled = true;
                        this.AddNewFolderMenuItem.IsEnabled = false;
                        break;
                    case NoteTreeViewType.Folder:
                        // A folder node without an id cannot take a new note but can still take a
                        // subfolder.
                        this.AddNewNoteMenuItem.IsEnabled = item.id != null;
                        this.AddNewFolderMenuItem.IsEnabled = true;
                        break;
                    case NoteTreeViewType.Del:
                        this.AddNewNoteMenuItem.IsEnabled = false;
                        this.AddNewFolderMenuItem.IsEnabled = false;
                        break;
                }
            }

            (sender as Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// 下方按钮按下事件
        /// </summary>
        private void MenuBtn_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// 鼠标双击事件
        /// </summary>
        private void NoteListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The selected note opens in the full-screen editor, as its list menu does.
            if ((sender as ListBox).SelectedItem is MainListItemVM item && !item.IsFolder)
            {
                // Folders are excluded by the check above; only a note id reaches the full-screen
                // editor.
                OpenScreenEditor(item.Id);
            }
        }

        /// <summary>
        /// 用户信息的下拉箭头按钮事件
        /// </summary>
        private void UserInfoDownBtn_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// 右侧列表框选项改变事件
        /// </summary>
        private void NoteListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler does nothing while IsChangingSelection is true.
            if (IsChangingSelection) return;
            this.IsChangingSelection = true;
            this.IsChangingSelection = false;
            ListBox listBox = sender as ListBox;
            // The pane is hidden on every change and is shown again only when
            // GetNoteDetail_Complated accepts a reply.
            this.rightEditGrid.Visibility = Visibility.Hidden;
            // SelectedIndex -1 means nothing is selected. The handler never reads its event args,
            // so Item_ComplatedNote can call it with null and land here.
            if (listBox.SelectedIndex == -1)
            {
                this.CurrentSelectNoteId = null;
                this.CurrentNote = null;
                return;
            }
            var selectItem = listBox.SelectedItem as MainListItemVM;
            // Selecting a folder row returns early and leaves the previous CurrentNote in place.
            if (selectItem.IsFolder)
                return;
            // A note whose IsNoFullScreenEdit is false clears the current note and leaves the pane
            // hidden.
            if (!selectItem.IsNoFullScreenEdit)
            {
                this.CurrentSelectNoteId = null;
                this.CurrentNote = null;
                return;
            }
            // These ids are set before OpenCurrentNote, which reads CurrentNote, and before the
            // reply handler compares against it.
            this.CurrentSelectNoteId = selectItem.Id.ToString();
            this.CurrentNote = selectItem;
            this.CurrentId = selectItem.Id.ToString();

            OpenCurrentNote();
        }

        /// <summary>
        /// 打开当前选择的笔记
        /// </summary>
        private void OpenCurrentNote()
        {
            // The note_id stored on the request is what GetNoteDetail_Complated later matches
            // against CurrentNote to detect stale replies.
            GetNoteDetailItem item = new GetNoteDetailItem()
            {
                note_id = this.CurrentNote.Id.ToString()
            };
            this.NoteDetailLoading.Visibility = Visibility.Visible;
            item.Complated += GetNoteDetail_Complated;
            item.Start();

            // The flag is set once the request has started, so later selections of this note pass
            // the IsNoFullScreenEdit check in NoteListBox_SelectionChanged.
            this.CurrentNote.IsNoFullScreenEdit = true;
        }

        private void GetNoteDetail_Complated(object sender, TEventArgs<NoteDetailItemModel> e)
        {
            // A detail request can finish after the user has moved to another note or cleared the
            // selection; a reply whose note_id no longer matches the current note is dropped so it
            // cannot overwrite the pane.
            if (this.CurrentNote == null || this.CurrentNote.Id.ToString() != (sender as GetNoteDetailItem).note_id)
                return;
            // Saving happens only after the stale-reply check, so only the reply for the note
            // still selected is written locally.
            this.SaveNoteDetail(e);

            if (e.Data.note.attachments.Count > 0)
            {
                using (var db = new DataModels.QDB())
                {
                    // Attachment ids are gathered into a list so that the query below can use
                    // Contains.
                    List<long> attIds = new List<long>();
                    foreach (var item in e.Data.note.attachments)
                    {
                        attIds.Add(item.id);
                    }
                    // Only local attachment rows with a non-empty Filename are read. The query is
                    // deferred and runs in the foreach, so it must stay inside the using block.
                    var items = db.QNoteAttachment.Where(m => attIds.Contains(m.Id) && !string.IsNullOrEmpty(m.Filename)).Select(m => new { m.Digest, m.Filename });
                    foreach (var item in items)
                    {
                        // Matching is by digest, not id. For example, a local row with digest "d1"
                        // sets LocalFilePath on every reply attachment whose digest is "d1".
                        foreach (var att in e.Data.note.attachments)
                        {
                            if (att.digest == item.Digest)
                                att.LocalFilePath = item.Filename;
                        }
                    }
                }
            }

            // Widget updates are marshalled to the window's dispatcher thread.
            this.Dispatcher.Invoke(() =>
            {
                this.IconToList();
                if (e.Data.note.is_markdown ?? false)
                {
                    this.rightEditGrid.FillNote(e.Data.note, this.CurrentNote);
                }
                else
                {
                    this.rightEditGrid.FillNote(e.Data.note, this.CurrentNote);
                }
                // The spinner shown by OpenCurrentNote is hidden only here, when the pane becomes
                // visible.
                this.NoteDetailLoading.Visibility = Visibility.Hidden;
                this.rightEditGrid.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// 将笔记详情存入本地库
        /// </summary>
        private void SaveNoteDetail(TEventArgs<NoteDetailItemModel> e)
        {
            var note = e.Data.note;
            // A note in the recycle bin is not kept in the lists.
            if (note.trash != 0)
            {
                // Trashed notes are not written to QNote or QNoteDetail.
                return;
            }
            using (var db = new DataModels.QDB())
            {
                // The list row and the content row are written separately with the same Id.
                // InsertOrReplace overwrites an existing row, so repeated opens refresh rather
                // than duplicate. IsAttachment is true when the reply lists at least one
                // attachment.
                db.InsertOrReplace(new DataModels.QNote { Id = note.id, FolderId = note.folder_id, Title = note.title, Summary = note.summary, ContentDigest = note.content_digest, Size = note.size, CreateAt = note.create_at, UpdateAt = note.update_at, IsAttachment = note.attachments.Count != 0, UserId = MemCache.CurrentUser.UserId });
                db.InsertOrReplace(new DataModels.QNoteDetail { Id = note.id, Content = note.content, UserId = MemCache.CurrentUser.UserId });
            }
        }

        /// <summary>
        /// 修改标签名
        /// </summary>
        private void ChangeFolderName_Click(object sender, RoutedEventArgs e)
        {
            ChangeFolderNameWnd window = new ChangeFolderNameWnd();
            // The folder right-clicked in the tree, which its menu has selected.
            window.FolderId = (this.MainTreeView.SelectedItem as NoteFolderTreeViewItem)?.id?.ToString();
            // A header that is not a string leaves FolderName null.
            window.FolderName = (this.MainTreeView.SelectedItem as TreeViewItem)?.Header as string;
            window.Owner = this;
            // On OK only the tree node's Header is changed here; nothing in this method writes the
            // new name locally.
            if (window.ShowDialog() ?? false)
            {
                (this.MainTreeView.SelectedItem as TreeViewItem).Header = window.FolderName;
            }
        }

        /// <summary>
        /// 全屏编辑器进入编辑
        /// </summary>
        private void FullScreenEditorToEdit(object sender, EventArgs e)
        {
            // The sender is the list item itself, not a control. CurrentId is not updated on this
            // path, unlike a list selection.
            this.CurrentNote = (sender as MainListItemVM);
            this.CurrentSelectNoteId = this.CurrentNote.Id.ToString();

            // The pane's pending changes are saved by FillNote when the note chosen in full-screen
            // mode is opened in it.
            OpenCurrentNote();
        }

        /// <summary>
        /// 删除笔记
        /// </summary>
        /// <param name="id">笔记ID</param>
        /// <param name="isReadOnly">是否为只读笔记</param>
        public void DelNote(long id, bool isReadOnly)
        {
            if (isReadOnly)
            {
                // Read-only notes go through the trash-delete request, whose two Complated
                // handlers run in the order they were added.
                DeleteTrashItem delete = new DeleteTrashItem()
                {
                    note_id = id.ToString()
                };
                delete.Complated += DeleteTrashItem_Complated;
                delete.Complated += DelTrashItem;
                delete.Errored += DeleteItem_Errored;
                delete.Start();
            }
            else
            {
                // Other notes use the normal delete request, handled by Item_ComplatedNote.
                DeleteNoteItem deleteNote = new DeleteNoteItem()
                {
                    note_id = id.ToString()
                };
                deleteNote.Complated += Item_ComplatedNote;
                deleteNote.Errored += DeleteItem_Errored;
                deleteNote.Start();
            }
        }

        private void DeleteItem_Errored(object sender, TEventArgs<string> e)
        {
            WindowEx.ShowErrorTip(this, e.Data);
        }

        /// <summary>
        /// Returns false when the recycle-bin root is selected, or when TagRoot is expanded and one
        /// of its direct children is selected. Otherwise, including when TagRoot itself is
        /// selected, it returns true.
        /// </summary>
        private bool IsSelectedFolderNote()
        {
            if (this.RecyRoot.IsSelected)
                return false;
            else if (this.TagRoot.IsExpanded)
            {
                // Tag children are inspected only while TagRoot is expanded.
                foreach (TreeViewItem item in this.TagRoot.Items)
                {
                    if (item.IsSelected)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 删除笔记完成
        /// </summary>
        private void Item_ComplatedNote(object sender, TEventArgs<ResultModelBase> e)
        {
            // A parentId of 0 stands for "note not found locally", and the tree lookup below then
            // falls back to FolderRoot.
            long parentId = 0;
            long noteCount = 0;
            using (var db = new DataModels.QDB())
            {
                // The folder id is read before the row is deleted, because it is needed for the
                // count and the tree node afterwards.
                parentId = db.QNote.Where(m => m.Id.ToString() == (sender as DeleteNoteItem).note_id).FirstOrDefault() == null ? 0 : db.QNote.Where(m => m.Id.ToString() == (sender as DeleteNoteItem).note_id).First().FolderId;
                db.QNote.Where(m => m.Id.ToString() == (sender as DeleteNoteItem).note_id).Delete();
                // This counts the notes left in that folder after the delete, e.g. 5 before
                // deleting gives 4.
                noteCount = db.QNote.Where(m => m.FolderId == parentId).Select(m => m.Id).Count();
            }
            this.Dispatcher.Invoke(() =>
            {
                //列表移除
                var view = CollectionViewSource.GetDefaultView(this.NoteListBox.ItemsSource);
                // The deleted note is hidden through the default view's filter rather than removed
                // from the source; the earlier filter is kept, so every deleted id stays hidden.
                var oldFilter = view.Filter;
                // Each delete wraps the previous filter, so after deleting ids 7 and 9 both stay
                // hidden. The source collection still holds them.
                view.Filter = m =>
                {
                    if ((m as MainListItemVM).Id.ToString() == (sender as DeleteNoteItem).note_id)
                        return false;
                    return oldFilter == null || oldFilter(m);
                };

                //树控件操作
                NoteFolderTreeViewItem treeViewItem = GetTreeViewItem(this.FolderRoot, parentId) ?? this.FolderRoot;
                // The tree label shows the local count from the database, not a count of the list
                // items.
                treeViewItem.ChildCount = noteCount.ToString();
                if (treeViewItem.IsSelected)
                {
                    // When the affected folder is selected, the list selection is cleared. The
                    // handler is then called directly so that SelectedIndex -1 clears CurrentNote
                    // and CurrentSelectNoteId.
                    this.NoteListBox.SelectedItem = null;
                    this.NoteListBox_SelectionChanged(this.NoteListBox, null);
                }
            });
        }

        /// <summary>
        /// 查找指定ID的目录节点
        /// </summary>
        /// <param name="parent">开始查找的目录</param>
        /// <param name="parentId">目录ID</param>
        private NoteFolderTreeViewItem GetTreeViewItem(NoteFolderTreeViewItem parent, long parentId)
        {
            // The search is depth-first in tree order and returns the first node whose id equals
            // parentId. Children that are not NoteFolderTreeViewItem are skipped along with their
            // subtrees.
            foreach (TreeViewItem child in parent.Items)
            {
                if (child is NoteFolderTreeViewItem folderItem)
                {
                    if (folderItem.id == parentId)
                        return folderItem;
                    if (folderItem.HasItems)
                    {
                        NoteFolderTreeViewItem found = GetTreeViewItem(folderItem, parentId);
                        if (found != null)
                            return found;
                    }
                }
            }
            // Null means no node under parent matched, for which Item_ComplatedNote substitutes
            // FolderRoot.
            return null;
        }
    }
}
