/*
 * Shows a coloured tip banner inside a window and hides it after a delay. Each call records its
 * own sequence number, and after the delay it hides the banner only if no later tip has replaced
 * it. Wait-for-OK tips never hide themselves, and CloseShow hides the banner at once.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Q.MainExecute.Views.UCs
{
    /// <summary>
    /// Interaction logic for WindowInTipUC.xaml
    /// </summary>
    public partial class WindowInTipUC : UserControl
    {
        public WindowInTipUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Counts the tips shown, so only the delay of the latest tip hides it.
        /// </summary>
        int showCount;

        public async void FileMsgToShow(string tipText, WindowInTipType tipType, TimeSpan waitClose)
        {
            // Example: tip 1 with a 3 s delay, then tip 2 one second later; when tip 1's delay
            // ends, showCount is 2, so only tip 2's delay hides the banner.
            int thisShow = ++showCount;
            this.Visibility = Visibility.Visible;
            this.txtTip.Text = tipText;
            switch (tipType)
            {
                case WindowInTipType.ErrorTip: this.TipBorder.Background = Brushes.Red; break;
                case WindowInTipType.NormalTip: this.TipBorder.Background = Brushes.Orange; break;
                case WindowInTipType.WaitOkTip: this.TipBorder.Background = Brushes.White; break;
            }
            // The count was already raised, so the pending delays of earlier tips will not hide
            // this one, which stays until CloseShow or a later tip.
            if (tipType == WindowInTipType.WaitOkTip)
            {
                return;
            }
            await Task.Delay(waitClose);
            if (thisShow == showCount)
            {
                CloseShow();
            }
        }

        public void CloseShow()
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
