/*
 * Runs a modal options dialog that edits a copy of the application settings and writes it back
 * only when the user saves. The constructor stores which tab to open, and the Loaded handler fills
 * every control from the copy, fills the font lists, keeps that copy in CurrentSetting and checks
 * the starting tab's radio button. Change handlers write most values into CurrentSetting as they
 * change, but skip while it is still null. The save handler reads the print and font choices
 * directly from the controls, checks the two password boxes, and pushes the copy back through
 * SaveCloneToService.
 */
using Q.MainExecute.Models;
using Q.MainExecute.Services;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// OptionalWnd.xaml 的交互逻辑
    /// </summary>
    public partial class OptionalWnd : Window
    {
        //Panel列表
        List<Panel> TabPanelList = null;

        //Setting
        SettingService CurrentSetting = null;

        //默认选中tab
        int DefaultSelectIndex;

        /// <summary>
        /// The constructor only stores the tab index and defers all control setup to Loaded, so
        /// callers can pass a tab (0 to 4) before anything is shown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OptionalWnd(int index = 0)
        {
            // Read later in Loaded as an index into the five tab radio buttons, so it must be 0 to
            // 4 or that indexer throws ArgumentOutOfRangeException.
            DefaultSelectIndex = index;

            InitializeComponent();
            
            this.Loaded += OptionalWnd_Loaded;
        }

        /// <summary>
        /// load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OptionalWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once for the same window, and TabPanelList is only
            // set at the end of this block, so this check makes the setup run once.
            if (TabPanelList == null)
            {
                // Every edit in this window goes to this copy, which reaches the service only
                // through SaveCloneToService in the save handler; no other path in this window
                // writes it back.
                var cloneSetting = SingletonService<SettingService>.Current.GetServiceClone();

                //基础设置
                chkAutoStartup.IsChecked = cloneSetting.IsAutoStartup;
                // The check box shows the inverse of IsEveryTimeToTip: a stored true appears
                // unchecked, and chkEveryTimeToTipClose_Checked flips it back the same way.
                chkEveryTimeToTipClose.IsChecked = !cloneSetting.IsEveryTimeToTip;
                rbMiniToTaskBar.IsChecked = cloneSetting.IsMiniToTaskBar;
                //安全设置
                pbLockPassword1.Password = cloneSetting.LockPassword;
                // Both boxes get the same value so they match at start, and saving without
                // touching them passes the equality check.
                pbLockPassword2.Password = cloneSetting.LockPassword;
                chkAutoLoginToLock.IsChecked = cloneSetting.AutoLoginToLock;
                // The combo boxes store positions, not durations: AutoLockTime, AutoSaveTime and
                // AutoSyncTime are the selected item index, so reordering the XAML items changes
                // what a stored value means.
                comAutoLockTime.SelectedIndex = cloneSetting.AutoLockTime;

                //编辑器设置
                comSaveTime.SelectedIndex = cloneSetting.AutoSaveTime;

                ////云同步设置
                comSyncTime.SelectedIndex = cloneSetting.AutoSyncTime;
                chkSyncNoteAttach.IsChecked = cloneSetting.NoteAttachToSync;
                chkSyncNoteDetail.IsChecked = cloneSetting.NoteDetailToSync;
                chkExitToSync.IsChecked = cloneSetting.ExitToSync;

                //打印显示
                chkPrint1.IsChecked = cloneSetting.Print1;
                chkPrint2.IsChecked = cloneSetting.Print2;
                chkPrint3.IsChecked = cloneSetting.Print3;
                chkPrint4.IsChecked = cloneSetting.Print4;

                //字体
                foreach (var item in Models.Font.FontFamilyList)
                {
                    // Items are added in list order, so a stored font index only keeps its meaning
                    // while FontFamilyList keeps its order; the same holds for FontSizeList below.
                    ComDefaultFontFamily.Items.Add(new ComboBoxItem() { Content = item });
                }
                // DefaultFont is a position in FontFamilyList, e.g. 0 selects the first name added
                // above.
                ComDefaultFontFamily.SelectedIndex = cloneSetting.DefaultFont;

                //字号
                foreach (var item in Models.Font.FontSizeList)
                {
                    ComDefaultFontSize.Items.Add(new ComboBoxItem() { Content = item });
                }
                ComDefaultFontSize.SelectedIndex = cloneSetting.DefaultFontSize;

                // Assigned only after the controls are filled: any change handlers raised by the
                // assignments above find CurrentSetting null and skip, so loading writes nothing
                // back.
                CurrentSetting = cloneSetting;

                //tab列表联动
                TabPanelList = new List<Panel>()
                {
                    panel1,
                    panel2,
                    panel3,
                    panel4,
                    panel5
                };

                //显示默认选中tab
                new List<RadioButton>()
                {
                    // TabPanelList must exist before this line, because checking the radio button
                    // raises TabSelectionChanged, which indexes TabPanelList to show the matching
                    // panel.
                    r1,
                    r2,
                    r3,
                    r4,
                    r5
                }[DefaultSelectIndex].IsChecked = true;
            }
        }

        /// <summary>
        /// tab切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void TabSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Radio buttons checked while the window is still being built raise this before
            // TabPanelList exists, so those early calls are ignored.
            if (this.IsLoaded == false)
                return;
            // Each tab radio button's Tag must hold a digit string from "0" to "4"; a missing or
            // non-numeric Tag makes int.Parse throw.
            int index = int.Parse((sender as RadioButton).Tag as string);

            // The bound of 5 matches the five panels in TabPanelList; e.g. index 2 makes panel3
            // visible and collapses the other four.
            for (int i = 0; i < 5; i++)
            {
                if (i == index)
                {
                    TabPanelList[i].Visibility = Visibility.Visible;
                }
                else
                {
                    TabPanelList[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveSettingServiceBtn_Click(object sender, RoutedEventArgs e)
        {
            //密码有误
            if(pbLockPassword1.Password != pbLockPassword2.Password)
            {
                // Saving stops here with the window left open, so nothing is saved until both
                // password boxes match.
                OMessageBox.Show("锁屏密码有误！");
                return;
            }
            else
            {
                // An empty password is stored as null, while LockPwd_Changed stores the empty
                // string, so this line decides the final value.
                if (string.IsNullOrEmpty(pbLockPassword1.Password))
                    CurrentSetting.LockPassword = null;
                else
                    CurrentSetting.LockPassword = pbLockPassword1.Password;
            }
           
            // The print, font and font size choices have no change handlers in this window, so
            // they are copied from the controls only at save time.
            CurrentSetting.Print1 = chkPrint1.IsChecked ?? false;
            CurrentSetting.Print2 = chkPrint2.IsChecked ?? false;
            CurrentSetting.Print3 = chkPrint3.IsChecked ?? false;
            CurrentSetting.Print4 = chkPrint4.IsChecked ?? false;
            CurrentSetting.DefaultFontSize = ComDefaultFontSize.SelectedIndex;
            CurrentSetting.DefaultFont = ComDefaultFontFamily.SelectedIndex;
            // DefaultRowBlank is not shown in this window and is set to 0 on every save.
            CurrentSetting.DefaultRowBlank = 0;

            //保存配置服务
            CurrentSetting.SaveCloneToService();
            
            // Setting DialogResult on a window opened with ShowDialog closes it and returns true
            // to the caller.
            this.DialogResult = true;
        }

        #region UI_Event


        /// <summary>
        /// 基础设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void chkAutoStartup_Checked(object sender, RoutedEventArgs e)
        {
            // Every handler below has this null check, so controls set during loading cannot write
            // a half-filled copy.
            if (CurrentSetting != null)
            {
                CurrentSetting.IsAutoStartup = chkAutoStartup.IsChecked ?? false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void rbMiniToTaskBar_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentSetting != null)
            {
                CurrentSetting.IsMiniToTaskBar = rbMiniToTaskBar.IsChecked ?? false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void chkEveryTimeToTipClose_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentSetting != null)
            {
                // Stores the inverse of the check box: checked means IsEveryTimeToTip becomes
                // false, and a null state counts as unchecked, giving true.
                CurrentSetting.IsEveryTimeToTip = !(chkEveryTimeToTipClose.IsChecked ?? false);
            }
        }

        /// <summary>
        /// 安全设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void comAutoLockTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentSetting != null)
            {
                CurrentSetting.AutoLockTime = comAutoLockTime.SelectedIndex;
            }
        }

        /// <summary>
        /// 云同步设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void chkSyncNoteDetail_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentSetting != null)
            {
                CurrentSetting.NoteDetailToSync = chkSyncNoteDetail.IsChecked ?? false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void chkSyncNoteAttach_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentSetting != null)
            {
                CurrentSetting.NoteAttachToSync = chkSyncNoteAttach.IsChecked ?? false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LockPwd_Changed(object sender, RoutedEventArgs e)
        {
            if (CurrentSetting == null)
                return;
            // The copy is updated only while both boxes agree, so typing in one box leaves the
            // last matching password in place until the other box catches up.
            if(pbLockPassword1.Password == pbLockPassword2.Password)
            {
                CurrentSetting.LockPassword = pbLockPassword1.Password;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void comSyncTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentSetting != null)
            {
                CurrentSetting.AutoSyncTime = comSyncTime.SelectedIndex;
            }
        }

        /// <summary>
        /// 编辑保存时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void comSaveTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentSetting != null)
            {
                CurrentSetting.AutoSaveTime = comSaveTime.SelectedIndex;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void chkExitToSync_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentSetting != null)
            {
                CurrentSetting.ExitToSync = chkExitToSync.IsChecked ?? false;
            }
        }

        /// <summary>
        /// 锁定屏幕时无须密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void chkAutoLoginToLock_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentSetting != null)
            {
                CurrentSetting.AutoLoginToLock = chkAutoLoginToLock.IsChecked ?? false;
            }
        }

        #endregion


    }
}
