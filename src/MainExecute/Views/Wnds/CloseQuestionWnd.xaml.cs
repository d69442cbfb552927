/*
 * Asks whether closing should minimize to the tray or exit the program, with the choices prefilled
 * from the shared SettingService, and leaves the answer in Result for the caller. OK stores 1 or 2
 * and closes with DialogResult true. The radio choice is not written back to the settings here.
 * Only the "tip every time" setting is saved, and only when the checkbox changed it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// CloseQuestionWnd.xaml 的交互逻辑
    /// </summary>
    public partial class CloseQuestionWnd : Window
    {
        /// <summary>
        /// 1 -- 最小化托盘
        /// 2 -- 关闭程序
        /// </summary>
        public int Result { get; set; }

        public CloseQuestionWnd()
        {
            InitializeComponent();
            this.Loaded += CloseQuestionWnd_Loaded;
        }

        private void CloseQuestionWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (Services.SingletonService<Services.SettingService>.Current.IsMiniToTaskBar)
            {
                this.rb1.IsChecked = true;
                this.rb2.IsChecked = false;
            }
            else
            {
                this.rb1.IsChecked = false;
                this.rb2.IsChecked = true;
            }
            // The checkbox shows the inverse of IsEveryTimeToTip: checked means do not ask again.
            this.cb.IsChecked = !Services.SingletonService<Services.SettingService>.Current.IsEveryTimeToTip;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.rb1.IsChecked == true)
            {
                this.Result = 1;
            }
            else
            {
                this.Result = 2;
            }
            // The box and the setting match only when the user changed the box. For example,
            // checked (true) with IsEveryTimeToTip true means "stop asking", so a clone flips the
            // setting to false and saves it. An untouched box always differs from the setting, so
            // nothing is saved.
            if ((this.cb.IsChecked == true) == Services.SingletonService<Services.SettingService>.Current.IsEveryTimeToTip)
            {
                var m = Services.SingletonService<Services.SettingService>.Current.GetServiceClone();
                m.IsEveryTimeToTip = (m.IsEveryTimeToTip != true);
                m.SaveCloneToService();
            }
            this.DialogResult = true;
        }
    }
}
