/*
 * Code-behind for the main window's title bar, menus and toolbars: opening user dialogs, switching
 * window state, dragging, logging out, quitting, toggling the note list between list and icon
 * layouts, and creating notes. The window-state buttons only change WindowState, and the
 * StateChanged handler adjusts the buttons and margins to match. Note creation builds a
 * CreateNoteItem, takes the target folder from the tree selection or CurrentFolderId, subscribes
 * to its error and completion events, then calls Start.
 */
using GalaSoft.MvvmLight.Threading;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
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
        /// <summary>
        /// Opens the user-info window as a modal dialog owned by this window; ShowDialog blocks
        /// here until it closes.
        /// </summary>
        private void UserInfoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new UserInfoWnd()
            {
                Owner = this
            }.ShowDialog();
        }

        /// <summary>
        /// Same pattern as the user-info item, for the password-change window.
        /// </summary>
        private void PasswordChangeMenuItem_Click(object sender, RoutedEventArgs e)
        {
           
            new ChangePwdWnd()
            {
                Owner = this
            }.ShowDialog();
        }
        #endregion
        #region 窗口功能
        /// <summary>
        /// Shows only whichever of the maximize and restore buttons applies. Maximized adds a
        /// 6-unit top margin to both title bars and a 5-unit right margin to the right grid, and
        /// Normal resets them to zero. Minimized has no case, so the previous layout stays. Nothing
        /// changes while either button is null.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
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
        private void LogoutBtn_Click(object sender, RoutedEventArgs e)
        {
            Logout();
        }
        /// <summary>
        /// Shutdown ends the whole application, whereas the close button only calls Close on this
        /// window.
        /// </summary>
        private void ExitApp_Click(object sender, RoutedEventArgs e)
        {
            //关闭主进程
            App.Current.Shutdown();
        }
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so the
            // check must stay before the call.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();

        }
        #endregion
        #region 菜单栏1功能
        #region 右侧笔记列表
        /// <summary>
        /// Switches to the detailed list: sets IsNoteListNotIcon to true, shows the list box, sort
        /// combo, title and divider lines, and hides the icon list. The layout button now shown is
        /// the one that switches back.
        /// </summary>
        private void IconToList()
        {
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
        /// <summary>
        /// Reverse of IconToList. It also sets the icon list's SelectedIndex to -1 so that it opens
        /// with nothing selected.
        /// </summary>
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
        /// <summary>
        /// Passes nulls, so the note gets the default title, empty content and no attachment list,
        /// the same as the toolbar button.
        /// </summary>
        internal async void AddNewNote()
        {
            AddNewNote(null, null);
        }
        /// <summary>
        /// A null or empty title becomes the prefix plus DateTime.Now.ToString(), whose format
        /// follows the current culture. A null content becomes an empty string, and fileNames may
        /// stay null.
        /// </summary>
        public void AddNewNote(string title,string content, List<string> fileNames = null)
        {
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
            // If a tree node of type Folder is selected, its id becomes folder_id (for example, id
            // 42 gives "42", and a missing id gives null). If the selected node is of another
            // NoteTreeViewType, folder_id stays unset. Any other selection, including none, falls
            // back to CurrentFolderId.
            if (MainTreeView.SelectedItem is NoteFolderTreeViewItem)
            {
                NoteFolderTreeViewItem tvi = MainTreeView.SelectedItem as NoteFolderTreeViewItem;
                if(tvi.ItemType == NoteTreeViewType.Folder)
                {
                    createItem.folder_id = tvi.id.HasValue ? tvi.id.GetValueOrDefault().ToString() : null;
                    createItem.Parent = tvi.Parent as NoteFolderTreeViewItem;
                }
            }
            else
            {
                createItem.folder_id = CurrentFolderId;
            }
            // Handlers are attached before Start so that any outcome raised during Start reaches
            // them.
            createItem.Errored += CreateItem_Errored;
            createItem.Complated += CreateNoteItem_EndPost;
            createItem.Start();

        }

        /// <summary>
        /// Shows the error text carried in the event data as an error tip on this window.
        /// </summary>
        private void CreateItem_Errored(object sender, TEventArgs<string> e)
        {
            this.ShowErrorTip(e.Data);
        }

        private void AddNewNote_Click(object sender, RoutedEventArgs e)
        {
            AddNewNote(null,null);
        }




        #endregion
        #region 自定义控件事件





        #endregion

    }
}
