/*
 * Shows one tag and reports two user actions to its owner: the delete button raises DelTag and a
 * mouse press on the border raises Click, each with the control as sender so a handler can read
 * Id. TagName is copied into tb only on Loaded, so later changes to it are not shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Q.Editor.Views
{
    /// <summary>
    /// TagEditUC.xaml 的交互逻辑
    /// </summary>
    public partial class TagEditUC : UserControl
    {
        public long Id { get; set; }
        public event EventHandler DelTag;
        public event EventHandler Click;

        public string TagName { get; set; }

        public TagEditUC()
        {
            InitializeComponent();
            Loaded += TagEditUC_Loaded;
        }

        private void TagEditUC_Loaded(object sender, RoutedEventArgs e)
        {
            tb.Text = TagName;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DelTag?.Invoke(this,EventArgs.Empty);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Click?.Invoke(this,EventArgs.Empty);
        }
    }
}
