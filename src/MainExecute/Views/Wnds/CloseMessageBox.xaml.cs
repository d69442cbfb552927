/*
 * Modal message window with OK and cancel buttons, shown either as a single guarded instance by
 * ShowX or as a fresh question box by ShowAsk.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// CloseMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class CloseMessageBox : Window
    {
        static CloseMessageBox Current;
        public CloseMessageBox()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public static bool ShowX()
        {
            if (Current == null)
            {
                Current = new CloseMessageBox();
                Current.Closed += Current_Closed;
                // While this dialog is open Current stays set, so any further ShowX call returns
                // false without showing; Current_Closed clears it. A null dialog result also
                // counts as false.
                return Current.ShowDialog() ?? false;
            }
            return false;
        }

        /// <summary>
        /// Shows message and waits: 1 for OK, 0 for the other button or closing.
        /// </summary>
        public static int ShowAsk(string message, bool hideQuestion = false, bool hideCancel = false, string cancelButtonContent = "取消")
        {
            // Each call builds its own window and does not touch Current, so ShowX does not limit
            // it.
            var box = new CloseMessageBox();
            box.txtMessage.Text = message;
            box.Title = hideQuestion ? "提示" : "询问";
            box.btnCancel.Visibility = hideCancel ? Visibility.Collapsed : Visibility.Visible;
            box.btnCancel.Content = cancelButtonContent;
            return box.ShowDialog() == true ? 1 : 0;
        }

        private static void Current_Closed(object sender, EventArgs e)
        {
            Current = null;
        }
    }
}
