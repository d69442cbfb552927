using CefSharp.Handler;
using GalaSoft.MvvmLight.Threading;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using Q.MainExecute.Common;
using Q.MainExecute.Common.MySql.Entity;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.TinyMce;
using Q.MainExecute.Views.Wnds;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;


using Q.MainExecute.Views.UCs;
using Q.MainExecute.HuaWei;
using Q.MainExecute.Common.Async;

using LoadingIndicator.WPF;
using WPFNotifier;
using Color = System.Drawing.Color;
using System.Diagnostics;
using System.Windows.Interop;
using CefSharp;

namespace Q.MainExecute
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 用户信息相关
        private void UserInfoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new UserInfoWnd()
            {
                Owner = this
            }.ShowDialog();
        }

        private void PasswordChangeMenuItem_Click(object sender, RoutedEventArgs e)
        {
           
            new ChangePwdWnd()
            {
                Owner = this
            }.ShowDialog();
        }
        #endregion
        #region 窗口功能
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // If either button is null the state change is ignored and no margins are touched.
            if (this.btnNormal!=null&& this.btnMax != null)
            {
                switch (this.WindowState)
                {
                    case WindowState.Normal:
                        btnNormal.Visibility = Visibility.Hidden;
                        btnMax.Visibility = Visibility.Visible;
                        TitleBar1.Margin = new Thickness(0, 0, 0, 0);
                        TitleBar2.Margin = new Thickness(0, 0, 0, 0);
                        rightEditGrid.Margin = new Thickness(0, 0, 0, 0);
                        break;

                    case WindowState.Maximized:
                        // When maximised, the title bars get a 6-pixel top margin and the editor
                        // grid a 5-pixel right margin. Going back to Normal resets all of them to
                        // zero.
                        TitleBar1.Margin = new Thickness(0, 6, 0, 0);
                        TitleBar2.Margin = new Thickness(0, 6, 0, 0);
                        btnMax.Visibility = Visibility.Hidden;
                        btnNormal.Visibility = Visibility.Visible;
                        rightEditGrid.Margin = new Thickness(0, 0, 5, 0);
                        break;
                }
            }
            
            

        }
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
        }
        private void NormalBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public  async void Logout()
        {
            ShowIndicator();
            string json = await DataCollection.ReqLogout();
            
            try
            {
                logger.Debug(json);
                // 第一次解析，得到方法名称
                ResponseMD responseMD = JsonConvert.DeserializeObject<ResponseMD>(json);
                logger.Debug("responseMD构造成功");
                // Only a reply that carries the logout method id is handled. Anything else is
                // reported as an unknown response.
                if (responseMD.m == Account.CREDENTIAL_LOGOUT_METHOD_ID)
                {
                    logger.Debug("登出接口返回方法名称" + responseMD.m);
                    string error;
                    switch (responseMD.s)
                    {
                        //当数据量不能更新时不跳转
                        case Account.CREDENTIAL_LOGOUT_METHOD_DATA_NOTDONE:
                            {
                                logger.Error("数据量不能更新时不跳转");
                                error = "数据量不能更新时不跳转";
                                break;
                            }
                        // On success the login window is shown before this one closes. Setting it
                        // as Owner ties the two windows together during the switch.
                        case Account.CREDENTIAL_LOGOUT_METHOD_RETURN_CODE_CORRECT:
                            {
                                error = responseMD.r;
                                
                                LoginWnd loginWnd = new LoginWnd();
                                this.DragMove();
                                
                                this.Hide();
                                this.Owner = loginWnd;
                                loginWnd.Show();
                                this.Close();
                                break;
                            }
                        default:
                            {
                                logger.Error("登出接口错误" + responseMD.r);
                                error = "登出接口错误" + responseMD.r;
                                break;
                            }
                    }
                    // Every branch sets error, so the notification is always shown, including
                    // after a successful logout.
                    guideNotification.Notify(error);
                }
                else
                {
                    logger.Error("返回数据的method_id未知地方错误" + responseMD.r);
                    guideNotification.Notify("返回数据的method_id未知地方错误" + responseMD.r);

                }
            }
            catch (Exception ex)
            {
                logger.Error("登出接口接口请求特殊异常" + ex.ToString());
                guideNotification.Notify("登出接口接口请求特殊异常" + ex.ToString());
                //请求异常

            }
           
        }
        private void LogoutBtn_Click(object sender, RoutedEventArgs e)
        {
            Logout();
        }
        private void ExitApp_Click(object sender, RoutedEventArgs e)
        {
            //关闭主进程
            App.Current.Shutdown();
        }
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only called while the left button is down, because WPF throws when it is
            // called without it.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();

        }
        #endregion
        #region 菜单栏1功能
        #region 右侧笔记列表
        private void IconToList()
        {
            // IsNoteListNotIcon records which view is active, and IconToList and ListToIcon keep
            // it in step with the visible controls.
            IsNoteListNotIcon = true;
            //列表按钮
            this.LayoutIcon.Visibility = Visibility.Hidden;
            this.LayoutList.Visibility = Visibility.Visible;
            //笔记列表问题
            this.NoteListBox.Visibility = Visibility.Visible;
            this.comListSort.Visibility = Visibility.Visible;
            //笔记列表标题
            this.RightEditGridName.Visibility = Visibility.Visible;
            NoteListBox_Icon.Visibility = Visibility.Hidden;
            rightLineRectangle.Visibility = Visibility.Visible;
            rightLineRectangle2.Visibility = Visibility.Visible;

        }
        private void ListToIcon()
        {
            IsNoteListNotIcon = false;
            //缩略按钮
            this.LayoutIcon.Visibility = Visibility.Visible;
            this.LayoutList.Visibility = Visibility.Hidden;
            //切换大图标
            this.RightEditGridName.Visibility = Visibility.Hidden;
            rightLineRectangle.Visibility = Visibility.Hidden;
            rightLineRectangle2.Visibility = Visibility.Hidden;
            this.NoteListBox.Visibility = Visibility.Hidden;
            this.comListSort.Visibility = Visibility.Hidden;
            this.NoteListBox_Icon.Visibility = Visibility.Visible;
            // The selection in the icon list is cleared each time it is shown, so no earlier
            // choice carries over.
            this.NoteListBox_Icon.SelectedIndex = -1;

        }
        #endregion
        private void LayoutIcon_Click(object sender, RoutedEventArgs e)
        {
            IconToList();
        }
        private void LayoutList_Click(object sender, RoutedEventArgs e)
        {
            ListToIcon();
        }
        #endregion

        #region 菜单栏2功能
        internal async void AddNewNote()
        {
            AddNewNote(null, null);
        }
        public void AddNewNote(string title,string content, List<string> fileNames = null)
        {
            // An empty title gets a timestamped default, so each new note has a distinct visible
            // name.
            if(string.IsNullOrEmpty(title))
            {
                title = "新建笔记-" + DateTime.Now.ToString();
            }
            if(string.IsNullOrEmpty(content))
            {
                content = "";
            }
            CreateNoteItem createItem = new CreateNoteItem()
            {
                title = title,
                content = content,
                AttachmemtFileList = fileNames
            };
            // A tree folder gives the target folder. A tree item of another type leaves folder_id
            // null. When the selection is not a tree item at all, the folder currently shown is
            // used.
            if (MainTreeView.SelectedItem is NoteFolderTreeViewItem)
            {
                NoteFolderTreeViewItem tvi = MainTreeView.SelectedItem as NoteFolderTreeViewItem;
                if(tvi.ItemType == NoteTreeViewType.Folder)
                {
                    // A folder without an id produces a null folder_id, which the completion
                    // handler treats as uncategorised.
                    createItem.folder_id = tvi.id.HasValue ? tvi.id.GetValueOrDefault().ToString() : null;
                    createItem.Parent = tvi.Parent as NoteFolderTreeViewItem;
                }
            }
            else
            {
                createItem.folder_id = CurrentFolderId;
            }
            // Handlers are attached before Start so a quick completion or error is not missed.
            createItem.Errored += CreateItem_Errored;
            createItem.Complated += CreateItem_Complated;
            createItem.Start();

        }

        private void CreateItem_Errored(object sender, TEventArgs<string> e)
        {
            this.ShowErrorTip(e.Data);
        }

        private void AddNewNote_Click(object sender, RoutedEventArgs e)
        {
            AddNewNote(null,null);
        }



        private async void CreateItem_Complated(object sender, TEventArgs<CreateNoteItemResultModel> e)
        {
            //绘制笔记列表列表
            NoteListBox_Icon.IsEnabled = true;
            RightEditGridBtns.IsEnabled = true;
            // The tip is shown before the async steps below, which may take a while.
            this.ShowTipWithoutButton("已完成创建，请稍等", 0);
            CreateNoteItem createItem = sender as CreateNoteItem;
            await UserInfoService.GetUserInfoFromSqlite().Nullable().Then(async userInfo =>
            {
                string user_Id = userInfo.User_Id;
                int result = await Schedule.CreateNote_Scheduler(user_Id, e.Data.note_id, createItem.AttachmemtFileList);

                // The folder cache is reloaded from SQLite before InitNoteFolder, so the rebuilt
                // tree includes anything the create step changed. When IndependentThreadRW is
                // null, the reload is skipped and the old FolderItems are used.
                await ReadWriterDB.GetInstance().IndependentThreadRW?.ReadInterface<List<NoteFolderItem>>(() =>
                {
                    // The user id is read again inside the read callback rather than captured. An
                    // empty user record gives the default value, a null id.
                    string UserIdValue = UserInfoService.GetUserInfoFromSqlite().Nullable().Then(info => info.User_Id).GetValueOrDefault();
                    string sqlStr = "select * from NoteFolder where User_Id = @UserIdValue";
                    return DataCollection.ReqNoteFolderItems((db) =>
                    db.SetSql(sqlStr)
                    .SetParameters(new LinqToDB.DataProvider.SQLite.SQLiteParameter("@UserIdValue", UserIdValue))
                    .ExecuteList<NoteFolderItem>()
                    , false, true);

                }).Then(folders => DataCollection.FolderItems = folders);

                //先初始化列表
                InitNoteFolder(DataCollection.FolderItems, false);
                // The local row is set back to Normal once the server has created the note.
                ReadWriterDB.GetInstance().AsynchronousWrite?.Update(new NoteItem() { id = e.Data.note_id, Status = NoteStatus.Normal });

                //开启线程更新服务器，这一定会更新
                ReadWriterDB.GetInstance().IndependentThreadRW.Write(() => Schedule.UpdatesSchedule(userInfo.User_Id), false);
                if (createItem.Parent != null)
                {
                    createItem.Parent.IsExpanded = true;
                    if (createItem.Parent.ItemType == NoteTreeViewType.Folder)
                    {
                        MainTreeView.SelectedItem = createItem.Parent;
                    }
                }
                //如果文件Id是0，且当前目录展示的是未分类
                if (CurrentFolderId != null && (createItem.folder_id == null || createItem.folder_id.Equals("0")))
                {
                    createItem.folder_id = "0";
                    IndependentThreadUpDateFolder(createItem.folder_id, false);

                }



                //如果文件不为Null，刷新当前列表
                if (createItem.folder_id != null)
                {
                    //同步笔记，更新当前笔记列表
                    NoteFolderTreeViewItem ntvi = MainTreeView.SelectedItem as NoteFolderTreeViewItem;
                    // int.Parse throws on a folder_id that is not numeric. The refresh only
                    // happens when the selected tree folder is the one the note was created in.
                    if (ntvi != null && ntvi.ItemType == NoteTreeViewType.Folder && ntvi.id.HasValue && ntvi.id.GetValueOrDefault() == int.Parse(createItem.folder_id))
                    {
                        IndependentThreadUpDateFolder(createItem.folder_id, false);
                    }
                }
            });


        }

        #endregion
        #region 自定义控件事件
        private void GetNoteDetailItem_Complated(object sender, TEventArgs<NoteDetailItemModel> e)
        {
            SaveNoteDetail(e);
            GetNoteDetailItem gndt = sender as GetNoteDetailItem;
            // Only notes fetched with IsOpenFolder set update the stored status and the views.
            // SaveNoteDetail runs for every result.
            if (gndt.IsOpenFolder)
            {
                // Controls and tree items are touched below, so the whole update runs through
                // Dispatcher.Invoke on the UI thread. Invoke blocks the caller until the update
                // has finished.
                this.Dispatcher.Invoke(()=> { 
                    NoteItem updateItem = new NoteItem();
                    // Enum.Parse throws if note_status is not a NoteStatus member name, and that
                    // exception reaches the caller of Invoke.
                    updateItem.Status = (NoteStatus)Enum.Parse(typeof(NoteStatus), e.Data.note_status);
                    // A Forbit note keeps no preview text. Any other status stores the first part
                    // of the content, cut by CutString(100).
                    if (updateItem.Status != NoteStatus.Forbit)
                    {
                        updateItem.LastContent = e.Data.note_content.CutString(100);
                    }
                    updateItem.id = gndt.id;
                    ReadWriterDB.GetInstance().RedundanceDB?.Update(updateItem);
                    //更新列表数据为正常
                    UpDateFolderResult result = CommonFolderCompare((NoteFolderTreeViewItem item) =>
                    {
                        if (item.id.GetValueOrDefault() == gndt.id)
                        {
                            item.Note.Status = updateItem.Status;
                            return true;
                        }
                        return false;
                    });
                    // The note is shown in the right-hand list, so the editor is redrawn from the
                    // selected list entry.
                    if (result == UpDateFolderResult.RightUpdated)
                    {
                        if (NoteListBox.SelectedItem is NoteListItem)
                        {
                            DisplayRightNoteEdit(NoteListBox.SelectedItem as NoteListItem);
                        }
                    }
                    // The note sits in the tree. The folder view is only reloaded when the list
                    // selection is this same note and the selected tree node is a folder.
                    if (result == UpDateFolderResult.TreeViewUpdated) {
                        //并且TreeView的加密视图也打开了
                        NoteListItem rightListItem = NoteListBox.SelectedItem as NoteListItem;
                        if (rightListItem != null && rightListItem.id == gndt.id)
                        {
                            NoteFolderTreeViewItem selectedVi = MainTreeView.SelectedItem as NoteFolderTreeViewItem;
                            if (selectedVi.ItemType == NoteTreeViewType.Folder)
                            {
                                NoteItemPasswordPanel.Visibility = Visibility.Visible;
                                NoteItemPassword box = NoteItemPasswordPanel.Children[0] as NoteItemPassword;
                                selectedVi.Note.Status = updateItem.Status;
                                // Clearing the cached rows and IsInit makes the selection handler
                                // below rebuild the folder view instead of reusing old rows.
                                selectedVi.LeftTableItems = selectedVi.DetailTableRows = null;
                                DisplayRightNoteEdit(rightListItem);
                                selectedVi.IsInit = false;
                                MainTreeView_SelectedItemChanged(this, null);
                            }
                        }
                    }
                    // The note is already present on the right, so only the detail pane is
                    // refreshed, using the status of the selected list entry.
                    if (result == UpDateFolderResult.RightExsit)
                    {
                        NoteListItem rightListItem = NoteListBox.SelectedItem as NoteListItem;
                        if (rightListItem != null && rightListItem.id == gndt.id)
                        {
                            UpDateNoteDetail((int)rightListItem.Status);
                        }
                    }

                });
                
            }
            
        }





        #endregion

    }
}
