/*
 * TextBlock that shows ContentText and highlights every occurrence of SearchText in yellow.
 * Changing either dependency property runs Search. Search rebuilds the inlines from scratch, or
 * falls back to plain text when either string is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Q.MainExecute.Views.UCs
{
    public class SearchTextBlock : TextBlock
    {
        public static readonly DependencyProperty ContentTextProperty;
        public static readonly DependencyProperty SearchTextProperty;

        public string ContentText
        {
            get { return (string)GetValue(ContentTextProperty); }
            set { SetValue(ContentTextProperty, value); }
        }
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }
        /// <summary>
        /// Both properties share this callback, so a change to either one re-runs the search using
        /// the current SearchText.
        /// </summary>
        private static void CallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SearchTextBlock)
            {
                (d as SearchTextBlock).Search((d as SearchTextBlock).SearchText);
            }
        }
        private void Search(string searchText)
        {
            // Null or empty content or search text shows the content as plain text, with no
            // highlighting.
            if (string.IsNullOrEmpty(ContentText))
            {
                this.Text = ContentText;
                return;
            }
            if (string.IsNullOrEmpty(searchText))
            {
                this.Text = ContentText;
                return;
            }
            // Text and Inlines are cleared so that runs from the previous search do not build up.
            this.Text = null;
            Inlines.Clear();
            if (!string.IsNullOrEmpty(searchText))
            {
                int i = 0;
                int tempIndex = 0;
                // Example: content "abcab" and search "ab" give "", a highlighted "ab", "c", a
                // highlighted "ab", and then an empty tail run. Matching uses the
                // culture-sensitive IndexOf overload and is case-sensitive.
                while ((i = ContentText.IndexOf(searchText, tempIndex)) != -1)
                {
                    string text = ContentText.Substring(tempIndex, i - tempIndex);
                    tempIndex = i + searchText.Length;
                    Inlines.Add(new Run { Text = text });
                    Inlines.Add(new Run { Text = searchText, Background = Brushes.Yellow });
                }
                Inlines.Add(new Run { Text = ContentText.Substring(tempIndex, ContentText.Length - tempIndex) });
            }
        }

        static SearchTextBlock()
        {
            // ContentText defaults to an empty string and SearchText to null, so a new control
            // shows no highlighting.
            ContentTextProperty = DependencyProperty.Register("ContentText", typeof(string), typeof(SearchTextBlock), new PropertyMetadata("", CallBack));
            SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(SearchTextBlock), new PropertyMetadata(null, CallBack));
        }
    }
}
