using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Newtonsoft.Json;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using System.ComponentModel;
using Q.MainExecute.Services.RichText;
using Q.MainExecute.Views.UCs;
using Q.MainExecute.Views.Wins;
using Q.MainExecute.Views.Wnds;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Q.MainExecute.Models.APIResult;
using System.Collections.ObjectModel;
using CefSharp;
using Newtonsoft.Json.Linq;
using Q.MainExecute.Models.WebViewInJs;
using DataModels;
using LinqToDB.Data;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Views;
using Q.MainExecute.Views.Helper;
using Q.MainExecute.Views.UCs.Favor;
using System.Timers;

namespace Q.MainExecute
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public MainWindow()
        {
            SyncShowTimer = new System.Timers.Timer();
            InitializeComponent();
            GetUpgradeItem upg = new GetUpgradeItem();
            upg.Complated += delegate (object sender, TEventArgs<ClientVersionModel> e)
            {
                if (e.Data.needs_upgrade == 1)
                {
                    if (e.Data.below_client_version > ConstantsService.current.ClientVersion)
                    {
                        //需要强制升级
                        ForceUpgradeWnd ForceUpgrade = new ForceUpgradeWnd();
                        if (ForceUpgrade.ShowDialog() == true)
                        {
                            //强制升级
                            File.Move(ConstantsService.current.UpdateTempFilePath, ConstantsService.current.UpdateFileName);
                            Process.Start(ConstantsService.current.UpdateFileName);
                            System.Windows.Application.Current.Shutdown();
                        }
                        else
                        {
                            System.Windows.Application.Current.Shutdown();
                            if (File.Exists(ConstantsService.current.UpdateTempFilePath))
                            {
                                File.Delete(ConstantsService.current.UpdateTempFilePath);
                            }
                        }
                    }
                    else
                    {
                        //非强制升级
                        UpgradeWnd Upgrade = new UpgradeWnd();
                        if (Upgrade.ShowDialog() == true)
                        {
                            File.Move(ConstantsService.current.UpdateTempFilePath, ConstantsService.current.UpdateFileName);
                            Process.Start(ConstantsService.current.UpdateFileName);
                            System.Windows.Application.Current.Shutdown();
                        }
                        else
                        {
                            System.Windows.Application.Current.Shutdown();
                            if (File.Exists(ConstantsService.current.UpdateTempFilePath))
                            {
                                File.Delete(ConstantsService.current.UpdateTempFilePath);
                            }
                        }
                    }
                }
            };
            upg.Start();
            WindowEx.AddWindowBorderNoneToResize(this);
            InitTray(); //初始化系统托盘
            Loaded += MainWindow_Loaded;
            StateChanged += MainWindow_StateChanged;
            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;
            SettingService.ReloadSetting();
            SettingService.Current.SyncSettingChanged += Current_SyncSettingChanged;
            if (!SyncService.Current.IsFirst)
            {
                SyncService.Current.Sync();
                SyncService.Current.SyncComplated += Current_SyncComplated;
                SyncService.Current.SyncBegin += Current_SyncBegin;
            }
            else
            {
                RightEditGridName.Visibility = Visibility.Visible;
                importMenu.IsEnabled = true;
            }
            LockTimer = new System.Timers.Timer(1000);
            LockTimer.Elapsed += LockTimer_Elapsed;
            LockTimer.Start();
        }

        internal void Unselect(long id)
        {
            int idx = -1;
            int i = 0;
            foreach (var item in ListVM)
            {
                if (item.Id == id)
                {
                    idx = i;
                    break;
                }
                i++;
            }
            if (NoteListBox.Visibility == Visibility.Visible)
            {
                if (idx == NoteListBox.SelectedIndex)
                {
                    rr = true;
                    NoteListBox.SelectedIndex = -1;
                    rr = false;
                }
            }
        }

        /// <summary>
        /// 同步开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Current_SyncBegin(object sender, EventArgs e)
        {
            SyncService.Current.SyncBegin -= Current_SyncBegin;
            SyncShowTimer.Interval = 50;
            SyncShowTimer.Elapsed += SyncShowTimer_Tick;
            SyncShowTimer.Start();
            UpdateSyncInfo();
        }

        private void UpdateSyncInfo()
        {
            Dispatcher.Invoke(() =>
            {
                if (SyncService.Current.SyncStatus == SyncStatus.Syncing)
                {
                    if (SyncService.Current.IsFirst)
                    {
                        FirstSyncShow.Visibility = SyncShowText2.Visibility = Visibility.Visible;
                        SyncShowText.Visibility = SyncProgress.Visibility = Visibility.Hidden;
                        rightEditGrid.Visibility = Visibility.Hidden;
                        importMenu.IsEnabled = false;
                    }
                    else
                    {
                        SyncShowText.Text = $"正在同步 {SyncService.Current.SyncedCount}/{SyncService.Current.SyncTotalCount} 条数据";
                        SyncProgress.Value = SyncService.Current.SyncedCount;
                        SyncProgress.Maximum = SyncService.Current.SyncTotalCount;
                    }
                }
                else if (SyncService.Current.SyncStatus == SyncStatus.Unlogin)
                {
                    SyncShowText.Text = $"未登录";
                }
                else if (SyncService.Current.SyncStatus == SyncStatus.NeedUpgrade)
                {
                    SyncShowText.Text = $"存在更新，点此下载";
                }
                else if (SyncService.Current.SyncStatus == SyncStatus.Unconnected)
                {
                }
                else
                {
                    SyncShowText.Text = $"连接失败，点此重试";
                }
            });
        }

        internal void CloseM()
        {
            isMustCloseMainWindow = true;
            Close();
        }

        /// <summary>
        /// 同步结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Current_SyncComplated(object sender, EventArgs e)
        {
            SyncService.Current.SyncComplated -= Current_SyncComplated;
            SyncShowTimer.Stop();
            Dispatcher.Invoke(() =>
            {
                if (SyncService.Current.IsFirst)
                {
                    SyncService.Current.IsFirst = false;
                    RightEditGridName.Visibility = Visibility.Visible;
                    Load(true);
                    importMenu.IsEnabled = true;
                }

                if (SyncService.Current.SyncStatus == SyncStatus.Syncing)
                {
                    FirstSyncShow.Visibility = SyncShowText2.Visibility = Visibility.Hidden;
                    SyncShowText.Visibility = SyncProgress.Visibility = Visibility.Hidden;
                    rightEditGrid.Visibility = Visibility.Visible;
                }
                else if (SyncService.Current.SyncStatus == SyncStatus.Unconnected)
                {
                    SyncShowText.Text = $"未连接";
                }
                else if (SyncService.Current.SyncStatus == SyncStatus.Unlogin)
                {
                    SyncShowText.Text = $"未登录";
                }
                else if (SyncService.Current.SyncStatus == SyncStatus.NeedUpgrade)
                {
                    SyncShowText.Text = $"存在更新，点此下载";
                }
                else
                {
                    SyncProgress.Visibility = Visibility.Hidden;

                    SyncShowText.Text = $"同步成功 {SyncService.Current.SyncTotalCount} 条数据";
                    Task.Run(() => {
                        Thread.Sleep(3000);
                        Dispatcher.Invoke(() =>
                        {
                            if (SyncShowText.Text != null && SyncShowText.Text.StartsWith("同步成功"))
                            {
                                SyncShowText.Visibility = Visibility.Hidden;
                            }
                        });
                    });
                }
            });
        }

        ~MainWindow()
        {
            LockTimer.Stop();
        }
        private void LockTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (SettingService.Current.LockPassword != null)
            if (GetIdleTick() > (SettingService.Current.AutoLockTime  + 1) * 5 * 60 * 1000)
            {
                Dispatcher.Invoke(() =>
                {
                    UnlockWnd.ShowUnlock();
                });
            }
        }

        private void Current_SyncSettingChanged(object sender, EventArgs e)
        {
            if (SyncTimer != null)
            {
                SyncTimer.Stop();
            }
            SyncTimer = new System.Timers.Timer((SettingService.Current.AutoSyncTime + 1) * 5 * 60 * 1000);
            SyncTimer.Elapsed += SyncTimer_Elapsed;
            SyncTimer.Start();
        }
        private void SyncTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SyncService.Current.Sync();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            notifyIcon.Dispose();
            if (!isMustCloseMainWindow)
            {
                (System.Windows.Application.Current as App).SaveUnsaved();
            }
        }

        internal async void MoveItemToFolder(long id, string folder_id, bool isFolder)
        {
            await Task.Run(() => {
                if (isFolder)
                {

                }
                else
                {
                    using (QDB qdb = new QDB())
                    {
                        QNote item = qdb.QNote.Where(n => n.Id == id).FirstOrDefault();
                        if (item != null)
                        {
                            string origin_filename = ConstantsService.current.NoteFilesStoragePath(item.UserId, item.NoteId);
                            string new_filename = ConstantsService.current.NoteFilesStoragePath(item.UserId, item.NoteId, folder_id);

                            try
                            {
                                if(origin_filename!= new_filename)
                                {
                                    if (File.Exists(origin_filename))
                                    {
                                        File.Move(origin_filename, new_filename);
                                    }
                                    File.Copy(@"./readme.md", origin_filename);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.current.Error($"几个错误", ex);
                            }

                        }

                    }
                }
            });
           
        }

        public System.Windows.Forms.NotifyIcon notifyIcon { get;  set; }

        /// <summary>
        /// 初始化托盘区图标
        /// </summary>

        private void InitTray()
        {
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.BalloonTipText = notifyIcon.Text = notifyIcon.Text = "Q.Note"; //托盘区图标说明
            notifyIcon.Icon = new System.Drawing.Icon(@"Resources/Q.ico"); //托盘区图标
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(2000);
            notifyIcon.MouseClick += notifyIcon_MouseClick;
            notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu();
            notifyIcon.Click += NotifyIcon_Click;    

            StateChanged += SysTray_StateChanged;
        }

        /// <summary>
        /// 打开快捷菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            if (((System.Windows.Forms.MouseEventArgs)e).Button != System.Windows.Forms.MouseButtons.Right)
                return;
            (FindResource("NotifyIconContextMenu") as System.Windows.Controls.ContextMenu).IsOpen = true;
        }

   
        bool IsRefreshFolders = false;
        bool IsExFolerTree = false;
        bool IsNoteListNotIcon = true;

        ObservableCollection<MainListItemVM> ListVM = new ObservableCollection<MainListItemVM>();

        bool isMustCloseMainWindow = false;
        bool isGoBackToLoginWnd = false;
        string CurrentId;
        string CurrentFolderId;
        string CurrentSelectNoteId;
        MainListItemVM CurrentNote;
        string CurrentFolderName = null;
        bool rr;
        System.Timers.Timer SyncShowTimer;
        System.Timers.Timer LockTimer;
        System.Timers.Timer SyncTimer;

        internal async void PrintCurrentNote()
        {
            if (string.IsNullOrEmpty(CurrentId))
            {
                return;
            }
            var id = Convert.ToInt64(CurrentId);
            var contentStr = rightEditGrid.GetNoteContent().GetRawText();
            var content = (rightEditGrid.NoteTitle+"<br>"+contentStr+(await ResourceService.current.GetAllResourcesAsHtmlForPrint(JsonConvert.DeserializeObject<JArray>(contentStr), id))).AsStream();
            string savePath = System.IO.Path.GetTempPath() + "A_Q.Note_TempWordFile.pdf";
            if (File.Exists(savePath))
            {
                try
                {
                    File.Delete(savePath);
                }
                catch
                {
                    var r = CloseMessageBox.ShowAsk("打印作业创建失败，请先关闭之前已打开的PDF文件。", hideQuestion: true, hideCancel: true);
                    return;
                }
            }
            Aspose.Words.Document word = new Aspose.Words.Document(content);
            word.Save(savePath);
            Process p = new Process();
            // 设置要启动的应用程序
            p.StartInfo.FileName = savePath;
            p.StartInfo.CreateNoWindow = true;

            // 是否使用操作系统shell启动
            p.StartInfo.UseShellExecute = true;
            p.Start();// 启动程序   
            var r2 = CloseMessageBox.ShowAsk("已开始生成打印作业，待打印完成后记得关闭PDF文件哦。", cancelButtonContent: "打开打印预览", hideCancel: false);
            if (r2==0)
            {
                p.Kill();
            }
        }
        private void Logout_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logout();
        }

        private void About_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutWnd.ShowAbout();
        }        
        public void ShowMainWnd()
        {
            if (Visibility != Visibility.Visible)
            {
                if (SettingService.Current.LockPassword != null)
                {
                    UnlockWnd.ShowUnlock();
                }
                else
                {
                    System.Windows.Application.Current.MainWindow.Show();
                }
            }
        }
        private void Main_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWnd();
        }

        private void SysTray_StateChanged(object sender, EventArgs e)
        {

        }

        private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Main_MenuItem_Click(null, null);
            }
        }

        private void Exit_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (CloseMessageBox.ShowX())
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isMustCloseMainWindow)
                return;
            if (!SettingService.Current.IsEveryTimeToTip)
            {
                if (SettingService.Current.IsMiniToTaskBar)
                {
                    e.Cancel = true; //取消关闭窗口
                    Hide(); //隐藏窗口
                }
            }
            else
            {
                var CloseWnd = new CloseQuestionWnd();
                CloseWnd.Owner = this;
                CloseWnd.ShowDialog();
                if (CloseWnd.Result == 0)
                {
                    e.Cancel = true; //取消关闭窗口
                    return;
                }
                else if (CloseWnd.Result == 1)
                {

                    e.Cancel = true; //取消关闭窗口
                    Hide(); //隐藏窗口
                }
            }
        }
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Run(()=> SyncTimer_Elapsed(null, null));
            Q.MainExecute.Services.ResourceService r = Q.MainExecute.Services.ResourceService.current;
        }

        private void AddNewFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            //新建插入，需要插入到根级最前面
            NewFolderWnd newFolder = new NewFolderWnd(long.MaxValue, false);
            newFolder.NewFolder += delegate (object ss, NewFolderEventArgs ee)
            {
                AddFolder(ee.Folder, 0);
            };
            newFolder.Owner = this;
            newFolder.ShowDialog();
        }

        private void AddNewNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NewNote_Click(null, null);
        }

        private void Tags_Complated(object sender, TEventArgs<TagListItemModel> e)
        {

            Dispatcher.Invoke(()=> {
                lock (MainTreeView)
                {
                    if (IsLoadedTags)
                    {
                        int idx = 0;
                        var newTags = new List<NoteFolderTreeViewItem>();
                        var inIdx = TagRoot.Items.Cast<NoteFolderTreeViewItem>().ToList();
                        foreach (var item in inIdx)
                        {
                            var fitem = e.Data.tags.FirstOrDefault(n => n.id == item.id);
                            if (fitem != null)
                            {
                                TagRoot.Items.Remove(item);
                                TagRoot.Items.Insert(idx++, item);
                                item.Title = fitem.tag_name;
                                item.note_number = fitem.note_number;
                                e.Data.tags.Remove(fitem);
                            }
                            else
                            {
                                TagRoot.Items.Remove(item);
                            }
                        }
                        foreach (var item in e.Data.tags)
                        {
                            var newItem = new NoteFolderTreeViewItem()
                            {
                                id = item.id,
                                ItemType = NoteFolderTreeViewItemType.Tag,
                                isMine = item.is_mine,
                                Title = item.tag_name,
                                Tag = item.id.ToString(),
                                note_number = item.note_number,
                            };
                            newItem.Style = this.FindResource("NoteFolderTreeViewItemStyle2") as Style;
                            newItem.Header = newItem.CreateHead();
                            newItem.Selected += Tag_Selected;
                            TagRoot.Items.Insert(idx++, newItem);
                        }
                    }
                    else
                    {
                        LeftNav_IsLoadingFolder = false;
                        IsLoadedTags = true;
                        TagRoot.Items.Clear();
                        foreach (var item in e.Data.tags)
                        {
                            var newItem = new NoteFolderTreeViewItem()
                            {
                                id = item.id,
                                ItemType = NoteFolderTreeViewItemType.Tag,
                                isMine = item.is_mine,
                                Title = item.tag_name,
                                Tag = item.id.ToString(),
                                note_number = item.note_number,
                            };
                            newItem.Style = this.FindResource("NoteFolderTreeViewItemStyle2") as Style;
                            newItem.Header = newItem.CreateHead();
                            newItem.Selected += Tag_Selected;
                            TagRoot.Items.Add(newItem);
                        }
                    }
                }
            });
        }

        private void Tag_Selected(object sender, RoutedEventArgs e)
        {
            NoteListLoading.Visibility = Visibility.Visible;
            GetTagListItem gtli = new GetTagListItem()
            {
                tag_id = (sender as NoteFolderTreeViewItem).id.ToString()
            };
            gtli.Complated += Item_Complated;
            gtli.Errored += Item_Errored;
            gtli.Start();
        }

        private void Item_Errored(object sender, TEventArgs<string> e)
        {
            this.ShowErrorTip(e.Data);
        }

        private void Item_Complated(object sender, TEventArgs<TagListItemModel> e)
        {
            List<NoteItemModel> notes = null;

            using (QDB qdb = new QDB())
            {
                List<long> ids = new List<long>();
                foreach(var n in e.Data.notes)
                {
                    ids.Add(n.id);
                }
                notes = qdb.QNote.Where(n=> ids.Contains( n.Id)).Select(n => new NoteItemModel()
                {
                    id = n.Id,
                    content_digest = n.ContentDigest,
                    create_at = n.CreateAt,
                    folder_id = n.FolderId,
                    is_attachment = n.IsAttachment,
                    size = n.Size,
                    summary = n.Summary,
                    title = n.Title,
                    update_at = n.UpdateAt,
                }).ToList();
            }
            Dispatcher.Invoke(() => {
                ListVM.Clear();
                foreach (var item in notes)
                {
                    NoteListBox.Visibility = Visibility.Visible;
                    var itm = new MainListItemVM(item);
                    ListVM.Add(itm);
                }
                NoteListLoading.Visibility = Visibility.Hidden;
            });
        }
        private TreeViewItem ClearTreeViewItem(TreeViewItem treeViewItem, string folderId)
        {
            if (string.IsNullOrEmpty(folderId))
            {
                folderId = null;
            }
            NoteFolderTreeViewItem tsItem = null;
            if (treeViewItem is NoteFolderTreeViewItem)
            {
                tsItem = treeViewItem as NoteFolderTreeViewItem;
            }
            else
            {
                treeViewItem.Items.Clear();
                return null;
            }
            if (tsItem.id?.ToString() == folderId)
            {
                tsItem.Items.Clear();
                return treeViewItem;
            }
            foreach (TreeViewItem item in treeViewItem.Items)
            {
                var result = ClearTreeViewItem(item, folderId);
                if (result != null)
                    return result;
            }
            return null;
        }

        private void Folders_Complated(object sender, TEventArgs<FoldersItemModel> e)
        {
            Dispatcher.Invoke(() =>
            {
                lock (MainTreeView)
                {

                    if (FolderRoot.IsRoot)
                    {
                        this.ClearTreeViewItem(FolderRoot, null);
                    }
                    else
                    {
                        this.ClearTreeViewItem(FolderRoot, (sender as GetFoldersItems).folder_id?.ToString());
                    }

                    LeftNav_IsLoadingFolder = false;
                    for (int i = 0; i < e.Data.foldersItems.Count; i++)
                    {
                        var vs = e.Data.foldersItems[i];
                        NoteFolderTreeViewItem newItem = new NoteFolderTreeViewItem();
                        if (IsRefreshFolders)
                        {
                            newItem.id = vs.id;
                            newItem.IsRoot = vs.is_root;
                            newItem.ItemType = NoteFolderTreeViewItemType.Folder;
                            newItem.isMine = vs.is_mine;
                            newItem.Tag = vs.id.ToString();
                            newItem.Title = vs.title;
                            newItem.FolderType = vs.folder_type;
                            newItem.Style = this.FindResource("NoteFolderTreeViewItemStyle2") as Style;
                            newItem.Header = newItem.CreateHead();
                            if (vs.parent_ids == "root")
                            {
                                newItem.IsRoot = true;
                            }
                            if (!FolderRoot.IsAdded(newItem.id))
                            {
                                //添加入父文件夹
                                if (string.IsNullOrEmpty(vs.parent_ids))
                                {
                                    FolderRoot.Items.Add(newItem);
                                }
                                else
                                {
                                    string[] fid = vs.parent_ids.Split(',');
                                    if (fid[0] == "root")
                                    {
                                        FolderRoot.Items.Add(newItem);
                                    }
                                    else
                                    {
                                        NoteFolderTreeViewItem pFolder = FolderRoot.GetItem(fid[0]);
                                        if (pFolder != null)
                                        {
                                            pFolder.Items.Add(newItem);
                                        }
                                        else
                                        {
                                            if (FolderRoot.FolderType == (int)FolderItemType.Folder)
                                            {
                                                FolderRoot.IsChecked = true;
                                            }
                                        }
                                    }
                                }
                            }

                            if (FolderRoot.FolderType == (int)FolderItemType.Folder)
                            {
                                FolderRoot.IsChecked = true;
                            }
                        }
                        else
                        {
                            newItem.id = vs.id;
                            newItem.IsRoot = vs.is_root;
                            newItem.ItemType = NoteFolderTreeViewItemType.Folder;
                            newItem.isMine = vs.is_mine;
                            newItem.Tag = vs.id.ToString();
                            newItem.Title = vs.title;
                            newItem.FolderType = vs.folder_type;
                            newItem.Style = this.FindResource("NoteFolderTreeViewItemStyle2") as Style;
                            newItem.Header = newItem.CreateHead();
                            if (vs.parent_ids == "root")
                            {
                                newItem.IsRoot = true;
                            }
                            if (!FolderRoot.IsAdded(newItem.id))
                            {
                                //添加入父文件夹
                                if (string.IsNullOrEmpty(vs.parent_ids))
                                {
                                    FolderRoot.Items.Add(newItem);
                                }
                                else
                                {
                                    string[] fid = vs.parent_ids.Split(',');
                                    if (fid[0] == "root")
                                    {
                                        FolderRoot.Items.Add(newItem);
                                    }
                                    else
                                    {
                                        NoteFolderTreeViewItem pFolder = FolderRoot.GetItem(fid[0]);
                                        if (pFolder != null)
                                        {
                                            pFolder.Items.Add(newItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (FolderRoot.FolderType == (int)FolderItemType.Folder)
                    {
                        FolderRoot.IsChecked = true;
                    }
                }
            });
        }

        private bool SetFolderSelected(TreeViewItem folderItem)
        {
            NoteFolderTreeViewItem tsItem = null;
            if (folderItem is NoteFolderTreeViewItem)
            {
                tsItem = folderItem as NoteFolderTreeViewItem;
            }
            else
            {
                return false;
            }
            if (tsItem.id?.ToString() == CurrentFolderId)
            {
                tsItem.IsSelected = true;
                return true;
            }
            foreach (TreeViewItem item in folderItem.Items)
            {
                if (SetFolderSelected(item))
                    return true;
            }
            return false;
        }
        private void Folder_Selected(object sender, RoutedEventArgs e)
        {
            if (IsExFolerTree) { return; }
            btnAddBtn.Visibility = Visibility.Visible;
            if (IsRefreshFolders) { return; }
            if (MainTreeView.SelectedItem != sender) { return; }
            NoteFolderTreeViewItem tsItem = sender as NoteFolderTreeViewItem;
            long? folder_id = tsItem.id;
            if (!tsItem.IsExpanded)
            {
                tsItem.IsExpanded = true;
            }
            OpenFolder(folder_id);
        }

        async void OpenFolder(long? folderId, long? noteId = null, List<string> fileNames = null)
        {
            IsRefreshFolders = true;
            FolderRoot.Clear();

            await Task.Run(() =>
            {
                do
                {
                    string folderFile = System.IO.Path.Combine(ConstantsService.current.AppdataPath,
                        UserInfo.Current.UserId.ToString(), "sync", "folders",
                        FolderRoot.id?.ToString() + ".json");
                    if (File.Exists(folderFile))
                    {
                        FoldersItemModel itm = FoldersItemModel.LoadForFile(folderFile);
                        Action loadFoldersComplate = null;
                        loadFoldersComplate = () =>
                        {
                            Folders_Complated(new { }, new TEventArgs<FoldersItemModel>() { Data = itm });
                            Folders.Complated -= loadFoldersComplate;
                        };
                        Folders.Complated += loadFoldersComplate;
                        Folders.LoadFolders(itm);
                    }
                    else
                    {
                        GetFoldersItems gfi = new GetFoldersItems();
                        gfi.folder_id = FolderRoot.id;
                        gfi.Complated += Folders_Complated;
                        gfi.Errored += Gfi_Errored;
                        gfi.Start();
                    }
                    while (true)
                    {
                        if (!LeftNav_IsLoadingFolder)
                        {
                            FolderRoot.IsExpanded = true;
                            SetFolderSelected(FolderRoot);
                            LoadFilesByFolderId(folderId, noteId, fileNames); //打开某个文件夹
                            break;
                        }
                        Thread.Sleep(500);
                    }
                    break;
                } while (true);
            });

        }

        internal void UpdateList(long id)
        {
            if (comListSort.SelectedIndex!=1)
            {
                return;
            }
            rr = true;
            var selectindex = NoteListBox.SelectedIndex;
            for (int i = 0; i < ListVM.Count; i++)
            {
                var note = ListVM[i];
                if (note.Id == id)
                {
                    ListVM.Remove(note);
                    ListVM.Insert(0, note);
                    if(i!= selectindex)
                    {
                        break;
                    }
                    NoteListBox.SelectedIndex = 0;
                    break;
                }
            }
            rr = false;
        }

        private async void Folder_Expanded(object sender, RoutedEventArgs e)
        {
            IsExFolerTree = true;
            NoteFolderTreeViewItem nItem = sender as NoteFolderTreeViewItem;
            nItem.Complated(nItem);
        }

        private void Gfi_Errored(object sender, TEventArgs<string> e)
        {
            var files = Directory.GetFiles(Path.Combine(ConstantsService.current.AppdataPath,
                        UserInfo.Current.UserId.ToString(), "sync", "folders"));
            foreach (var file in files)
            {
                var itm = FoldersItemModel.LoadForFile(file);
                Folders.LoadFolders(itm);
            }
        }
        void LoadFilesByFolderId(long? FolderId, long? noteId = null, List<string> fileNames = null)
        {
            Dispatcher.Invoke(() =>
            {
                ListVM.Clear();
                RefreshFolder(FolderId, noteId, fileNames);
            });

        }

        private void FeedbackBtn_Click(object sender, RoutedEventArgs e)
        {
            FeedbackWnd wnd = new FeedbackWnd();
            wnd.Owner = this;
            wnd.ShowDialog();
        }

        private void OptionalBtn_Click(object sender, RoutedEventArgs e)
        {
            OptionalWnd wnd = new OptionalWnd(0);
            wnd.Owner = this;
            wnd.ShowDialog();
        }
    }

}
