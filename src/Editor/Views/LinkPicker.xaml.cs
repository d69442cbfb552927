/*
 * A user control that collects a link URL and optional link text and raises AddComplated with both
 * when OK is clicked. Each edit of the URL box re-checks the input: the OK button is enabled only
 * when the link text is non-empty and the URL parses as a Uri, and a tooltip explains why it is
 * otherwise disabled.
 */
using Q.Editor.Models;
using System;

using System.Windows;
using System.Windows.Controls;


namespace Q.Editor.Views
{
    /// <summary>
    /// LinkPicker.xaml 的交互逻辑
    /// </summary>
    public partial class LinkPicker : UserControl
    {
        public event EventHandler<AddLinkModel> AddComplated;
        public LinkPicker()
        {
            InitializeComponent();
            this.Loaded += LinkPicker_Loaded;
        }

        private void LinkPicker_Loaded(object sender, RoutedEventArgs e)
        {

        }


        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stays null when the text box is read-only, so subscribers get a null LinkText rather
            // than whatever the box shows.
            string text = null;
            if (!txtLinkText.IsReadOnly)
            {
                text = txtLinkText.Text;
            }

            AddComplated?.Invoke(this, new AddLinkModel()
            {
                LinkText = text,
                LinkUrl = txtLink.Text
            });
        }

        private void txtLink_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores edits raised before the control has loaded.
            if (!IsLoaded) { return; }

            // An empty link text keeps the button disabled, so the URL check below is skipped.
            if (txtLinkText.Text == string.Empty)
            {
                okBtn.IsEnabled = false;
                okBtn.ToolTip = "请输入链接文本信息";
                return;
            }

            try
            {
                new Uri(txtLink.Text);
                okBtn.IsEnabled = true;
                okBtn.ToolTip = null;
            }
            catch (Exception)
            {
                okBtn.IsEnabled = false;
                okBtn.ToolTip = "链接地址信息无效";
            }

        }
    }
}
