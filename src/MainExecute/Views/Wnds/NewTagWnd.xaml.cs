/*
 * Asks for a tag name and doubles as a rename dialog when the caller presets TagName; the entered
 * text comes back through TagName when the dialog ends with true.
 */
using System.Windows;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// NewTagWnd.xaml 的交互逻辑
    /// </summary>
    public partial class NewTagWnd : Window
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string TagName { get; set; }
        public NewTagWnd()
        {
            InitializeComponent();
            this.Loaded += NewTagWnd_Loaded ;
        } 

        private void NewTagWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-empty TagName set before loading switches the title and button to editing and
            // prefills the text box.
            if (string.IsNullOrEmpty(TagName) == false)
            {
                Title = "修改标签";
                OkButton.Content = "修改";
                txtFolderName.Text = TagName;
            }
        }

        /// <summary>
        /// 确认按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            TagName = txtFolderName.Text;
            DialogResult = true;
        }
         
    }
}
