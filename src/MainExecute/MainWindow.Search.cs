/*
 * Event handlers for the main window's tag tree context menu and its search bar. Deleting a tag
 * updates the local UI first: it clears the selection and strips the tag from open editors, then
 * starts a delete task whose completion rebuilds the tree. The search handlers toggle the clear
 * button and reset the editor or list state, then rerun the search through SearchBtn_Click.
 */
using log4net;
using Newtonsoft.Json;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Views;
using Q.MainExecute.Views.UCs;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Q.MainExecute.Services.Ex;

namespace Q.MainExecute
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        void DelTag_Click(object sender, RoutedEventArgs e)
        {
            // Expects the sender to be a MenuItem in a ContextMenu whose PlacementTarget is the
            // right-clicked NoteFolderTreeViewItem; other shapes end in a null dereference.
            var menu = (sender as MenuItem).Parent as ContextMenu;
            var item = menu.PlacementTarget as NoteFolderTreeViewItem;

            // When the tag being deleted is selected, the editor is hidden and the note list
            // emptied before deletion.
            if (item.IsSelected)
            {
                rightEditGrid.Visibility = Visibility.Hidden;
                ListVM.Clear();
            }

            // Every editor in UsedUCList drops the tag by id before the delete task starts.
            foreach (var uc in NoteContentEditUC.UsedUCList)
            {
                uc.RemoveTag(item.id);
            }

            // An item without an id sends a null tag_id.
            var task = new DeleteTagItem()
            {
                tag_id = item.id.HasValue ? item.id.Value.ToString() : null
            };
            // The new-tag handler is reused, with null arguments, to rebuild the tree once the
            // task completes.
            task.Complated += (s, args) => 
            {
                //重载树
                rightEditGrid_NewTagCreated(null, null);

            };
            task.Start();
        }

        private void ClearSearchText_Click(object sender, RoutedEventArgs e)
        {
            txtSearchText.Text = "";
            txtSearchText.Focus();

            // Reruns the search with empty text.
            SearchBtn_Click(null,null);
        }

        private void txtSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips events raised while the window is still initializing.
            if (this.IsLoaded == false)
            {
                return;
            }

            if (string.IsNullOrEmpty(txtSearchText.Text))
            {
                btnClearSearchText.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                btnClearSearchText.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void comSearchType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded == false)
            {
                return;
            }

            // A non-zero index calls Find(null) on the editor. Index 0 blanks every item's
            // SearchText and rebinds both list views to the full ListVM.
            if (comSearchType.SelectedIndex != 0)
            {
                rightEditGrid.Find(null);

            }
            else
            {
                foreach (var item in ListVM)
                {
                    item.SearchText = "";
                }

                NoteListBox.ItemsSource = ListVM;
                NoteListBox_Icon.ItemsSource = ListVM;
            }

            SearchBtn_Click(null,null);

        }

        /// <summary>
        /// A plain data holder; ChildCount is a string, not a number.
        /// </summary>
        private class FolderTmp
        {
            public string Name { get; set; }

            public string ChildCount { get; set; }

            public bool HasChildFolder { get; set; }

            public long Id { get; set; }
        }
    }
}
