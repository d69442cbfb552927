/*
 * Builds a palette of colour buttons from a fixed hex list when the control first loads. Clicking
 * a button reports its hex string. Hovering shows that string and the colour in a preview. A
 * separate button raises an event for opening a detailed colour window.
 */
using Q.Editor.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Q.Editor.Views
{
    /// <summary>
    /// ColorPicker.xaml 的交互逻辑
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        #region Constructor
        public ColorPicker()
        {
            InitializeComponent();

            // The palette buttons are built the first time the control loads. Row 4 of the XAML
            // grid is kept for the preview, hex text and detail button.
            this.Loaded += ColorPicker_Loaded;
        }

        private void ColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, and unsubscribing
            // here stops the buttons from being added twice.
            this.Loaded -= ColorPicker_Loaded;

            string[] colorArr = new string[] {"#F44E3B","#FE9200","#FCDC00","#DBDF00","#A4DD00","#68CCCA","#73D8FF","#AEA1FF","#FDA1FF","#333333",
                "#FA28FF","#AB149E","#000080","#0000FF","#800080","#36ACAA","#00B0F0","#7030A0","#BFBFBF","#404040",
                "#9F00FF","#428BCA","#99BCE3","#7F7FFF","#FF7FFF","#206868","#275C81","#402A53","#A5A5A5","#595959",
                "#D1C4E9","#E1BEE7","#FFCDD2","#FFCCBC","#F48FB1","#E040FB","#CE93D8","#CE93D8","#F06292" };

            int index = 0;
            foreach (var item in colorArr)
            {
                // The hex string kept in Tag is the value later reported on click and shown on
                // hover.
                Button btn = new Button { Background = new SolidColorBrush(ColorModelEx.CreateColor(item)), Tag = item };
                btn.Click += Btn_Click;
                btn.MouseEnter += Btn_MouseEnter;

                (this.Content as Grid).Children.Add(btn);
                // Ten buttons go in each row: index 23, for example, lands in column 3 of row 2.
                // The 39 entries fill rows 0 to 3.
                Grid.SetColumn(btn, index  % 10);
                Grid.SetRow(btn, index / 10);

                index++;
            }
        }
        #endregion

        #region UI - Select Color
        public event EventHandler<string> SelectColorComplated;
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            this.SelectColorComplated?.Invoke(this, (sender as Button).Tag as string);
        }

        private void Btn_MouseEnter(object sender, MouseEventArgs e)
        {
            Button btn = sender as Button;
            this.txt.Text = btn.Tag as string;
            // The preview reuses the hovered button's brush, so it shows exactly the button's
            // colour.
            this.show.Fill = btn.Background;
        }
        #endregion

        #region UI - Create Detail Wnd
        /// <summary>
        /// 详细调色画板创建
        /// </summary>
        public event EventHandler DetailColorWndCreated;
        private void DetailColor_Click(object sender, RoutedEventArgs e)
        {
            // No colour is passed with this event; the handler opens the detailed picker itself.
            this.DetailColorWndCreated?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
