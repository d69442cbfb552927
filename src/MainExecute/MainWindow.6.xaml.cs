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
using AsImpl = Q.MainExecute.Properties.Resources;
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
using Aspose.Words;

namespace Q.MainExecute
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 主页列表
        /// </summary>
        ObservableCollection<MainListItemVM> ListVM = new ObservableCollection<MainListItemVM>();

        /// <summary>
        /// 删除笔记
        /// </summary>
        /// <param name="isFolder"></param>
        /// <param name="id"></param>
        private async void DeleteNote(bool isFolder, long id, string folder_id)
        {
            //先删除界面
            foreach(MainListItemVM item in ListVM)
            {
                // The UI list is updated before the database so the note disappears at once; the
                // loop stops at the first match because removing from an ObservableCollection
                // while enumerating it would throw on the next step.
                if(item.Id == id)
                {
                    ListVM.Remove(item);
                    break;
                }
            }

            // The folder tree is refreshed before the local delete finishes, so its counts can
            // still reflect the rows that are about to be removed.
            RefreshFolderTree();
            // The database work runs on a pool thread; exceptions thrown inside it surface at this
            // await and, since the method is async void, are not returned to the caller.
            await System.Threading.Tasks.Task.Run(() =>
            {
                //再删除缓存或本地数据
                if (isFolder)
                {
                    using (QDB QDB = new QDB())
                    {
                        // Deleting a folder does not delete its notes; the next statement moves
                        // them to folder_id instead.
                        QDB.QFolder.Where(x => x.Id == id).Delete();
                        // Moved notes get a fresh UpdateAt and IsSave set to false so they are
                        // treated as changed. Convert.ToInt64 throws on a non-numeric folder_id
                        // and returns zero for null.
                        QDB.QNote.Where(x => x.FolderId == id).Set(x => x.FolderId, Convert.ToInt64(folder_id)).Set(x => x.UpdateAt, DateTime.Now).Set(x => x.IsSave, false).Update();
                    }
                }
                else
                {
                    using (QDB QDB = new QDB())
                    {
                        // A single note is removed by its local Id only; no other rows are
                        // touched.
                        QDB.QNote.Where(x => x.Id == id).Delete();
                    }
                }
            });
        }

        /// <summary>
        /// The Aspose licence is set before anything else so later Word exports run licensed.
        /// </summary>
        public MainWindow()
        {
            //Aspose验证
            new Aspose.Words.License().SetLicense(AsImpl.AsposeKey);

            InitializeComponent();

            // The window is disabled and hidden until loading and any unlock step are done.
            this.IsEnabled = false;
            this.Hide();

            // log4net reads its configuration from the working directory, not the executable's
            // folder, so starting the app from elsewhere changes which config and Log folder are
            // used.
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(Environment.CurrentDirectory + "\\log4net.config"));
            // The logger is created only after Configure so it picks up the configured appenders.
            _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

            // When the Log folder holds more than 1000 files, every file is deleted, not only the
            // oldest. Files still locked are skipped by the empty catch. GetFiles throws if the
            // folder does not exist.
            if (new System.IO.DirectoryInfo(Environment.CurrentDirectory + "\\Log").GetFiles().Length > 1000)
            {
                foreach (var item in new System.IO.DirectoryInfo(Environment.CurrentDirectory + "\\Log").GetFiles())
                {
                    try
                    {
                        item.Delete();
                    }
                    catch (Exception ex) { }
                }
            }

            // Binding and folder loading wait for Loaded so the named controls exist.
            this.Loaded += async delegate
            {
                // Both list views are bound to the same collection so they stay in step.
                NoteListBox.ItemsSource = ListVM;
                NoteListBox_Icon.ItemsSource = ListVM;

                txtNickName.Text = MemCache.CurrentUser.UserName;

                // The last selected folder and note from settings are reopened; a null folder id
                // opens the root notes list.
                OpenFolder(SingletonService<SettingService>.Current.LastSelectedFolderId, SingletonService<SettingService>.Current.LastSelectedNoteId);

                // The short delay lets the folder request and layout start before the lock screen
                // is shown.
                await System.Threading.Tasks.Task.Delay(50);

                //锁界面
                if (!string.IsNullOrEmpty(SingletonService<SettingService>.Current.LockPassword))
                {
                    // Null sender and args are passed because LockAppBtn_Click does not read them.
                    LockAppBtn_Click(null, null);

                    UnlockWnd.ShowUnlock();
                }

                //公告
                if (DateTime.Now > new DateTime(2018, 8, 15))
                {
                    // The notice page name is built from the window's Tag; a null Tag yields a
                    // name with nothing before ".html".
                    var notice_url = "http://notes.example/newnote/notice/" + this.Tag + ".html";
                    System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();

                    try
                    {
                        // Any failure to fetch or show the notice is swallowed so startup
                        // continues.
                        var notice = await httpClient.GetStringAsync(notice_url);
                        // The second argument is the display time passed to ShowErrorTip; 300000
                        // in milliseconds would be five minutes.
                        await WindowEx.ShowErrorTip(this, notice, 300000L);
                    }
                    catch (System.Net.Http.HttpRequestException hre) { }
                    catch (Exception ex) { }
                }
            };
        }

        /// <summary>
        /// 标签树选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tag_Selected(object sender, RoutedEventArgs e)
        {
            CurrentFolderId = null;
            // While the folder tree is being rebuilt, selection changes are left alone so
            // rebuilding does not trigger reselection.
            if (!IsRefreshFolders)
            {
                SetTreeViewItemSelected();
            }
            // Selecting a tag clears the current folder, so the list shows tag results only.
            CurrentTagId = ((NoteFolderTreeViewItem)TagRoot.SelectedItem).id;
            ListVM.Clear();

            HomePageLeftMenu.selectedMenu = HomePageLeftMenu.SelectedMenu.Tag;

            // The header of the selected folder item is sent with the tag id; this throws if
            // nothing in FolderRoot is selected.
            new GetTagItem((long)CurrentTagId, ((NoteFolderTreeViewItem)FolderRoot.SelectedItem).Header.ToString()).Request(this, (sender2, e2) =>
            {
                // The list is cleared again in the callback because the earlier Clear may be
                // followed by other additions before the reply arrives.
                ListVM.Clear();
                foreach (var item in e2.Data.notes)
                {
                    ListVM.Add(new MainListItemVM()
                    {
                        Id = item.id,
                        IsFolder = item.is_folder,
                        ParentId = item.folder_id,
                        Time = item.update_at,
                        CreateTime = item.create_at,
                        Summary = item.summary,
                        Title = item.title,
                        NoteSize = item.size,
                        HasAttment = item.is_attachment
                    });
                }
            });
        }

        /// <summary>
        /// 刷新笔记标签
        /// </summary>
        private void RefreshAllTag()
        {
            new GetAllTag().Request(this, GetAllTag_Callback);
        }
        private void GetAllTag_Callback(object sender, Services.TEventArgs<TagListItemModel> e)
        {
            // The tag tree is rebuilt from scratch each time; old items and their handlers are
            // discarded.
            TagRoot.Items.Clear();
            foreach (var item in e.Data.tags)
            {
                NoteFolderTreeViewItem NewItem = new NoteFolderTreeViewItem();
                NewItem.Header = item.name;
                NewItem.ChildCount = item.count.ToString();
                NewItem.IconPath = Application.Current.Resources["Icon_Tag"];
                NewItem.ItemType = NoteTreeViewType.Tag;
                NewItem.id = item.id;
                NewItem.ContextMenu = this.FindResource("FolderContextMenu") as ContextMenu;
                NewItem.Selected += Tag_Selected;
                TagRoot.Items.Add(NewItem);
            }

        }

        /// <summary>
        /// 刷新文件夹树
        /// </summary>
        public void RefreshFolderTree(long? folder_id = null)
        {
            new GetFoldersItem(folder_id).Request(this, GetFoldersItem_Callback);
        }
        /// <summary>
        /// 文件夹树绑定回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetFoldersItem_Callback(object sender, Services.TEventArgs<FoldersItemModel> e)
        {
            // IsRefreshFolders marks the rebuild so Tag_Selected and OpenFolderByPath can tell
            // tree changes from user clicks.
            IsRefreshFolders = true;

            // The folder id of the request picks the node to refill; null refills the root.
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

            // After a rebuild the previously current folder is reselected, since clearing the tree
            // drops the selection.
            if (CurrentFolderId != null)
            {
                SetFolderSelected(FolderRoot);
            }
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="defaultNoteId"></param>
        public void OpenFolder(long? folderId, long? defaultNoteId = null, Action action = null)
        {
            // Any full-screen editor is returned to normal edit mode before the list changes under
            // it.
            FullScreenEditorToEdit(rightEditGrid);

            CurrentFolderId = folderId;

            // The editor is marked as having no open file until the folder's notes arrive.
            rightEditGrid.IsOpenFile = false;

            rightEditGrid.IsLoading = true;

            new GetNoteList(folderId).Request(this, (snd, e) =>
            {
                rightEditGrid.IsLoading = false;
                HomePageLeftMenu.selectedMenu = HomePageLeftMenu.SelectedMenu.Note;
                var notes = e.Data.notes;

                // Index 0 sorts newest created first, 1 newest updated first, 2 title ascending
                // with culture-aware comparison; any other index keeps the server order.
                switch (comListSort.SelectedIndex)
                {
                    case 0:
                        notes.Sort((m, n) => n.create_at.CompareTo(m.create_at));
                        break;
                    case 1:
                        notes.Sort((m, n) => n.update_at.CompareTo(m.update_at));
                        break;
                    case 2:
                        notes.Sort((m, n) => string.Compare(m.title, n.title));
                        break;
                }

                //NoteListBox and NoteListBox_Icon Source
                NoteListLoading.Visibility = Visibility.Collapsed;
                // A new collection replaces ListVM here, so both list boxes must be rebound below;
                // anything holding the old instance, such as a pending DeleteNote loop, keeps
                // working on the previous list.
                ListVM = new ObservableCollection<MainListItemVM>();
                foreach (var item in notes)
                {
                    ListVM.Add(new MainListItemVM()
                    {
                        Id = item.id,
                        IsFolder = false,
                        ParentId = item.folder_id,
                        Time = item.create_at,
                        CreateTime = item.create_at,
                        Summary = item.summary,
                        Title = item.title,
                        NoteSize = item.size,
                        HasAttment = item.is_attachment
                    });
                }
                // Both views share one collection, so the rebinding must happen after ListVM is
                // refilled and for both boxes, or the icon view keeps showing the previous folder.
                NoteListBox.ItemsSource = ListVM;
                NoteListBox_Icon.ItemsSource = ListVM;
                
                rightEditGrid.folderId = CurrentFolderId;
                rightEditGrid.noteId = defaultNoteId;

                // A null folder means the root, whose name comes from the name_myNote resource
                // instead of the tree selection.
                if (folderId == null)
                {
                    tbFolderName.Text = Application.Current.Resources["name_myNote"].ToString();
                    rightEditGrid.FolderName = Application.Current.Resources["name_myNote"].ToString();
                }
                else
                {
                    // For a real folder the name is taken from the selected tree item, which must
                    // already be selected before this callback runs.
                    tbFolderName.Text = ((NoteFolderTreeViewItem)FolderRoot.SelectedItem).Header.ToString();
                    rightEditGrid.FolderName = ((NoteFolderTreeViewItem)FolderRoot.SelectedItem).Header.ToString();
                }

                // Tags are reloaded after every folder open so their counts follow the current
                // data.
                RefreshAllTag();

                if(action != null)
                    action();
            });
        }

        /// <summary>
        /// 通过路径打开文件夹
        /// </summary>
        /// <param name="pathList"></param>
        /// <param name="beginItem"></param>
        private void OpenFolderByPath(List<long> pathList, TreeViewItem beginItem, Action action = null)
        {
            TreeViewItem currentItem;
            long folderId;
            if (pathList.Count > 0)
            {
                currentItem = beginItem;

                IsRefreshFolders = true;

                // pathList is consumed from its end, so it must be ordered from leaf to root; it
                // is modified in place.
                folderId = pathList[pathList.Count - 1];

                pathList.RemoveAt(pathList.Count - 1);

                for (int i = 0; i < currentItem.Items.Count; i++)
                {
                    var header = currentItem.Items[i];

                    // Meeting the loading placeholder expands the node, waits until children
                    // appear, then restarts the scan at index 0.
                    if (header.GetType() == typeof(NoteLoadingTreeViewItem))
                    {
                        currentItem.IsExpanded = true;
                        while (((NoteFolderTreeViewItem)currentItem.Items[0]).ItemsSource == null) ;
                        // Setting i to -1 makes the loop's increment restart at the first child.
                        i = -1;
                        continue;
                    }

                    if (((NoteFolderTreeViewItem)header).id == folderId)
                    {
                        ((NoteFolderTreeViewItem)header).IsSelected = true;
                        ((NoteFolderTreeViewItem)header).IsExpanded = true;
                        IsRefreshFolders = false;
                        // When the last id is matched the method returns without running action.
                        if (pathList.Count == 0)
                        {
                            return;
                        }
                        OpenFolderByPath(pathList, ((NoteFolderTreeViewItem)header), action);

                        break;
                    }
                }

            }

            // action runs only once the whole path is used up, or when pathList starts empty.
            if (pathList.Count == 0 && action != null)
            {
                action();
            }

        }


        /// <summary>
        /// 提取笔记全文
        /// </summary>
        /// <returns></returns>
        public List<NoteItem> ExtractNote(CloudUploadData data, bool IsOnlyExtractSync, List<long> idsTemp = null)
        {
            var notes = new List<NoteItem>();
            List<DataModels.QNote> noteEntities;

            using (var QDB = new DataModels.QDB())
            {
                if (IsOnlyExtractSync)
                {
                    // Only live, non-folder notes of the current user that are cloud-enabled and
                    // either already uploaded or changed are extracted.
                    noteEntities = QDB.QNote.Where(x => x.Deleted == false && x.IsFolder == false && (x.IsUploaded == (byte)EnumIsUploaded.Load || x.IsChanged == true) && x.IsSaveCloud == true && x.UserId == MemCache.CurrentUser.UserId).ToList();
                }
                else
                {
                    // An empty or null id list falls back to all matching notes instead of none.
                    if (idsTemp != null && idsTemp.Count > 0)
                    {
                        noteEntities = QDB.QNote.Where(x => x.Deleted == false && x.IsFolder == false && (x.IsUploaded == (byte)EnumIsUploaded.Load || x.IsChanged == true) && x.IsSaveCloud == true && idsTemp.Contains(x.Id) && x.UserId == MemCache.CurrentUser.UserId).ToList();
                    }
                    else
                    {
                        noteEntities = QDB.QNote.Where(x => x.Deleted == false && x.IsFolder == false && (x.IsUploaded == (byte)EnumIsUploaded.Load || x.IsChanged == true) && x.IsSaveCloud == true && x.UserId == MemCache.CurrentUser.UserId).ToList();
                    }
                }


                foreach (var noteEntity in noteEntities)
                {
                    try
                    {
                        string html;
                        try
                        {
                            // A note whose HTML cannot be produced is still sent, with html set to
                            // null.
                            html = Q.MainExecute.Services.Ex.TextBoxEx.GetHtmlNote(noteEntity.Content);
                        }
                        catch
                        {
                            html = null;
                        }
                        // Notes that fail to convert, for example on invalid image JSON, are
                        // skipped silently by the outer catch.
                        notes.Add(new NoteItem()
                        {
                            id = (EnumIsUploaded)noteEntity.IsUploaded == EnumIsUploaded.Load ? noteEntity.CloudId : null,
                            local_id = noteEntity.Id,
                            image_resource_pack = noteEntity.ImageResourcePack.IsNullOrEmpty() ? null : JObject.Parse(noteEntity.ImageResourcePack),
                            html = html,
                            create_at = Tools.ConvertDateTimeInt(noteEntity.CreateAt),
                            deleted = noteEntity.Deleted,
                            finger = Tools.TokenCreate(noteEntity.CreateAt, noteEntity.UpdateAt, noteEntity.Id, (EnumIsUploaded)noteEntity.IsUploaded == EnumIsUploaded.Load ? noteEntity.CloudId : null),
                            folder_id = noteEntity.FolderId,
                            height = noteEntity.Height,
                            local_path = noteEntity.LocalPath,
                            tags = new List<string>(0),
                            title = noteEntity.Title,
                            summary = noteEntity.Summary,
                            update_at = Tools.ConvertDateTimeInt(noteEntity.UpdateAt),
                            width = noteEntity.Width
                        });
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            return notes;
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogoutClick(object sender, RoutedEventArgs e)
        {

            if (File.Exists(App.AutoLoginFile))
            {
                File.Delete(App.AutoLoginFile);
            }

            using (var QDB = new DataModels.QDB())
            {
                // Tokens and passwords are cleared for every login history row, not only the
                // current user.
                QDB.LoginHistory.Update(p => new DataModels.LoginHistory
                {
                    Id = p.Id,
                    Token = String.Empty,
                    Password = String.Empty
                });
            }

            new LoginWnd().ShowDialog();
        }

        /// <summary>
        /// 按最新修改时间排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSortByEdit(object sender, RoutedEventArgs e)
        {
            // This handler orders by CreateTime although it is named for edits.
            IEnumerable<MainListItemVM> ndata = ListVM.OrderByDescending(m => m.CreateTime);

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
            // This handler orders by Time although it is named for creation.
            IEnumerable<MainListItemVM> ndata = ListVM.OrderByDescending(m => m.Time);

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
            if (folderTreeList == null)
            {
                folderTreeList = new List<long>();
            }

            using (var QDB = new QDB())
            {
                while (true)
                {
                    // Walks up through ParentId until a folder id has no row, collecting ancestors
                    // from nearest to root; the starting id itself is not added. A cycle in
                    // ParentId would loop forever.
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
        /// 窗体移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTitlebarDrag(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                if (e.ClickCount == 2)
                {
                    if (WindowState == WindowState.Maximized)
                    {
                        MaxBtn.Tag = this.FindResource("MaxWndIcon");
                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        MaxBtn.Tag = this.FindResource("RecoverIcon");
                        Application.Current.MainWindow.WindowState = WindowState.Maximized;
                    }
                }
                else
                {
                    Application.Current.MainWindow.DragMove();
                }
            }
        }

        /// <summary>
        /// 全屏按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFullScreen(object sender, RoutedEventArgs e)
        {
            // The button's Tag tracks the current state, so it must be kept in step with
            // WindowState.
            if (MaxBtn.Tag.ToString() != "MaxWndIcon")
            {
                MaxBtn.Tag = this.FindResource("MaxWndIcon");
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }
            else
            {
                MaxBtn.Tag = this.FindResource("RecoverIcon");
                Application.Current.MainWindow.WindowState = WindowState.Maximized;
            }
        }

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
            // Environment.Exit ends the process at once, without normal window closing.
            Environment.Exit(0);
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnMenuPrintClick(object sender, RoutedEventArgs e)
        {
            // The delay lets the menu close before printing starts.
            await Task.Delay(500);
            rightEditGrid.PrintNote_Click(null, null);
        }

        /// <summary>
        /// 导出笔记HTML
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuExportHtmlClick(object sender, RoutedEventArgs e)
        {
            rightEditGrid.SaveHtml(sender, e);
        }

        /// <summary>
        /// 导出笔记Txt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuExportTxtClick(object sender, RoutedEventArgs e)
        {
            rightEditGrid.SaveTextToDesktop();
        }

        /// <summary>
        /// 导出笔记Markdown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuExportMarkdown(object sender, RoutedEventArgs e)
        {
            rightEditGrid.SaveMarkdownToDesktop();
        }

        /// <summary>
        /// 导出笔记Word
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuExportWordClick(object sender, RoutedEventArgs e)
        {
            rightEditGrid.SaveWordToDesktop();
        }

        /// <summary>
        /// 关于
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuAboutClick(object sender, RoutedEventArgs e)
        {
            new AboutWnd().ShowAbout();
        }

        /// <summary>
        /// 反馈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuFeedbackClick(object sender, RoutedEventArgs e)
        {
            new WebQAWnd().ShowDialog();
        }

        /// <summary>
        /// 同步数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuUploadClick(object sender, RoutedEventArgs e)
        {
            if (MemCache.CurrentUser == null)
            {
                WindowEx.ShowWarnTip(this, AsImpl.TS_LoginPlease);
                return;
            }
            // Files are synced before notes; both calls start only when a user is logged in.
            SyncFiles();
            SyncNotes();
        }

        /// <summary>
        /// 账户设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuAccountManageClick(object sender, RoutedEventArgs e)
        {
            new AccountSettingWnd().ShowDialog();
        }

        /// <summary>
        /// 常规设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuSettingClick(object sender, RoutedEventArgs e)
        {
            new DefaultSettingWnd().ShowDialog();
        }

        /// <summary>
        /// 在线帮助
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuHelpClick(object sender, RoutedEventArgs e)
        {
            new HelpWnd().ShowDialog();
        }

        /// <summary>
        /// 清理软件更改记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuSwUpdateClick(object sender, RoutedEventArgs e)
        {
            new SWUpdateWnd().ShowDialog();
        }

        /// <summary>
        /// 调出升级页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuUpdateClick(object sender, RoutedEventArgs e)
        {
            new UpdateWnd().ShowDialog();
        }

        /// <summary>
        /// 锁定应用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void LockAppBtn_Click(object sender, RoutedEventArgs e)
        {
            // Locking needs a lock password; without one only a tip is shown.
            if (string.IsNullOrEmpty(SingletonService<SettingService>.Current.LockPassword))
            {
                this.Invoke(() => WindowEx.ShowErrorTip(this, AsImpl.TS_SetLockPasswordFirst));
                return;
            }

            Logout();

            new LoginWnd().ShowLogin();
        }

        /// <summary>
        /// 笔记扫描
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scanNoteBtn_Click(object sender, RoutedEventArgs e)
        {
            SweepWnd sweepWnd = new SweepWnd();
            sweepWnd.ShowDialog();

            // After scanning, the current folder is reloaded so new notes appear.
            OpenFolder(CurrentFolderId, SingletonService<SettingService>.Current.LastSelectedNoteId);
        }

        /// <summary>
        /// 文件同步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void syncFileBtn_Click(object sender, RoutedEventArgs e)
        {
            FileSyncWnd fileSyncWnd = new FileSyncWnd();
            fileSyncWnd.ShowDialog();
        }
        #endregion
    }
    #region Vm

    internal class Folder : INotifyPropertyChanged
    {
        public string Name { get; set; }

        public long Id { get; set; }

        public long Folder_id { get; set; }

        public Visibility ItemVisibility { get; set; } = Visibility.Visible;
        public event PropertyChangedEventHandler PropertyChanged;
    }
    #endregion
}
