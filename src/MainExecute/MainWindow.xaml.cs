/*
 * The main note window. On construction it trims the log folder, checks for a client upgrade and
 * installs a tray icon. It also starts a repeating sync timer and a once-per-second idle-lock
 * check; a fast progress refresher is started once a sync begins. Sync events from SyncService
 * drive the status bar, and after the first full sync they load the folder tree and reopen the
 * saved folder and note. Folder and tag selections refill ListVM, the single collection both note
 * list views bind to. Timer and service callbacks arrive off the UI thread, so control updates go
 * through Dispatcher.Invoke. Depending on settings, closing either hides the window to the tray or
 * saves unsaved notes first.
 */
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
using Q.MainExecute.Views.UCs;
using Q.MainExecute.Views.Wnds;
using System.Runtime.InteropServices;
using Q.MainExecute.Models.APIResult;
using System.Collections.ObjectModel;
using CefSharp;
using Newtonsoft.Json.Linq;
using DataModels;
using LinqToDB;
using LinqToDB.Data;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Views;
using System.Timers;
using AsImpl = Q.MainExecute.Properties.Resources;

namespace Q.MainExecute
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Win32 call that fills LASTINPUTINFO with the tick count of the session's last keyboard
        /// or mouse input.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// The order matters here: settings are reloaded before the sync timer reads AutoSyncTime,
        /// and each event handler is attached before the work that raises it is started.
        /// </summary>
        public MainWindow()
        {
            //Aspose验证
            new Aspose.Words.License().SetLicense(AsImpl.AsposeKey);

            // Created here with no interval or handler, so Current_SyncComplated can always call
            // Stop on it. Current_SyncBegin configures and starts it later.
            SyncShowTimer = new System.Timers.Timer();
            InitializeComponent();
            // The config file path is built from the working directory, so logging depends on the
            // folder the process was started from.
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(Environment.CurrentDirectory + "\\log4net.config"));

            // When the Logs folder holds more than 1000 files, every file is deleted, not only the
            // oldest. Files still locked are skipped by the empty catch. GetFiles throws if the
            // folder does not exist.
            if (new System.IO.DirectoryInfo(Environment.CurrentDirectory + "\\Logs").GetFiles().Length > 1000)
            {
                foreach (var item in new System.IO.DirectoryInfo(Environment.CurrentDirectory + "\\Logs").GetFiles())
                {
                    try
                    {
                        item.Delete();
                    }
                    catch (Exception ex) { }
                }
            }
            // The Complated handler is attached before Start, so a fast reply is not missed.
            GetUpgradeItem upg = new GetUpgradeItem();
            upg.Complated += delegate (object sender, TEventArgs<ClientVersionModel> e)
            {
                // The reply comes on a worker thread; the upgrade windows are shown on the UI thread.
                if (e.Data.needs_upgrade == 1) Dispatcher.Invoke(() =>
                {
                    // When the server's minimum version is above the running ClientVersion, the
                    // forced dialog is used. Declining it shuts the application down as well.
                    if (e.Data.below_client_version > ConstantsService.current.ClientVersion)
                    {
                        //需要强制升级
                        ForceUpgradeWnd ForceUpgrade = new ForceUpgradeWnd(e.Data.data);
                        // On acceptance, the downloaded temp file is renamed to the installer
                        // name, the installer is launched, and then the application shuts down.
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
                        UpgradeWnd Upgrade = new UpgradeWnd(e.Data.data);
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
                });
            };
            // The check runs while the rest of the constructor goes on; its reply is handled in
            // the delegate above.
            upg.Start();
            WindowEx.AddWindowBorderNoneToResize(this);
            InitTray(); //初始化系统托盘
            // This handler starts a background sync. A second, anonymous Loaded handler below does
            // the list binding and the lock check, and both run on load.
            Loaded += MainWindow_Loaded;
            StateChanged += MainWindow_StateChanged;
            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;
            // Must run before SyncSettingChanged is subscribed and before the auto-sync and
            // auto-lock values are read.
            SettingService.ReloadSetting();
            SettingService.Current.SyncSettingChanged += Current_SyncSettingChanged;
            // Starts the periodic sync with the saved interval.
            Current_SyncSettingChanged(null, null);
            // If an earlier first sync already finished, a sync starts now and the progress and
            // completion handlers are attached. Otherwise the editor grid and the import menu are
            // enabled straight away.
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
            // Ticks every second on a thread-pool thread. Each tick compares idle time with the
            // auto-lock setting.
            LockTimer = new System.Timers.Timer(1000);
            LockTimer.Elapsed += LockTimer_Elapsed;
            LockTimer.Start();

            // Both list views share ListVM, so any change to that collection shows up in the list
            // layout and the icon layout alike.
            this.Loaded += async delegate
            {
                NoteListBox.ItemsSource = ListVM;
                NoteListBox_Icon.ItemsSource = ListVM;

                // MemCache.CurrentUser must already be set by login when the window loads; the
                // UserName read assumes it.
                txtNickName.Text = MemCache.CurrentUser.UserName;

                // The last selected folder and note from settings are reopened; folder id 0 opens
                // the root notes list.
                OpenFolder(SingletonService<SettingService>.Current.LastSelectedFolderId, SingletonService<SettingService>.Current.LastSelectedNoteId);

                // Yields to the dispatcher for 50 ms. The rest of the handler then resumes on the
                // UI thread.
                await System.Threading.Tasks.Task.Delay(50);

                //锁界面
                if (!string.IsNullOrEmpty(SingletonService<SettingService>.Current.LockPassword))
                {
                    // The lock button handler is reused with null arguments to lock the interface,
                    // and then the unlock window is opened.
                    LockAppBtn_Click(null, null);

                    UnlockWnd.ShowUnlock();
                }

                //公告
                if (DateTime.Now > new DateTime(2018, 8, 15))
                {
                    // The notice page is chosen by the window's Tag value.
                    var notice_url = "http://notes.example/newnote/notice/" + this.Tag + ".html";
                    System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();

                    // Any failure while fetching the notice is swallowed, and the window then
                    // simply shows no notice.
                    try
                    {
                        var notice = await httpClient.GetStringAsync(notice_url);
                        await WindowEx.ShowErrorTip(this, notice, 300000L);
                    }
                    catch (System.Net.Http.HttpRequestException hre) { }
                    catch (Exception ex) { }
                }
            };
        }

        /// <summary>
        /// Finds the position of the note with this id in ListVM. If the list layout is visible and
        /// that position is the selected one, the selection is cleared. For example, with ids [5,
        /// 9, 12] and id 9, idx is 1, and a SelectedIndex of 1 becomes -1. An unknown id leaves idx
        /// at -1, which only matches when nothing is selected.
        /// </summary>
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
                    // IsChangingSelection is true only while this code changes the selection
                    // itself, so readers of the flag can tell it apart from a user's choice.
                    IsChangingSelection = true;
                    NoteListBox.SelectedIndex = -1;
                    IsChangingSelection = false;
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
            // The handler removes itself, so the Elapsed handler below is added only once.
            // Progress is then refreshed every 50 ms until Current_SyncComplated stops the timer.
            SyncService.Current.SyncBegin -= Current_SyncBegin;
            SyncShowTimer.Interval = 50;
            SyncShowTimer.Elapsed += SyncShowTimer_Tick;
            SyncShowTimer.Start();
            UpdateSyncInfo();
        }

        /// <summary>
        /// Runs on a timer thread; UpdateSyncInfo moves the work onto the UI thread itself.
        /// </summary>
        private void SyncShowTimer_Tick(object sender, ElapsedEventArgs e)
        {
            UpdateSyncInfo();
        }

        /// <summary>
        /// 首次同步完成后加载目录树和笔记列表
        /// </summary>
        private void Load(bool isFirst)
        {
            // Fills the folder tree by running the expand handler on the root node. It then
            // reopens the folder and note saved in settings.
            Folder_Expanded(FolderRoot, new RoutedEventArgs());
            OpenFolder(SettingService.Current.LastSelectedFolderId, SettingService.Current.LastSelectedNoteId);
        }

        /// <summary>
        /// Maps SyncService's status to the status bar. Invoke blocks the calling timer thread
        /// until the UI update is done.
        /// </summary>
        private void UpdateSyncInfo()
        {
            Dispatcher.Invoke(() =>
            {
                if (SyncService.Current.SyncStatus == SyncStatus.Syncing)
                {
                    // During the first sync, the first-sync panel replaces the editor and the
                    // progress bar, and import stays disabled until the sync completes.
                    if (SyncService.Current.IsFirst)
                    {
                        FirstSyncShow.Visibility = SyncShowText2.Visibility = Visibility.Visible;
                        SyncShowText.Visibility = SyncProgress.Visibility = Visibility.Hidden;
                        rightEditGrid.Visibility = Visibility.Hidden;
                        importMenu.IsEnabled = false;
                    }
                    else
                    {
                        // For example, ComplateCount 30 and WillCount 120 give the text "30/120"
                        // and a bar at 30 of 120.
                        SyncShowText.Text = $"正在同步 {SyncService.Current.ComplateCount}/{SyncService.Current.WillCount} 条数据";
                        SyncProgress.Value = SyncService.Current.ComplateCount;
                        SyncProgress.Maximum = SyncService.Current.WillCount;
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

        /// <summary>
        /// The flag makes MainWindow_Closing return at once. The window then closes without the
        /// hide-to-tray question and without SaveUnsaved being called.
        /// </summary>
        internal void ForceClose()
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
            // Removes itself after one completion and stops the 50 ms progress refresher.
            SyncService.Current.SyncComplated -= Current_SyncComplated;
            SyncShowTimer.Stop();
            Dispatcher.Invoke(() =>
            {
                // On the first completed sync, IsFirst is cleared and the folder tree and note
                // list are loaded for the first time.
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
                    // Success path: the synced count stays visible for 3 seconds.
                    SyncProgress.Visibility = Visibility.Hidden;

                    SyncShowText.Text = $"同步成功 {SyncService.Current.WillCount} 条数据";
                    // The wait happens on a pool thread, so the UI is not blocked; the text is
                    // then hidden on the UI thread.
                    Task.Run(() => {
                        Thread.Sleep(3000);
                        Dispatcher.Invoke(() =>
                        {
                            // The text is hidden only if it still shows the success message, so a
                            // newer status written during those 3 seconds stays visible.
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
        /// <summary>
        /// Locks when idle time exceeds (AutoLockTime + 1) × 5 × 60 × 1000. A setting of 0 gives
        /// 300000 and a setting of 2 gives 900000, which is 5 and 15 minutes counted in
        /// milliseconds.
        /// </summary>
        private void LockTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (SettingService.Current.LockPassword != null)
            if (GetIdleTick() > (SettingService.Current.AutoLockTime  + 1) * 5 * 60 * 1000)
            {
                // The tick runs on a pool thread, so locking and the unlock window are moved onto
                // the UI thread.
                Dispatcher.Invoke(() =>
                {
                    LockAppBtn_Click(null, null);
                    UnlockWnd.ShowUnlock();
                });
            }
        }

        /// <summary>
        /// Replaces the running sync timer with one using the new interval of (AutoSyncTime + 1) ×
        /// 5 minutes in milliseconds. A setting of 0 gives 300000 and a setting of 1 gives 600000.
        /// System.Timers.Timer repeats by default, so syncs continue at that interval.
        /// </summary>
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
        /// <summary>
        /// Called on a pool thread by the timer and by MainWindow_Loaded.
        /// </summary>
        private void SyncTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SyncService.Current.Sync();
        }

        /// <summary>
        /// Disposing the NotifyIcon removes the tray icon. SyncTimer is always created in the
        /// constructor, so it is not null here.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            notifyIcon.Dispose();
            LockTimer.Stop();
            SyncTimer.Stop();
        }

        /// <summary>
        /// Moves a note to another folder on a pool thread. The record's FolderId is updated in the
        /// local database, and the note's storage file moves from its current path to the one built
        /// with folder_id. A folder_id that is not numeric makes long.Parse throw before the try
        /// block. File errors are only logged, and the database update stands.
        /// </summary>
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
                        // An unknown id changes nothing, but the list is still reloaded below.
                        QNote item = qdb.QNote.Where(n => n.Id == id).FirstOrDefault();
                        if (item != null)
                        {
                            item.FolderId = long.Parse(folder_id);
                            qdb.Update(item);
                            // The two paths differ only through folder_id. When they are equal, no
                            // file work is done.
                            string origin_filename = ConstantsService.current.NoteFilesStoragePath(item.UserId, item.Id);
                            string new_filename = ConstantsService.current.NoteFilesStoragePath(item.UserId, item.Id, folder_id);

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
                                this.eLog($"几个错误", ex);
                            }

                        }

                    }
                }
            });
            // Runs after the await, back on the calling context, so the list is reloaded once the
            // update has finished.
            OpenFolder();
        }

        /// <summary>
        /// Windows Forms tray icon hosted by this WPF window; it is disposed in MainWindow_Closed.
        /// </summary>
        public System.Windows.Forms.NotifyIcon notifyIcon { get;  set; }

        /// <summary>
        /// 初始化托盘区图标
        /// </summary>

        private void InitTray()
        {
            // Creates the tray icon with its tooltip and balloon text and shows the balloon for
            // 2000 ms. The icon file is loaded relative to the working directory. A left click
            // arrives through MouseClick and shows the window; a right click arrives through Click
            // and opens the WPF context menu resource.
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
            // The cast assumes Click was raised by a mouse button. Anything but a right click is
            // left to notifyIcon_MouseClick.
            if (((System.Windows.Forms.MouseEventArgs)e).Button != System.Windows.Forms.MouseButtons.Right)
                return;
            (FindResource("NotifyIconContextMenu") as System.Windows.Controls.ContextMenu).IsOpen = true;
        }

   
        /// <summary>
        /// While true, Folder_Selected ignores selections, though it still shows the add button.
        /// </summary>
        bool IsRefreshFolders = false;
        /// <summary>
        /// While true, Folder_Selected returns before doing anything, including showing the add
        /// button.
        /// </summary>
        bool IsExFolerTree = false;
        bool IsNoteListNotIcon = true;

        /// <summary>
        /// The single collection behind both note list views; it is replaced in place, never
        /// reassigned.
        /// </summary>
        ObservableCollection<MainListItemVM> ListVM = new ObservableCollection<MainListItemVM>();
        /// <summary>
        /// False until the first tag reply. The first reply rebuilds the tag subtree; later replies
        /// merge into it.
        /// </summary>
        bool IsLoadedTags = false;
        bool TagChanged = false;
        BatchObservableCollection<MainListItemVM> NoteListItem;

        /// <summary>
        /// Set by ForceClose to skip the hide-or-ask logic in MainWindow_Closing.
        /// </summary>
        bool isMustCloseMainWindow = false;
        bool isGoBackToLoginWnd = false;
        /// <summary>
        /// Id of the note open in the editor, as a numeric string. When empty, PrintCurrentNote
        /// does nothing.
        /// </summary>
        string CurrentId;
        /// <summary>
        /// Compared by SetFolderSelected with each folder node's id converted to a string.
        /// </summary>
        string CurrentFolderId;
        string CurrentSelectNoteId;
        MainListItemVM CurrentNote;
        string CurrentFolderName = null;
        bool IsChangingSelection;
        System.Timers.Timer SyncShowTimer;
        System.Timers.Timer LockTimer;
        System.Timers.Timer SyncTimer;

        /// <summary>
        /// Builds a PDF of the open note and hands it to the system's default PDF handler for
        /// printing. The title and the editor content are joined by a &lt;br&gt; tag and loaded
        /// into an Aspose.Words document. That document is saved to one fixed file in the temp
        /// folder, so each print overwrites the previous one.
        /// </summary>
        internal async void PrintCurrentNote()
        {
            if (string.IsNullOrEmpty(CurrentId))
            {
                return;
            }
            var id = Convert.ToInt64(CurrentId);
            // The await resumes on the UI thread, so the title box can be read right after it.
            var contentStr = await rightEditGrid.noteEditor_txtContent.GetTNContent();
            var content = (rightEditGrid.noteEditor_txtTitle.Text+"<br>"+contentStr).AsStream();
            string savePath = System.IO.Path.GetTempPath() + "A_Q.Note_TempWordFile.pdf";
            // If the previous PDF is still open in a viewer, the delete fails, and the user is
            // asked to close it before trying again.
            if (File.Exists(savePath))
            {
                try
                {
                    File.Delete(savePath);
                }
                catch
                {
                    CloseMessageBox.ShowAsk("打印作业创建失败，请先关闭之前已打开的PDF文件。", hideQuestion: true, hideCancel: true);
                    return;
                }
            }
            Aspose.Words.Document word = new Aspose.Words.Document(content);
            // Aspose.Words picks PDF as the output format from the file extension.
            word.Save(savePath);
            Process p = new Process();
            // 设置要启动的应用程序
            p.StartInfo.FileName = savePath;
            p.StartInfo.CreateNoWindow = true;

            // 是否使用操作系统shell启动
            p.StartInfo.UseShellExecute = true;
            // Start returns false when an already running viewer takes the file, and then there is
            // no process to kill; nor is there once the user has closed the viewer.
            var started = p.Start();// 启动程序   
            var answer = CloseMessageBox.ShowAsk("已开始生成打印作业，待打印完成后记得关闭PDF文件哦。", cancelButtonContent: "打开打印预览", hideCancel: false);
            // Only an answer of 0 closes the viewer, and only if this call started a process that
            // is still running.
            if (answer==0 && started && !p.HasExited)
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
        /// <summary>
        /// Acts only when the window is hidden. With a lock password set, the unlock window is
        /// shown instead of the main window.
        /// </summary>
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
            // A left click on the tray icon reopens the main window.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Main_MenuItem_Click(null, null);
            }
        }

        private void Exit_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The application shuts down only if the user confirms the exit dialog.
            if (CloseMessageBox.ShowX())
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// With IsEveryTimeToTip off, IsMiniToTaskBar decides between hiding to the tray and
        /// closing. With it on, the dialog decides: result 0 cancels, 1 hides, and any other result
        /// closes. SaveUnsaved runs only when the close goes ahead.
        /// </summary>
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
            // The open notes are saved while their editors are still shown.
            if (!e.Cancel)
            {
                (System.Windows.Application.Current as App).SaveUnsaved();
            }
        }
        /// <summary>
        /// The sync started on load runs on a pool thread, so a slow sync does not block the UI.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Run(()=> SyncTimer_Elapsed(null, null));
        }


        private void AddNewNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddNewNote_Click(null, null);
        }

        /// <summary>
        /// Rebuilds the tag subtree from the server reply. Existing tag nodes that are still in the
        /// reply keep their old order at the top and get a new name and count. Nodes no longer in
        /// the reply are removed, and new tags are added after them in reply order. For example,
        /// old [A, B, C] and reply [C, D, A] give [A, C, D]. Matched entries are removed from
        /// e.Data.tags as they are used.
        /// </summary>
        private void Tags_Complated(object sender, TEventArgs<TagListItemModel> e)
        {

            Dispatcher.Invoke(()=> {
                // Locking the tree view serialises this rebuild with any other code that locks the
                // same object.
                lock (MainTreeView)
                {
                    if (IsLoadedTags)
                    {
                        // Tag_Collapsed left its loading placeholder in.
                        foreach (var l in TagRoot.Items.OfType<NoteLoadingTreeViewItem>().ToList()) TagRoot.Items.Remove(l);
                        int idx = 0;
                        var oldTags = TagRoot.Items.OfType<NoteFolderTreeViewItem>().ToList();
                        foreach (var item in oldTags)
                        {
                            var fitem = e.Data.tags.FirstOrDefault(n => n.id == item.id);
                            if (fitem != null)
                            {
                                TagRoot.Items.Remove(item);
                                TagRoot.Items.Insert(idx++, item);
                                item.Header = fitem.name;
                                item.ChildCount = fitem.count.ToString();
                                e.Data.tags.Remove(fitem);
                            }
                            else
                            {
                                TagRoot.Items.Remove(item);
                            }
                        }
                        foreach (var item in e.Data.tags)
                        {
                            // New tag nodes get the tag style, icon and context menu. Tag_Selected
                            // is attached so that selecting a node loads that tag's notes.
                            var newItem = new NoteFolderTreeViewItem()
                            {
                                id = item.id,
                                ItemType = NoteTreeViewType.Tag,
                                Header = item.name,
                                Tag = item.id.ToString(),
                                ChildCount = item.count.ToString(),
                            };
                            newItem.Style = this.FindResource("NoteFolderTreeViewItemStyle2") as Style;
                            newItem.IconPath = System.Windows.Application.Current.Resources["Icon_Tag"];
                            newItem.ContextMenu = this.FindResource("TagContextMenu") as System.Windows.Controls.ContextMenu;
                            newItem.Selected += Tag_Selected;
                            TagRoot.Items.Insert(idx++, newItem);
                        }
                    }
                    else
                    {
                        // First reply: the placeholder and any old children are cleared, and the
                        // tags are added in reply order.
                        IsLoadedTags = true;
                        TagRoot.Items.Clear();
                        foreach (var item in e.Data.tags)
                        {
                            var newItem = new NoteFolderTreeViewItem()
                            {
                                id = item.id,
                                ItemType = NoteTreeViewType.Tag,
                                Header = item.name,
                                Tag = item.id.ToString(),
                                ChildCount = item.count.ToString(),
                            };
                            newItem.Style = this.FindResource("NoteFolderTreeViewItemStyle2") as Style;
                            newItem.IconPath = System.Windows.Application.Current.Resources["Icon_Tag"];
                            newItem.ContextMenu = this.FindResource("TagContextMenu") as System.Windows.Controls.ContextMenu;
                            newItem.Selected += Tag_Selected;
                            TagRoot.Items.Add(newItem);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Shows the loading indicator and requests the notes for the selected tag. Item_Complated
        /// or Item_Errored handles the reply.
        /// </summary>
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

        /// <summary>
        /// The server reply supplies only note ids; titles, summaries and dates come from the local
        /// database. Notes missing locally are not listed, and no ordering is applied. The list is
        /// rebuilt on the UI thread, and each item gets a command that opens its note in the screen
        /// editor.
        /// </summary>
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
                    // The list view is made visible only when at least one note is returned.
                    NoteListBox.Visibility = Visibility.Visible;
                    var itm = new MainListItemVM(item) { ScreenEditorOpenCmd = new GalaSoft.MvvmLight.Command.RelayCommand(() => OpenScreenEditor(item.id)) };
                    ListVM.Add(itm);
                }
                NoteListBox.ItemsSource = ListVM;
                NoteListBox_Icon.ItemsSource = ListVM;
                NoteListLoading.Visibility = Visibility.Hidden;
            });
        }
        /// <summary>
        /// Depth-first search for the folder node whose id, as a string, equals folderId. That
        /// node's children are cleared and the node is returned; null means no match. An empty
        /// folderId becomes null, so it matches a node with no id, such as the root. A node that is
        /// not a folder node has its children cleared and ends that branch.
        /// </summary>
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


        /// <summary>
        /// Depth-first search that selects the first folder node whose id string equals
        /// CurrentFolderId. It returns true as soon as one is found, which stops the search.
        /// </summary>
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
        /// <summary>
        /// The order of the checks matters: IsExFolerTree stops before the add button is shown, and
        /// IsRefreshFolders stops after it.
        /// </summary>
        private void Folder_Selected(object sender, RoutedEventArgs e)
        {
            if (IsExFolerTree) { return; }
            btnAddBtn.Visibility = Visibility.Visible;
            if (IsRefreshFolders) { return; }
            // TreeViewItem.Selected bubbles, so ancestor nodes' handlers get the event too. Only
            // the handler of the node actually selected goes on.
            if (MainTreeView.SelectedItem != sender) { return; }
            NoteFolderTreeViewItem tsItem = sender as NoteFolderTreeViewItem;
            long? folder_id = tsItem.id;
            if (!tsItem.IsExpanded)
            {
                tsItem.IsExpanded = true;
            }
            // The root node has no id: its list is the top level (0), not the folder open before.
            OpenFolder(folder_id ?? 0);
        }

        void OpenFolder(long? folderId, long? noteId = null, List<string> fileNames = null)
        {
            LoadFilesByFolderId(folderId, noteId, fileNames); //打开某个文件夹
        }

        /// <summary>
        /// 重新打开当前文件夹
        /// </summary>
        void OpenFolder()
        {
            OpenFolder(null);
        }

        /// <summary>
        /// Only when the sort box is at index 1, moves the note with this id to the top of the
        /// list. For example, [a, b, c] with c selected at 2 becomes [c, a, b] with SelectedIndex
        /// 0. Removing the selected item from the collection deselects it, which is why the index
        /// is set again.
        /// </summary>
        internal void UpdateList(long id)
        {
            if (comListSort.SelectedIndex!=1)
            {
                return;
            }
            IsChangingSelection = true;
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
            IsChangingSelection = false;
        }


        /// <summary>
        /// Invoke lets this run from any thread. ListVM is cleared before LoadNoteList fills it
        /// again.
        /// </summary>
        void LoadFilesByFolderId(long? FolderId, long? noteId = null, List<string> fileNames = null)
        {
            Dispatcher.Invoke(() =>
            {
                ListVM.Clear();
                LoadNoteList(FolderId, noteId, fileNames);
            });

        }

        private void FeedbackBtn_Click(object sender, RoutedEventArgs e)
        {
            // The feedback window is modal and owned by this window, so it stays in front of it.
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
