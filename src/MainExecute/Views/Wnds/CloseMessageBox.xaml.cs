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
        /// <summary>
        /// Holds the open instance so only one confirmation dialog exists at a time.
        /// </summary>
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
            // A second call while the dialog is open returns false immediately instead of opening
            // another.
            if (Current == null)
            {
                Current = new CloseMessageBox();
                Current.Closed += Current_Closed;
                return Current.ShowDialog() ?? false;
            }
            return false;
        }

        private static void Current_Closed(object sender, EventArgs e)
        {
            // Clearing the instance lets the next call open a new dialog.
            Current = null;
        }
    }
}
