/*
 * Borderless, resizable window hosting an Editor. However it closes, it unselects the edited note
 * in the main window and saves the note.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// FullScreenEditWnd.xaml 的交互逻辑
    /// </summary>
    public partial class FullScreenEditWnd : Window
    {
        public FullScreenEditWnd()
        {
            InitializeComponent();
            Services.Ex.WindowEx.AddWindowBorderNoneToResize(this);
            this.Closed += FullScreenEditWnd_Closed;
        }

        private void FullScreenEditWnd_Closed(object sender, EventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).Unselect(this.Editor.CurrentNoteDetail.id);
            // Set before SaveNote(false) so the saved note is marked as no longer in full-screen
            // edit.
            this.Editor.CurrentNote.IsNoFullScreenEdit = true;
            this.Editor.SaveNote(false);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
