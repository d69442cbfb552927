/*
 * Lets the user pick a tag for an item from a list fetched from the web API, or enter a new one.
 * ReloadTagList stores the tags already chosen, clears the input and starts the request. A
 * successful reply fills both the list box and TagMap with the tags not already chosen; a failure
 * empties both. Typing filters TagMap into the list once input pauses for 500 ms. The add button
 * and list selection report the result through the two events, either as an existing tag's id and
 * name or as new raw text.
 */
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Q.Editor.Views
{
    /// <summary>
    /// AddTagPicker.xaml 的交互逻辑
    /// </summary>
    public partial class AddTagPicker : UserControl
    {
        #region Constructor
        public AddTagPicker()
        {
            InitializeComponent();

            this.TagMap = new Dictionary<long, string>();
        }
        #endregion
        /// <summary>
        /// Counts text changes so that only the newest pending filter runs. Each change bumps it,
        /// and a delayed handler proceeds only if its own number is still current.
        /// </summary>
        private long inputTextCount = 0;
        #region UI - Input
        /// <summary>
        /// Carries the typed text when it matches no tag currently shown, so the handler must
        /// create the tag itself.
        /// </summary>
        public event EventHandler<string> AddNewCostomTagComplated;
        /// <summary>
        /// Only the filtered items now in the list are checked, by exact string equality. A name
        /// that exists in TagMap but is filtered out of view is reported as new text.
        /// </summary>
        private void AddCustomTag_Click(object sender, RoutedEventArgs e)
        {
            if (this.lstTag.Items.Count > 0)
            {
                foreach (ListBoxItem item in this.lstTag.Items)
                {
                    if (item.Content as string == this.txtCustomTag.Text)
                    {
                        // A typed name equal to a listed tag is reported as a selection of that
                        // tag's id, not as a new tag.
                        this.SelectTagComplated?.Invoke(this, new TEventArgs<long, string>((long)item.Tag, item.Content as string));
                        return;
                    }
                }
            }
            this.AddNewCostomTagComplated?.Invoke(this, this.txtCustomTag.Text);
        }

        private async void txtCustomTag_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the box does not bump the counter. A filter still pending then runs with
            // empty text, which Contains matches for every tag, so the full list is shown.
            if (this.txtCustomTag.Text != string.Empty)
            {
                long currentInputTextCount;
                // Example: typing "a" then "b" quickly gives counts 1 and 2. The first wait then
                // sees 1 ≠ 2 and does nothing, and only the second wait filters on "ab".
                this.inputTextCount = currentInputTextCount = this.inputTextCount + 1;

                await Task.Delay(500);      //延迟500ms

                if (currentInputTextCount == this.inputTextCount)    //无新输入过文字
                {
                    // Clearing the items drops the selection, and the selection handler ignores
                    // the resulting index of -1.
                    this.lstTag.Items.Clear();
                    foreach (var item in this.TagMap)
                    {
                        if (item.Value.Contains(this.txtCustomTag.Text))
                        {
                            this.lstTag.Items.Add(new ListBoxItem { Content = item.Value, Tag = item.Key });
                        }
                    }
                    if (this.lstTag.Items.Count == 0)
                        this.txtTip.Visibility = System.Windows.Visibility.Visible;
                    else
                        this.txtTip.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region UI - Select
        public event EventHandler<TEventArgs<long, string>> SelectTagComplated;

        private void lstTag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 occurs when the list is cleared or the selection is removed, and no event
            // is raised then.
            if (this.lstTag.SelectedIndex == -1) return;
            this.SelectTagComplated?.Invoke(this, new TEventArgs<long, string>((long)(this.lstTag.SelectedItem as ListBoxItem).Tag, (this.lstTag.SelectedItem as ListBoxItem).Content as string));
        }
        #endregion

        #region Method - Reload List
        /// <summary>
        /// Maps id to name for the selectable tags only, meaning those not yet chosen. It is the
        /// source for text filtering.
        /// </summary>
        Dictionary<long, string> TagMap;        //存储全部标签信息
        Dictionary<long, string> HasTagMap;     //已选定的标签
        /// <summary>
        /// The has argument must be non-null, because the completion handler looks up every fetched
        /// id in it.
        /// </summary>
        internal void ReloadTagList(Dictionary<long, string> has)
        {
            this.HasTagMap = has;
            // Setting empty text fires TextChanged, which skips filtering for empty text.
            txtCustomTag.Text = "";
            Q.MainExecute.Services.WebAPI.GetTagListItem getTagListItemAPI = new Q.MainExecute.Services.WebAPI.GetTagListItem();

            getTagListItemAPI.Complated += GetTagListItem_Complated;
            getTagListItemAPI.Errored += GetTagListItem_Errored;

            getTagListItemAPI.Start();
        }

        /// <summary>
        /// A failed reload clears the list left from the previous one and shows the error.
        /// </summary>
        private void GetTagListItem_Errored(object sender, TEventArgs<string> e)
        {
            // The updates run through the control's Dispatcher, because WPF elements may only be
            // changed on their owning thread.
            this.Dispatcher.Invoke(() =>
            {
                this.lstTag.Items.Clear();
                this.TagMap.Clear();
                this.ShowErrorTip(e.Data);
            });
        }


        private void GetTagListItem_Complated(object sender, TEventArgs<TagListItemModel> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.lstTag.Items.Clear();
                this.TagMap.Clear();
                foreach (var item in e.Data.tags)
                {
                    // Tags already chosen are left out of both the list and TagMap. As a result,
                    // neither filtering nor adding can offer them again.
                    if (!this.HasTagMap.ContainsKey(item.id))
                    {
                        this.lstTag.Items.Add(new ListBoxItem { Content = item.name, Tag = item.id });
                        this.TagMap[item.id] = item.name;
                    }
                }

                if (this.lstTag.Items.Count == 0)
                    this.txtTip.Visibility = System.Windows.Visibility.Visible;
                else
                    this.txtTip.Visibility = System.Windows.Visibility.Collapsed;
            });
        }
        #endregion
    }
}
