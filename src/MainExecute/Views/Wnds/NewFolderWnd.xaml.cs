/*
 * Dialog that asks for a folder name: on load the text box gets focus with its text selected so
 * typing replaces it, and the click handler stores the text in FolderName.
 */
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// NewFolderWnd.xaml 的交互逻辑
    /// </summary>
    public partial class NewFolderWnd : Window
    {
        public string FolderName { get; set; }

        public NewFolderWnd()
        {
            InitializeComponent();
            this.Loaded += NewFolderWnd_Loaded;
        }

        private void NewFolderWnd_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            txtFolderName.Focus();
            txtFolderName.SelectAll();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FolderName = txtFolderName.Text;

            // Setting DialogResult closes the window when it was opened with ShowDialog, which
            // then returns true.
            DialogResult = true;
        }
    }
}
